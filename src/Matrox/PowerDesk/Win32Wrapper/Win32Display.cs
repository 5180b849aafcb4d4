using System;
using System.Runtime.InteropServices;

namespace Matrox.PowerDesk.Win32Wrapper
{
	/// <summary>
	/// Contains wrappers to Win32 API calls pertaining to display devices.
	/// </summary>
    public class Win32Display
    {
		/// <summary>
		/// DisplayDevice flags.
		/// </summary>
		public class DISPLAY_DEVICE_FLAGS
		{
			/// <summary>
			/// Bit flags found in DISPLAY_DEVICE.StateFlags. Several can be set at once, so test
			/// each one with &amp;.
			/// </summary>
			public const int ATTACHED_TO_DESKTOP = 0x00000001;
			public const int MIRRORING_DRIVER = 0x00000008;
			public const int MODESPRUNED = 0x08000000;
			public const int MULTI_DRIVER = 0x00000002;
			public const int PRIMARY_DEVICE = 0x00000004;
		}

		/// <summary>
		/// DisplayEnum flags.
		/// </summary>
		public class ENUM_FLAGS
		{
			/// <summary>
			/// Passed as iModeNum in place of a mode index. Mode indexes start at 0, and
			/// enumeration ends when the call returns false.
			/// </summary>
			public const int CURRENT_SETTINGS = -1;
			public const int REGISTRY_SETTINGS = -2;
		}
		
		/// <summary>
		/// EnumDisplaySetting flags.
		/// </summary>
		public class DM_FLAGS
		{
			/// <summary>
			/// Set in DEVMODE.dmFields to mark which fields the call should read; for example,
			/// PELSWIDTH | PELSHEIGHT = 0x00180000 for a resolution change.
			/// </summary>
			public const int BITSPERPEL = 0x00040000;
			public const int PELSWIDTH = 0x00080000;
			public const int PELSHEIGHT = 0x00100000;
			public const int DISPLAYFLAGS = 0x00200000;
			public const int DISPLAYFREQUENCY = 0x00400000;
			public const int POSITION = 0x00000020;
		}

		/// <summary>
		/// DisplayEnum flags.
		/// </summary>
		public class CDS_FLAGS
		{
			/// <summary>
			/// Combinable dwflags for ChangeDisplaySettingsEx. UPDATEREGISTRY | NORESET stores a
			/// change without applying it; a later call with null arguments, as in
			/// ResetAllDisplaySettings, applies it.
			/// </summary>
			public const int FULLSCREEN = 0x00000004;
			public const int GLOBAL = 0x00000008;
			public const int NORESET = 0x10000000;
			public const int RESET = 0x40000000;
			public const int SET_PRIMARY = 0x00000010;
			public const int TEST = 0x00000002;
			public const int UPDATEREGISTRY = 0x00000001;
			public const int VIDEOPARAMETERS = 0x00000020;
		}

		/// <summary>
		/// DisplayEnum return values.
		/// </summary>
		public class DISP_FLAGS
		{
			/// <summary>
			/// Negative returns mean failure; CHANGE_RESTART means the change takes effect only
			/// after a reboot.
			/// </summary>
			public const int CHANGE_SUCCESSFUL = 0;
			public const int CHANGE_RESTART = 1;
			public const int CHANGE_FAILED = -1;
			public const int CHANGE_BADMODE = -2;
			public const int CHANGE_NOTUPDATED = -3;
			public const int CHANGE_BADFLAGS = -4;
			public const int CHANGE_BADPARAM = -5;
			public const int CHANGE_BADDUALVIEW = -6;
		}
		
		/// <summary>
		/// EnumDisplaySettingsEx flags.
		/// </summary>
		public class EDS_FLAGS
		{
			public const int RAWMODE = 0x00000002;
		}

		/// <summary>
		/// Flat names of the flags above, as the callers use them.
		/// </summary>
		public const int DD_MIRRORING_DRIVER = DISPLAY_DEVICE_FLAGS.MIRRORING_DRIVER;
		public const int DM_BITSPERPEL = DM_FLAGS.BITSPERPEL;
		public const int DM_PELSWIDTH = DM_FLAGS.PELSWIDTH;
		public const int DM_PELSHEIGHT = DM_FLAGS.PELSHEIGHT;
		public const int DM_DISPLAYFREQUENCY = DM_FLAGS.DISPLAYFREQUENCY;
		public const int DM_POSITION = DM_FLAGS.POSITION;
		public const int CDS_NORESET = CDS_FLAGS.NORESET;
		public const int CDS_RESET = CDS_FLAGS.RESET;
		public const int CDS_UPDATEREGISTRY = CDS_FLAGS.UPDATEREGISTRY;
		public const int DISP_CHANGE_SUCCESSFUL = DISP_FLAGS.CHANGE_SUCCESSFUL;

