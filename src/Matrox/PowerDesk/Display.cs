using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Matrox.PowerDesk.Win32Wrapper;
using Matrox.PowerDesk.Escapes;
namespace Matrox.PowerDesk
{
	/// <summary>
	/// The Display class contains information about the physical display.
	/// The display class should not be instanced directly.
	/// </summary>
	[Serializable]
	public class Display 
	{
		/// <summary>
		/// Finds the first unused rectangle.
		/// Works well until the desktop gets too small to have space with
		/// a contiguous outer boundary on the right... Then things get messy.
		/// The general answer to that is a combination of the pack-rectangles problem,
		/// and the find-maximum-space-partition problem.
		/// Both are known to be NP-hard problems.
		/// </summary>
		/// <returns>A location that could be used for a new monitor.</returns>
		public static Point FindValidLocation() 
		{
			// Starts at the origin and moves to the right edge of whichever attached display
			// reaches farthest right, taking that display's top. Example: displays at 0..1024 and
			// 1024..2304 give (2304, top of the second). With no attached displays the result
			// stays (0,0).
			Point retVal = new Point(0,0);
			foreach(AttachedDisplay attachedDisplay in AttachedDisplay.AllAttachedDisplays)
			{
				if(attachedDisplay.Area.Right > retVal.X)
				{
					retVal.X = attachedDisplay.Area.Right;
					retVal.Y = attachedDisplay.Area.Top;
				}
			}
			return retVal;
		}
		
		/// <summary>
		/// Registry key read by SetDefaultMode for default bit depth and resolution values.
		/// </summary>
		const string				 SOFTDEVICE_KEY					 = @"SYSTEM\CurrentControlSet\Services\MTXPARH\Device0";

		/// <summary>
		/// Retrieves a list of all display devices.
		/// </summary>
		public static Display[] AllDisplays 
		{ 
			get
			{
				// Mirroring drivers are skipped, so the list holds only devices that can carry a
				// desktop. Each Display keeps the raw enumeration index, which counts the skipped
				// devices too.
				ArrayList allDisplays = new ArrayList();

				Win32.DISPLAY_DEVICE displayDevice = new Win32.DISPLAY_DEVICE();
				displayDevice.cb = Marshal.SizeOf(displayDevice);
				int indexDisplay = 0;
				// EnumDisplayDevices returns false once the index passes the last device, which
				// ends the loop. The same struct is reused for every call, with cb set once
				// beforehand.
				while (Win32.EnumDisplayDevices(null, indexDisplay, ref displayDevice, 0))
				{
					if ((displayDevice.StateFlags & Win32.DISPLAY_DEVICE_MIRRORING_DRIVER) == 0) 
					{
						Display display = new Display(ref displayDevice, indexDisplay);
						allDisplays.Add(display);
					}
					indexDisplay++;
				}
				return (Display[])allDisplays.ToArray(typeof(Display));
			}
		}

		/// <summary>
		/// Retrieves a list of all display devices supplied by Matrox Graphics Inc.
		/// </summary>
		public static Display[] AllMatroxDisplays 
		{ 
			get
			{
				ArrayList matroxDisplays = new ArrayList();
				foreach (Display display in AllDisplays) 
				{
					if (display.IsMatrox) 
						matroxDisplays.Add(display);
				}
				return (Display[])matroxDisplays.ToArray(typeof(Display));
			}
		}

		/// <summary>
		/// Determines whether the specified name represents a display.
		/// </summary>
		/// <param name="name">Name of the display to test</param>
		/// <returns>true if a display exists; otherwise, false.</returns>
		/// <exception cref="ArgumentNullException">
		/// The <paramref name="name"/> parameter is <b>null</b>.</exception>
		public static bool IsValid(string name)
		{
			// Name comparison is exact and case-sensitive, and mirroring drivers never match.
			int indexDisplay = 0;

			if (name == null)
				throw new ArgumentNullException("name");

			Win32.DISPLAY_DEVICE displayDevice = new Win32.DISPLAY_DEVICE();
			displayDevice.cb = Marshal.SizeOf(displayDevice);
			while (Win32.EnumDisplayDevices(null, indexDisplay, ref displayDevice, 0))
			{
				if ((displayDevice.StateFlags & Win32.DISPLAY_DEVICE_MIRRORING_DRIVER) == 0 &&
					displayDevice.DeviceName == name)
					return true;
				indexDisplay++;
			}
			return false;
		}

