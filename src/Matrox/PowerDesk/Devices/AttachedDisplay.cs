using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using Matrox.PowerDesk.Win32Wrapper;

namespace Matrox.PowerDesk.Devices
{
	/// <summary>
	/// Class/factory object to provide access to IAttachedDisplay objects: the displays that are
	/// currently attached to the desktop.
	/// </summary>
	public sealed class AttachedDisplay
	{
		#region Private constructor

		private AttachedDisplay()
		{
		}

		#endregion

		#region Factories

		/// <summary>
		/// The displays attached to the desktop, in enumeration order.
		/// </summary>
		public static IAttachedDisplay[] All
		{
			get
			{
				ArrayList attachedList = new ArrayList();
				foreach (IDisplay display in Display.All)
				{
					if (display.AttachedToDesktop)
					{
						attachedList.Add(FromDisplay(display));
					}
				}
				return (IAttachedDisplay[])attachedList.ToArray(typeof(IAttachedDisplay));
			}
		}

		/// <summary>
		/// The primary attached display.
		/// </summary>
		/// <exception cref="ApplicationException">No primary display found.</exception>
		public static IAttachedDisplay PrimaryDisplay
		{
			get
			{
				foreach (IAttachedDisplay display in All)
				{
					if (display.Primary)
					{
						return display;
					}
				}
				throw new ApplicationException("No primary display found.");
			}
		}

		public static IAttachedDisplay FromDisplay(IDisplay display)
		{
			return new IAttachedDisplayImpl(display);
		}

		/// <summary>
		/// The attached display that contains the rectangle; else the one with the greatest
		/// overlap; else the one nearest to it. Null when no display is attached.
		/// </summary>
		public static IAttachedDisplay FromRectNearest(Rectangle rect)
		{
			IAttachedDisplay[] displays = All;
			foreach (IAttachedDisplay display in displays)
			{
				if (display.Area.Contains(rect))
				{
					return display;
				}
			}

			// Overlap is compared by area, and the first display wins a tie.
			IAttachedDisplay foundDisplay = null;
			Rectangle intersectRect = Rectangle.Empty;
			foreach (IAttachedDisplay display in displays)
			{
				Rectangle currentIntersectRect = Rectangle.Intersect(display.Area, rect);
				if (currentIntersectRect.Width * currentIntersectRect.Height > intersectRect.Width * intersectRect.Height)
				{
					intersectRect = currentIntersectRect;
					foundDisplay = display;
				}
			}
			if (intersectRect != Rectangle.Empty)
			{
				return foundDisplay;
			}

			int minDistance = int.MaxValue;
			foreach (IAttachedDisplay display in displays)
			{
				int distance = DistanceAlgos.RectToRectDistance(display.Area, rect);
				if (distance < minDistance)
				{
					minDistance = distance;
					foundDisplay = display;
				}
			}
			return foundDisplay;
		}

		public static IAttachedDisplay FromSerializedObject(object data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (data.GetType().Equals(typeof(IAttachedDisplayImpl)))
			{
				return (IAttachedDisplay)data;
			}
			throw new ApplicationException("Unknown serialized type");
		}

		#endregion

		#region Utility

		internal static bool IsValid(IAttachedDisplay display)
		{
			return Display.IsValid(display) && display.AttachedToDesktop;
		}

		internal static void Validate(IAttachedDisplay display)
		{
			if (!AttachedDisplay.IsValid(display))
			{
				throw new ApplicationException("Invalid display: " + display);
			}
		}

		#endregion

		#region IAttachedDisplayImpl

		/// <summary>
		/// Concrete implementation of IAttachedDisplay over the Win32 display settings. This class
		/// is sharable between .Net remoting-peered applications.
		/// </summary>
		[Serializable]
		private class IAttachedDisplayImpl : IAttachedDisplay
		{
			public IAttachedDisplayImpl(IDisplay display)
			{
				if (display == null)
				{
					throw new ArgumentNullException("display");
				}
				mDisplay = display;
			}

			#region IDisplay implementation

			bool IDisplay.Valid { get { return AttachedDisplay.IsValid(this); } }
			string IDisplay.Name { get { return mDisplay.Name; } }
			string IDisplay.DeviceKey { get { return mDisplay.DeviceKey; } }
			IAdapter IDisplay.Adapter { get { return mDisplay.Adapter; } }
			int IDisplay.AdapterDisplayIndex { get { return mDisplay.AdapterDisplayIndex; } }
			int IDisplay.DesktopIndex { get { return mDisplay.DesktopIndex; } }
			bool IDisplay.AttachedToDesktop { get { return mDisplay.AttachedToDesktop; } set { mDisplay.AttachedToDesktop = value; } }
			bool IDisplay.AttachToDesktop(ModeChange mode) { return mDisplay.AttachToDesktop(mode); }
			bool IDisplay.AttachToDesktop(ModeChange mode, Point point) { return mDisplay.AttachToDesktop(mode, point); }
			Mode[] IDisplay.AvailableModes { get { return mDisplay.AvailableModes; } }
			Mode[] IDisplay.AvailableRawModes { get { return mDisplay.AvailableRawModes; } }