        /// <summary>
        /// DISPLAY_DEVICE.cb must hold its marshalled size before the call. With Unicode fields
        /// that is 4 + 64 + 256 + 4 + 256 + 256 = 840 bytes.
        /// </summary>
        [DllImport("User32.dll", EntryPoint="EnumDisplayDevices", CharSet=CharSet.Unicode)]
        public static extern bool EnumDisplayDevices(string lpDevice, int iDevNum, 
            ref DISPLAY_DEVICE lpDisplayDevice, int dwFlags);

        /// <summary>
        /// DEVMODE.dmSize must hold Marshal.SizeOf(typeof(DEVMODE)) before the call.
        /// </summary>
        [DllImport("User32.dll", EntryPoint="EnumDisplaySettings", CharSet=CharSet.Auto)]
        public static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, 
            ref DEVMODE lpDevMode);

		[DllImport("User32.dll", EntryPoint="EnumDisplaySettingsEx", CharSet=CharSet.Auto)]
		public static extern bool EnumDisplaySettingsEx(string lpszDeviceName, int iModeNum, 
			ref DEVMODE lpDevMode, int dwFlags);
				
        [DllImport("User32.dll", EntryPoint="ChangeDisplaySettingsEx", CharSet=CharSet.Auto)]
        public static extern int ChangeDisplaySettingsEx(string lpszDeviceName, 
            ref DEVMODE lpDevMode, IntPtr hwnd, int dwflags, int lParam);

		/// <summary>
		/// This IntPtr overload lets IntPtr.Zero be passed for lpDevMode, which the ref DEVMODE
		/// overload cannot express.
		/// </summary>
		[DllImport("User32.dll", EntryPoint="ChangeDisplaySettingsEx", CharSet=CharSet.Auto)]
		public static extern int ChangeDisplaySettingsEx(string lpszDeviceName, 
			IntPtr lpDevMode, IntPtr hwnd, int dwflags, int lParam);

        /// <summary>
        /// The actual call to ChangeDisplaySettingsEx with all null args to force a
        /// reset of the resolution of all active monitors to the outlook-user registry value.  
        /// </summary>
        [DllImport("User32.dll", EntryPoint="ChangeDisplaySettingsEx", CharSet=CharSet.Auto)]
        private static extern int ResetAllDisplaySettingsInternal(IntPtr lpszDeviceName, 
            IntPtr lpDevMode, IntPtr hwnd, int dwflags, int lParam);

        /// <summary>
        /// Wrapper around Call to ChangeDisplaySettingsEx and forces a reset of the resolution
        /// of all active monitors to the outlook-user registry value. 
        /// </summary>
        public static int ResetAllDisplaySettings() 
        {
            // A null device and mode with flags 0 make Windows apply the settings stored in the
            // registry to every display. Returns a DISP_FLAGS value.
            return ResetAllDisplaySettingsInternal(IntPtr.Zero, IntPtr.Zero, 
                IntPtr.Zero, 0, 0);
        }

        /// <summary>
        /// The monitor that intersects the rectangle most; with flags 0 a null handle when none
        /// does.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern IntPtr MonitorFromRect(ref Win32.RECT lprc, int dwFlags);

        /// <summary>
        /// MONITORINFO.cbSize must hold Marshal.SizeOf(typeof(MONITORINFO)) before the call.
        /// </summary>
        [DllImport("User32.dll", CharSet=CharSet.Auto)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        [StructLayout(LayoutKind.Sequential)]
        public struct MONITORINFO
        {
            public int cbSize;
            public Win32.RECT rcMonitor;
            public Win32.RECT rcWork;
            public int dwFlags;
        }

        /// <summary>
        /// Defines the type of data being passed around. (optimization)
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct DEVMODE_union
        {
            /// <summary>
            /// Explicit offsets overlay the printer fields with dmPosition, since both span 8 bytes
            /// from offset 0. x shares its bytes with dmOrientation and dmPaperSize.
            /// </summary>
            [FieldOffset(0)] public short dmOrientation;
            [FieldOffset(2)] public short dmPaperSize;
            [FieldOffset(4)] public short dmPaperLength;
            [FieldOffset(6)] public short dmPaperWidth;
            [FieldOffset(0)] public Win32.POINTL dmPosition;
        }

        /// <summary>
        /// Field order and sizes must follow the Windows DEVMODE exactly; CharSet.Auto here matches
        /// the Auto imports that take it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)] 
        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;              
            private const int CCHFORMNAME = 32;                

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int  dmFields;
            
            public DEVMODE_union u;
            
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;

            /// <summary>
            /// An int that represents the 'tri-function' of 
            /// DisplayFlags, DmNup, and ICMIntent.
            /// </summary>
            public int dmDisplayFlags_Or_Nup;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
		/// Describes a displays configuration. This corresponds to the leftmost column in 
		/// the 'Display Properties' control panel. Contains listing of all supported (given the
		/// current configuration) display resolutions and refresh rates.
		/// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)] 
        public struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)] 
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)] 
            public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)] 
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)] 
            public string DeviceKey;
        }
    }
}