		/// <summary>
		/// Retrieves a <see cref="Display"/> object for the display with the specified name.
		/// </summary>
		/// <param name="name">Name of the display to retrieve</param>
		/// <returns>The display matching the specified name.</returns>
		public static Display FromName(string name)
		{
			return new Display(name);
		}

		/// <summary>
		/// Display object constructor.
		/// </summary>
		/// <param name="name">Display name.</param>
		protected Display(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			int indexDisplay = 0;
			bool foundDevice = false;

			Win32.DISPLAY_DEVICE displayDevice = new Win32.DISPLAY_DEVICE();
			displayDevice.cb = Marshal.SizeOf(displayDevice);
			// The index is incremented after the match as well, so the matching device's index is
			// indexDisplay - 1 when the loop exits.
			while (!foundDevice && Win32.EnumDisplayDevices(null, indexDisplay, ref displayDevice, 0))
			{
				if ((displayDevice.StateFlags & Win32.DISPLAY_DEVICE_MIRRORING_DRIVER) == 0)
					foundDevice = (displayDevice.DeviceName == name);
				indexDisplay++;
			}

			if (!foundDevice)
				throw new ArgumentException("Not a valid display name.");

			this.mName = displayDevice.DeviceName;
			// Undo the final increment so mIndex is the raw EnumDisplayDevices index of the
			// matched device, the same value the other constructor receives.
			this.mIndex = indexDisplay - 1;
			this.mDeviceId = displayDevice.DeviceID;
			this.mDeviceKey = displayDevice.DeviceKey;
			this.mDeviceDescription = displayDevice.DeviceString;
			// A device counts as the vendor's when its PnP ID holds the vendor code or its
			// description holds the vendor name, both compared in upper case.
			this.mMatrox = mDeviceId.ToUpper().IndexOf("VEN_102B") != -1 || (displayDevice.DeviceString.ToUpper().IndexOf("MATROX") != -1);
		}

		/// <summary>
		/// Display object constructor.
		/// </summary>
		/// <param name="index">Display index on the adapter.</param>
		protected Display(ref Win32.DISPLAY_DEVICE displayDevice, int index)
		{
			// The index is stored as given and later passed back to EnumDisplayDevices, so it must
			// be the raw enumeration index, mirroring devices included.
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "display index can't be negative.");
			this.mName = displayDevice.DeviceName;
			this.mIndex = index;
			this.mDeviceId = displayDevice.DeviceID;
			this.mDeviceKey = displayDevice.DeviceKey;
			this.mDeviceDescription = displayDevice.DeviceString;
			this.mMatrox = (mDeviceId.ToUpper().IndexOf("VEN_102B") != -1 || (displayDevice.DeviceString.ToUpper().IndexOf("MATROX") != -1));
		}

		/// <summary>
		/// Retrieves the correpsonding <see cref="Win32Wrapper.DISPLAY_DEVICE"/> structure for this display.
		/// </summary>
		protected Matrox.PowerDesk.Win32Wrapper.Win32.DISPLAY_DEVICE ThisDisplayDeviceData
		{
			get 
			{
				Matrox.PowerDesk.Win32Wrapper.Win32.DISPLAY_DEVICE displayDevice = new Matrox.PowerDesk.Win32Wrapper.Win32.DISPLAY_DEVICE();
				displayDevice.cb = Marshal.SizeOf(displayDevice);
				// The device is enumerated again on every read, so state flags are always current.
				// If devices were added or removed since construction, mIndex can point at a
				// different device. The return value is ignored, so a failed call yields a struct
				// holding only cb.
				Matrox.PowerDesk.Win32Wrapper.Win32.EnumDisplayDevices(null, mIndex, ref displayDevice, 0);
				return displayDevice;
			}
		}