			#endregion

			#region IAttachedDisplay implementation

			IAttachedAdapter IAttachedDisplay.AttachedAdapter { get { Validate(this); return Devices.AttachedAdapter.FromAdapter(mDisplay.Adapter); } }
			IAttachedMonitor IAttachedDisplay.AttachedMonitor { get { Validate(this); return Devices.AttachedMonitor.FromDisplay(this); } }

			/// <summary>
			/// Windows has no call to demote a display: a new primary has to be chosen instead.
			/// </summary>
			bool IAttachedDisplay.Primary
			{
				get
				{
					Validate(this);
					Win32Display.DISPLAY_DEVICE device = new Win32Display.DISPLAY_DEVICE();
					device.cb = Marshal.SizeOf(device);
					for (int index = 0; Win32Display.EnumDisplayDevices(null, index, ref device, 0); index++)
					{
						if (device.DeviceName == mDisplay.Name)
						{
							return (device.StateFlags & Win32Display.DISPLAY_DEVICE_FLAGS.PRIMARY_DEVICE) != 0;
						}
					}
					return false;
				}
				set
				{
					if (!value)
					{
						throw new ApplicationException("Setting Primary to false is not allowed.  Set the new Primary display to true on the intended display instead.");
					}
					// The primary sits at the origin: the current mode is saved there with
					// CDS_SET_PRIMARY, every other attached display is saved moved by the same
					// offset, and the reset applies them together.
					Win32Display.DEVMODE devMode = CurrentDevMode;
					Point offset = new Point(devMode.u.dmPosition.x, devMode.u.dmPosition.y);
					devMode.u.dmPosition.x = 0;
					devMode.u.dmPosition.y = 0;
					devMode.dmFields |= Win32Display.DM_POSITION;
					if (Win32Display.ChangeDisplaySettingsEx(mDisplay.Name, ref devMode, IntPtr.Zero, Win32Display.CDS_FLAGS.SET_PRIMARY | Win32Display.CDS_UPDATEREGISTRY | Win32Display.CDS_NORESET, 0) != Win32Display.DISP_CHANGE_SUCCESSFUL)
					{
						throw new ApplicationException("Unable to set display as primary");
					}
					foreach (IAttachedDisplay display in AttachedDisplay.All)
					{
						if (display.Name != mDisplay.Name)
						{
							Win32Display.DEVMODE moved = new Win32Display.DEVMODE();
							moved.dmSize = (short)Marshal.SizeOf(moved);
							moved.dmFields = Win32Display.DM_POSITION;
							moved.u.dmPosition.x = display.Area.X - offset.X;
							moved.u.dmPosition.y = display.Area.Y - offset.Y;
							Win32Display.ChangeDisplaySettingsEx(display.Name, ref moved, IntPtr.Zero, Win32Display.CDS_UPDATEREGISTRY | Win32Display.CDS_NORESET, 0);
						}
					}
					Win32Display.ResetAllDisplaySettings();
				}
			}

			Rectangle IAttachedDisplay.Area
			{
				get
				{
					Win32Display.DEVMODE devMode = CurrentDevMode;
					return new Rectangle(devMode.u.dmPosition.x, devMode.u.dmPosition.y, devMode.dmPelsWidth, devMode.dmPelsHeight);
				}
			}

			Rectangle IAttachedDisplay.WorkArea
			{
				get
				{
					Rectangle area = ThisIAttachedDisplay.Area;
					Win32.RECT screenRect = new Win32.RECT();
					screenRect.left = area.Left;
					screenRect.top = area.Top;
					screenRect.right = area.Right;
					screenRect.bottom = area.Bottom;

					Win32Display.MONITORINFO monitorInfo = new Win32Display.MONITORINFO();
					monitorInfo.cbSize = Marshal.SizeOf(monitorInfo);
					// Flag 0 gives a null handle when nothing intersects the display's rectangle.
					IntPtr monitorHandle = Win32Display.MonitorFromRect(ref screenRect, 0);
					if (!Win32Display.GetMonitorInfo(monitorHandle, ref monitorInfo))
					{
						throw new ApplicationException("Unable to retrieve work area");
					}
					return Rectangle.FromLTRB(monitorInfo.rcWork.left, monitorInfo.rcWork.top, monitorInfo.rcWork.right, monitorInfo.rcWork.bottom);
				}
			}

