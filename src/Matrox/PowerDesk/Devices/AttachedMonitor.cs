using System;
using System.Runtime.InteropServices;
using Matrox.PowerDesk.Win32Wrapper;

namespace Matrox.PowerDesk.Devices
{
	/// <summary>
	/// Class/factory object to provide access to IAttachedMonitor objects: the monitor device that
	/// Windows lists under an attached display.
	/// </summary>
	public sealed class AttachedMonitor
	{
		private AttachedMonitor()
		{
		}

		public static IAttachedMonitor FromDisplay(IAttachedDisplay display)
		{
			return new IAttachedMonitorImpl(display);
		}

		/// <summary>
		/// Concrete implementation of IAttachedMonitor. This class is sharable between .Net
		/// remoting-peered applications.
		/// </summary>
		[Serializable]
		private class IAttachedMonitorImpl : IAttachedMonitor
		{
			public IAttachedMonitorImpl(IAttachedDisplay display)
			{
				if (display == null)
				{
					throw new ArgumentNullException("display");
				}
				mDisplay = display;
			}

			bool IAttachedMonitor.Valid
			{
				get
				{
					Win32Display.DISPLAY_DEVICE device;
					return mDisplay.Valid && GetDevice(out device);
				}
			}
			IAttachedDisplay IAttachedMonitor.AttachedDisplay { get { return mDisplay; } }
			string IAttachedMonitor.Name { get { return Device.DeviceName; } }
			string IAttachedMonitor.Description { get { return Device.DeviceString; } }
			string IAttachedMonitor.DeviceId { get { return Device.DeviceID; } }
			string IAttachedMonitor.DeviceKey { get { return Device.DeviceKey; } }

			/// <summary>
			/// The first device Windows lists under the display's name is its monitor.
			/// </summary>
			private bool GetDevice(out Win32Display.DISPLAY_DEVICE device)
			{
				device = new Win32Display.DISPLAY_DEVICE();
				device.cb = Marshal.SizeOf(device);
				return Win32Display.EnumDisplayDevices(mDisplay.Name, 0, ref device, 0);
			}

			private Win32Display.DISPLAY_DEVICE Device
			{
				get
				{
					Win32Display.DISPLAY_DEVICE device;
					if (!mDisplay.Valid || !GetDevice(out device))
					{
						throw new ApplicationException("Invalid monitor on display: " + mDisplay);
					}
					return device;
				}
			}

			public override string ToString() { return mDisplay + " (Monitor)"; }

			private IAttachedDisplay mDisplay;
		}
	}
}