		/// <summary>
		/// Gets or sets whether this display is currently attached to the desktop.
		/// Attaching displays can be a risky affair.
		/// If you disable the display attached to the current window, the application will be terminated by Windows.
		/// </summary>
		public bool AttachedToDesktop
		{
			get 
			{ 
				// The test compares the masked flags with 1, so it is true only while the
				// attached-to-desktop flag has the value 1.
				return ((ThisDisplayDeviceData.StateFlags & Win32.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) == 1);
			}
			set 
			{
				if (value == true && AttachedToDesktop == false) 
				{
					// Attach
					Win32.DEVMODE retVal = new Win32.DEVMODE();
					retVal.dmSize = (short)Marshal.SizeOf(retVal);
					// The stored registry mode is used only if it describes a non-zero size;
					// otherwise the display has no usable saved mode.
					if (Win32.EnumDisplaySettingsEx(mName, Win32.ENUM_REGISTRY_SETTINGS, ref retVal, 0) && (retVal.dmPelsHeight != 0) && (retVal.dmPelsWidth != 0)) 
					{
						retVal.dmFields = Win32.DM_BITSPERPEL | Win32.DM_PELSWIDTH | Win32.DM_PELSHEIGHT | Win32.DM_POSITION | Win32.DM_DISPLAYFREQUENCY;
					} 
					else 
					{
						// It seems that display is disabled through non-persistent changes, or not described in persistent storage. 
						// Use default display parameters.
						SetDefaultMode(ref retVal);
					}
					// CDS_NORESET only records the change in the registry. If it is rejected, a
					// default mode is tried once, and that second result is not checked.
					if (Win32.ChangeDisplaySettingsEx(mName, ref retVal, IntPtr.Zero, Win32.CDS_UPDATEREGISTRY | Win32.CDS_NORESET, 0) != Win32.DISP_CHANGE_SUCCESSFUL) 
					{
						SetDefaultMode(ref retVal);
						Win32.ChangeDisplaySettingsEx(mName, ref retVal, IntPtr.Zero, Win32.CDS_UPDATEREGISTRY | Win32.CDS_NORESET, 0);
					}
					// Applies all pending registry changes together, so attach or detach takes
					// effect only from here.
					Win32Ex.ResetAllDisplaySettings();
				}

				// A width and height of 0 written to the registry is what detaches the display
				// once settings are reset. The result of the enumeration is not checked before the
				// fields are overwritten.
				if (value == false && AttachedToDesktop == true)
				{
					// Detach
					Win32.DEVMODE retVal = new Win32.DEVMODE();
					retVal.dmSize = (short) Marshal.SizeOf(retVal);
					Win32.EnumDisplaySettingsEx(mName, Win32.ENUM_REGISTRY_SETTINGS, ref retVal, 0);
					retVal.dmPelsWidth = 0;
					retVal.dmPelsHeight = 0;
					retVal.dmFields = Win32.DM_PELSWIDTH | Win32.DM_PELSHEIGHT | Win32.DM_POSITION;
					Win32.ChangeDisplaySettingsEx(mName, ref retVal, IntPtr.Zero, Win32.CDS_UPDATEREGISTRY | Win32.CDS_NORESET, 0);
					Win32Ex.ResetAllDisplaySettings();
				}
			}
		}

		/// <summary>
		/// Determines which desktop this display is on.
		/// </summary>
		public int DesktopIndex
		{
			// One-based form of the raw enumeration index, so a skipped mirroring device still
			// takes a number.
			get { return mIndex + 1; }
		}

		/// <summary>
		/// Name of the display.
		/// </summary>
		public string Name
		{
			get { return mName; }
		}

		/// <summary>
		/// Description of the display.
		/// </summary>
		public string Description
		{	
			get { return mDeviceDescription; }
		}

		/// <summary>
		/// Device identifier of the display.
		/// </summary>
		public string DeviceId
		{
			get { return mDeviceId; }
		}

		/// <summary>
		/// Device registry key of the display.
		/// </summary>
		public string DeviceKey
		{
			get { return mDeviceKey; }
		}

		/// <summary>
		/// Determines whether the display is supplied by Matrox.
		/// </summary>
		public bool IsMatrox
		{
			get { return mMatrox; }
		}