			Mode IAttachedDisplay.Mode
			{
				get
				{
					Win32Display.DEVMODE devMode = CurrentDevMode;
					Mode mode = new Mode();
					mode.Size = new Size(devMode.dmPelsWidth, devMode.dmPelsHeight);
					mode.PixelDepth = devMode.dmBitsPerPel;
					mode.Frequency = devMode.dmDisplayFrequency;
					return mode;
				}
			}

			/// <summary>
			/// Tests the mode without applying it (CDS_TEST).
			/// </summary>
			bool IAttachedDisplay.TestMode(ModeChange mode)
			{
				Win32Display.DEVMODE devMode = DevModeFor(mode);
				return Win32Display.ChangeDisplaySettingsEx(mDisplay.Name, ref devMode, IntPtr.Zero, Win32Display.CDS_FLAGS.TEST, 0) == Win32Display.DISP_CHANGE_SUCCESSFUL;
			}

			bool IAttachedDisplay.ChangeMode(ModeChange mode)
			{
				return Change(DevModeFor(mode), Win32Display.CDS_UPDATEREGISTRY);
			}

			/// <summary>
			/// Same as ChangeMode, but CDS_RESET applies the mode even when it matches the current
			/// one.
			/// </summary>
			bool IAttachedDisplay.ForceChangeMode(ModeChange mode)
			{
				return Change(DevModeFor(mode), Win32Display.CDS_UPDATEREGISTRY | Win32Display.CDS_RESET);
			}

			#endregion

			#region Utilities

			private IAttachedDisplay ThisIAttachedDisplay { get { return this; } }

			/// <summary>
			/// The live mode of the display; its position and size make the Area.
			/// </summary>
			private Win32Display.DEVMODE CurrentDevMode
			{
				get
				{
					Validate(this);
					Win32Display.DEVMODE devMode = new Win32Display.DEVMODE();
					devMode.dmSize = (short)Marshal.SizeOf(devMode);
					if (!Win32Display.EnumDisplaySettings(mDisplay.Name, Win32Display.ENUM_FLAGS.CURRENT_SETTINGS, ref devMode))
					{
						throw new ApplicationException("Unable to retrieve Win32DevMode");
					}
					return devMode;
				}
			}

			/// <summary>
			/// The current mode with only the parts the mode change specifies flagged, so the driver
			/// ignores the others.
			/// </summary>
			private Win32Display.DEVMODE DevModeFor(ModeChange mode)
			{
				if (mode == null)
				{
					throw new ArgumentNullException("mode");
				}
				Win32Display.DEVMODE devMode = CurrentDevMode;
				devMode.dmFields = 0;
				if (mode.SizeSpecified)
				{
					devMode.dmPelsWidth = mode.Size.Width;
					devMode.dmPelsHeight = mode.Size.Height;
					devMode.dmFields |= Win32Display.DM_PELSWIDTH | Win32Display.DM_PELSHEIGHT;
				}
				if (mode.PixelDepthSpecified)
				{
					devMode.dmBitsPerPel = mode.PixelDepth;
					devMode.dmFields |= Win32Display.DM_BITSPERPEL;
				}
				if (mode.FrequencySpecified)
				{
					devMode.dmDisplayFrequency = mode.Frequency;
					devMode.dmFields |= Win32Display.DM_DISPLAYFREQUENCY;
				}
				return devMode;
			}

			private bool Change(Win32Display.DEVMODE devMode, int flags)
			{
				bool returnValue = Win32Display.ChangeDisplaySettingsEx(mDisplay.Name, ref devMode, IntPtr.Zero, flags, 0) == Win32Display.DISP_CHANGE_SUCCESSFUL;
				if (!ThisIAttachedDisplay.Primary)
				{
					// Changing a non-primary display restores the primary's resolution to its
					// default; a second identical call keeps the primary as it was.
					returnValue = Win32Display.ChangeDisplaySettingsEx(mDisplay.Name, ref devMode, IntPtr.Zero, flags, 0) == Win32Display.DISP_CHANGE_SUCCESSFUL;
				}
				return returnValue;
			}

			#endregion

			#region Overrides

			public override string ToString() { return mDisplay + " (Attached)"; }
			public override bool Equals(object src) { return mDisplay.Equals(src); }
			public override int GetHashCode() { return mDisplay.GetHashCode(); }

			#endregion

			private IDisplay mDisplay;
		}

		#endregion
	}
}