		/// <summary>
		/// Retrieves an <see cref="AttachedDisplay"/> object for this display.
		/// </summary>
		/// <remarks>
		/// <b>AttachedDisplay</b> objects provide special information about displays attached to the desktop.
		/// </remarks>
		/// <exception cref="InvalidOperationException">
		/// The display for this object is not attached to the desktop.
		/// </exception>
		public AttachedDisplay AttachedDisplay
		{
			get 
			{
				if (!this.AttachedToDesktop)
					throw new InvalidOperationException("Display not attached to the desktop.");
				// A new object is built from the name each time, so it reflects the state at the
				// moment of the call.
				return AttachedDisplay.FromName(mName);
			}
		}

		/// <summary>
		/// Retrieves an <see cref="Adapter"/> object for this display.
		/// </summary>
		public Adapter Adapter
		{
			get { return Adapter.FromDisplay(this); }
		}

		/// <summary>
		/// Attaches a display to the desktop.
		/// </summary>
		/// <param name="mode">Mode settings for display.</param>
		/// <returns></returns>
		public bool AttachToDesktop(ModeChange mode)
		{
			Win32.DEVMODE devMode = new Win32.DEVMODE();
			devMode.dmSize = (short)Marshal.SizeOf(devMode);
			// The position is chosen before the size fields are filled, using mode.Size whether or
			// not SizeSpecified is set.
			Point position = FindAttachPoint(mode.Size);
			devMode.u.dmPosition.x = position.X;
			devMode.u.dmPosition.y = position.Y;
			devMode.dmFields = Win32.DM_POSITION;
			if (mode.PixelDepthSpecified)
			{
				devMode.dmBitsPerPel = mode.PixelDepth;
				devMode.dmFields |= Win32.DM_BITSPERPEL;
			}
			if (mode.SizeSpecified)
			{
				devMode.dmPelsWidth = mode.Size.Width;
				devMode.dmPelsHeight = mode.Size.Height;
				devMode.dmFields |= Win32.DM_PELSWIDTH | Win32.DM_PELSHEIGHT;
			}
			if (mode.FrequencySpecified)
			{
				devMode.dmDisplayFrequency = mode.Frequency;
				devMode.dmFields |= Win32.DM_DISPLAYFREQUENCY;
			}
			// With CDS_NORESET the change is only staged, and the reset below runs only when
			// staging succeeded. On failure nothing is applied.
			bool returnValue =  (Win32.ChangeDisplaySettingsEx(this.Name, ref devMode, IntPtr.Zero, Win32.CDS_UPDATEREGISTRY | Win32.CDS_NORESET, 0) == Win32.DISP_CHANGE_SUCCESSFUL);
			if (returnValue)
			{
				Win32Ex.ResetAllDisplaySettings();
			}
			return returnValue;
		}


		/// <summary>
		/// Attaches a display to the desktop.
		/// </summary>
		/// <param name="mode">Mode settings for display.</param>
		/// <param name="position">Virtual desktop coodinates to attach display</param>
		/// <returns></returns>
		public bool AttachToDesktop(ModeChange mode, Point position)
		{
			// Same as the overload above, but the caller's position is used without checking for
			// overlap or adjacency.
			Win32.DEVMODE devMode = new Win32.DEVMODE();
			devMode.dmSize = (short)Marshal.SizeOf(devMode);
			devMode.u.dmPosition.x = position.X;
			devMode.u.dmPosition.y = position.Y;
			devMode.dmFields = Win32.DM_POSITION;
			if (mode.PixelDepthSpecified)
			{
				devMode.dmBitsPerPel = mode.PixelDepth;
				devMode.dmFields |= Win32.DM_BITSPERPEL;
			}
			if (mode.SizeSpecified)
			{
				devMode.dmPelsWidth = mode.Size.Width;
				devMode.dmPelsHeight = mode.Size.Height;
				devMode.dmFields |= Win32.DM_PELSWIDTH | Win32.DM_PELSHEIGHT;
			}
			if (mode.FrequencySpecified)
			{
				devMode.dmDisplayFrequency = mode.Frequency;
				devMode.dmFields |= Win32.DM_DISPLAYFREQUENCY;
			}
			bool returnValue =  (Win32.ChangeDisplaySettingsEx(this.Name, ref devMode, IntPtr.Zero, Win32.CDS_UPDATEREGISTRY | Win32.CDS_NORESET, 0) == Win32.DISP_CHANGE_SUCCESSFUL);
			if (returnValue)
			{
				Win32Ex.ResetAllDisplaySettings();
			}
			return returnValue;
		}
		/// <summary>
		/// Sets the devmode struct to the default rectangle of a monitor somewhere to the right of any others (to the right to preserve Z-order)...
		/// </summary>
		/// <param name="devMode"></param>
		void SetDefaultMode(ref Win32.DEVMODE devMode) {
			Win32.DEVMODE newDevModeStruct = new Win32.DEVMODE();
			newDevModeStruct.dmSize = (short)Marshal.SizeOf(newDevModeStruct);
			bool foundDefaultFromRegistryKeys = false;
			// Registry defaults are used only when all three values are present. A value stored
			// with a non-integer type would make the cast throw.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(SOFTDEVICE_KEY);
			if(key != null) 
			{
				int bitdepth = (int)key.GetValue("DefaultSettings.BitsPerPel", -1);
				int width = (int)key.GetValue("DefaultSettings.XResolution", -1);
				int height = (int)key.GetValue("DefaultSettings.YResolution", -1);
				if(bitdepth != -1 && width != -1 && height != -1) 
				{
					foundDefaultFromRegistryKeys = true;
					newDevModeStruct.dmBitsPerPel = bitdepth;
					newDevModeStruct.dmPelsHeight = height;
					newDevModeStruct.dmPelsWidth = width;
				}
				key.Close();
			}

			if(foundDefaultFromRegistryKeys == false) 
			{
				// Otherwise, just find the first resolution of 800 x 600 or better...
				int iModeNum = 0;
				Matrox.PowerDesk.Win32Wrapper.Win32.DEVMODE devMode2 = new Matrox.PowerDesk.Win32Wrapper.Win32.DEVMODE();
				devMode2.dmSize = (short)Marshal.SizeOf(devMode2);
				while(Matrox.PowerDesk.Win32Wrapper.Win32.EnumDisplaySettings(this.mName, iModeNum, ref devMode2))
				{
					{
						// Takes the first enumerated mode of at least 800 x 600, which is not
						// necessarily the smallest. If none qualifies, the struct stays empty
						// apart from dmSize.
						if(devMode2.dmPelsWidth >= 800 && devMode2.dmPelsHeight >= 600) 
						{
							newDevModeStruct = devMode2;
							break;
						}
					}
					++iModeNum;
				}
			}
			// The frequency flag is not set, so the driver picks the refresh rate. The position is
			// always placed right of every attached display.
			newDevModeStruct.dmFields = Win32.DM_BITSPERPEL | Win32.DM_PELSWIDTH | Win32.DM_PELSHEIGHT | Win32.DM_POSITION;
			Point position = Display.FindValidLocation();
			newDevModeStruct.u.dmPosition.x = position.X;
			newDevModeStruct.u.dmPosition.y = position.Y;
			devMode = newDevModeStruct;
		}

		/// <summary>
		/// Finds a valid position in the virtual desktop.
		/// </summary>
		/// <param name="proposedSize">Proposed display size</param>
		/// <returns></returns>
		Point FindAttachPoint(Size proposedSize)
		{
            Point point = new Point(0, 0);

            bool rectIsValid = false;

            Win32.DEVMODE thisDisplayDevMode = new Win32.DEVMODE();
            thisDisplayDevMode.dmSize = (short)Marshal.SizeOf(thisDisplayDevMode);
            // Starts from the display's saved registry position. An attached display keeps that
            // position and the proposed size is ignored.
            if (Win32.EnumDisplaySettingsEx(Name, Win32.ENUM_REGISTRY_SETTINGS, ref thisDisplayDevMode, 0))
            {
                rectIsValid = true;
                point.X = thisDisplayDevMode.u.dmPosition.x;
                point.Y = thisDisplayDevMode.u.dmPosition.y;

                if (this.AttachedToDesktop)
                {
                    return point;
                }

                Rectangle rect = new Rectangle(point, proposedSize);

                // The saved position is rejected if a rectangle of the proposed size there would
                // overlap any attached display.
                foreach (AttachedDisplay attachedDisplay in AttachedDisplay.AllAttachedDisplays)
                {
                    if (rect.IntersectsWith(attachedDisplay.Area))
                    {
                        rectIsValid = false;
                        break;
                    }
                }
                if (rectIsValid)
                {
                    // A non-overlapping spot must also touch its nearest display along a shared
                    // edge segment. Example: a rect at Left = 1024 beside a display covering
                    // 0..1024 with Top 0 and Bottom 768 is kept only when rect.Top < 768 and
                    // rect.Bottom > 0. Corner contact or any gap rejects it.
                    AttachedDisplay nearestDisplay = null;
                    int min_distance = int.MaxValue;
                    foreach (AttachedDisplay attachedDisplay in AttachedDisplay.AllAttachedDisplays)
                    {
                        int distance = DistanceAlgos.RectToRectDistance(rect, attachedDisplay.Area);
                        if (distance < min_distance)
                        {
                            min_distance = distance;
                            nearestDisplay = attachedDisplay;
                        }
                    }

                    // nearestDisplay is assumed non-null here, which needs at least one attached
                    // display.
                    if (rect.Left == nearestDisplay.Area.Right)
                    {
                        if (rect.Top >= nearestDisplay.Area.Bottom || rect.Bottom <= nearestDisplay.Area.Top)
                        {
                            rectIsValid = false;
                        }
                    }
                    else if ((rect.X + rect.Width) == nearestDisplay.Area.X)
                    {
                        if (rect.Top >= nearestDisplay.Area.Bottom || rect.Bottom <= nearestDisplay.Area.Top)
                            rectIsValid = false;
                    }
                    else if (rect.Y == (nearestDisplay.Area.Y + nearestDisplay.Area.Height))
                    {
                        if (rect.Left >= nearestDisplay.Area.Right || rect.Right <= nearestDisplay.Area.Left)
                            rectIsValid = false;
                    }
                    else if ((rect.Y + rect.Height) == nearestDisplay.Area.Y)
                    {
                        if (rect.Left >= nearestDisplay.Area.Right || rect.Right <= nearestDisplay.Area.Left)
                            rectIsValid = false;
                    }
                    else
                    {
                        rectIsValid = false;
                    }
                }
            }

            if (!rectIsValid)
            {
                // Fallback is the same right-of-everything rule as FindValidLocation, used when
                // there is no registry position or the saved spot fails the checks above.
                point = new Point(0, 0);
                foreach (AttachedDisplay attachedDisplay in AttachedDisplay.AllAttachedDisplays)
                {
                    if (attachedDisplay.Area.Right > point.X)
                    {
                        point.X = attachedDisplay.Area.Right;
                        point.Y = attachedDisplay.Area.Top;
                    }
                }

            }

			return point;
		}


		public override int GetHashCode()
		{
			// Hashes by name while Equals compares enumeration indices. The two agree only while
			// the name-to-index mapping stays the same.
			return this.mName.GetHashCode();
		}

		public override bool Equals(object src)
		{
			if (src == null || (!(src is Display)))
				return false;
			return (this.mIndex == (src as Display).mIndex);
		}

		/// <summary>
		/// Device name.
		/// </summary>
		protected string mName;
		/// <summary>
		/// Device index on the adapter.
		/// </summary>
		protected int mIndex;
		/// <summary>
		/// Registry key containing the monitor information.
		/// </summary>
		protected string mDeviceKey;
		/// <summary>
		/// Device ID.
		/// </summary>
		protected string mDeviceId;
		/// <summary>
		/// Device description.
		/// </summary>
		protected string mDeviceDescription;
		/// <summary>
		/// Determines whether the device is manufactured by Matrox.
		/// </summary>
		protected bool mMatrox;
	}
}
