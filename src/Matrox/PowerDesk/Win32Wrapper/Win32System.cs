/*
 * Collects numeric constants and User32, Kernel32 and Wtsapi32 entry points that the wrapper
 * passes to Windows, plus two helpers that do more than forward a call. The index tables, such as
 * SM_INDEX and SPI_INDEX, are plain int constants handed to GetSystemMetrics and
 * SystemParametersInfo. WTS_NOTIFY and WTS_NOTIFY_ID pair with the session notification imports.
 * ExitWindows first enables the shutdown privilege on the current process token through
 * Win32Kernel, then calls the protected ExitWindowsEx import. RegisterHotKey turns Windows Forms
 * Keys modifier bits into the OS modifier flags before calling its private native import, so
 * callers never build raw MOD_ values.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;

namespace Matrox.PowerDesk.Win32Wrapper
{
	/// <summary>
	/// Windows access methods and APIs
	/// </summary>
	public class Win32System
    {
        #region SM Index

        //
        // System Metrics
        //
        public class SM_INDEX
        {
            /// <summary>
            /// Each value is an index argument for GetSystemMetrics, and the class only groups
            /// them: SM_INDEX.CXSCREEN is 0, and GetSystemMetrics(0) returns the primary screen
            /// width in pixels.
            /// </summary>
            public const int CXSCREEN = 0;
            public const int CYSCREEN = 1;
            public const int CXVSCROLL = 2;
            public const int CYHSCROLL = 3;
            public const int CYCAPTION = 4;
            public const int CXBORDER = 5;
            public const int CYBORDER = 6;
            public const int CXDLGFRAME = 7;
            // This is an alias for CXDLGFRAME. 
            public const int CXFIXEDFRAME = CXDLGFRAME; 

            public const int CYDLGFRAME = 8;
            // This is an alias for CYDLGFRAME. 
            public const int CYFIXEDFRAME = CYDLGFRAME;

            public const int CYVTHUMB = 9;
            public const int CXHTHUMB = 10;
            public const int CXICON = 11;
            public const int CYICON = 12;
            public const int CXCURSOR = 13;
            public const int CYCURSOR = 14;
            public const int CYMENU = 15;
            public const int CXFULLSCREEN = 16;
            public const int CYFULLSCREEN = 17;
            public const int CYKANJIWINDOW = 18;
            public const int MOUSEPRESENT = 19;
            public const int CYVSCROLL = 20;
            public const int CXHSCROLL = 21;
            public const int DEBUG = 22;
            public const int SWAPBUTTON = 23;
            public const int RESERVED1 = 24;
            public const int RESERVED2= 25;
            public const int RESERVED3 = 26;
            public const int RESERVED4 = 27;
            public const int CXMIN = 28;
            public const int CYMIN = 29;
            public const int CXSIZE = 30;
            public const int CYSIZE = 31;
            public const int CXFRAME = 32;
            // This is an alias for CXFRAME. 
            public const int CXSIZEFRAME = CXFRAME;

            public const int CYFRAME = 33;
            // This is an alias for CYFRAME. 
            public const int CYSIZEFRAME = CYFRAME;

            public const int CXMINTRACK = 34;
            public const int CYMINTRACK = 35;
            public const int CXDOUBLECLK = 36;
            public const int CYDOUBLECLK = 37;
            public const int CXICONSPACING = 38;
            public const int CYICONSPACING = 39;
            public const int MENUDROPALIGNMENT = 40;
            public const int PENWINDOWS = 41;
            public const int DBCSENABLED = 42;
            public const int CMOUSEBUTTONS = 43;
            public const int SECURE = 44;
            public const int CXEDGE = 45;
            public const int CYEDGE = 46;
            public const int CXMINSPACING = 47;
            public const int CYMINSPACING = 48;
            public const int CXSMICON = 49;
            public const int CYSMICON = 50;
            public const int CYSMCAPTION = 51;
            public const int CXSMSIZE = 52;
            public const int CYSMSIZE = 53;
            public const int CXMENUSIZE = 54;
            public const int CYMENUSIZE = 55;
            public const int ARRANGE = 56;
            public const int CXMINIMIZED = 57;
            public const int CYMINIMIZED = 58;
            public const int CXMAXTRACK = 59;
            public const int CYMAXTRACK = 60;
            public const int CXMAXIMIZED = 61;
            public const int CYMAXIMIZED = 62;
            public const int NETWORK = 63;
            public const int CLEANBOOT = 67;
            public const int CXDRAG = 68;
            public const int CYDRAG = 69;
            public const int SHOWSOUNDS = 70;
            public const int CXMENUCHECK = 71;
            public const int CYMENUCHECK = 72;
            public const int SLOWMACHINE = 73;
            public const int MIDEASTENABLED = 74;
            public const int MOUSEWHEELPRESENT = 75;
            public const int XVIRTUALSCREEN = 76;
            public const int YVIRTUALSCREEN = 77;
            public const int CXVIRTUALSCREEN = 78;
            public const int CYVIRTUALSCREEN = 79;
            public const int CMONITORS = 80;
            public const int SAMEDISPLAYFORMAT = 81;
            public const int IMMENABLED = 82;
            public const int CXFOCUSBORDER = 83;
            public const int CYFOCUSBORDER = 84;
            /// <summary>
            /// REMOTESESSION and SHUTTINGDOWN sit far above the 0 to 84 run, so a loop over indices
            /// up to CYFOCUSBORDER does not reach them.
            /// </summary>
            public const int REMOTESESSION = 0x1000;
            public const int SHUTTINGDOWN		= 0x2000;
        }

        #endregion

        #region SPI Index

        //
        // SystemParametersInfo
        //
        public class SPI_INDEX
        {
            /// <summary>
            /// Action codes for the iAction argument of the SystemParametersInfo overloads below.
            /// Many GET codes have a SET partner one higher, such as GETBEEP 1 and SETBEEP 2, but
            /// the pairing is not uniform: SETDRAGFULLWINDOWS is 37 and GETDRAGFULLWINDOWS is 38.
            /// </summary>
            public const int GETBEEP=                      1;
            public const int SETBEEP=                      2;
            public const int GETMOUSE=                     3;
            public const int SETMOUSE=                     4;
            public const int GETBORDER=                    5;
            public const int SETBORDER=                    6;
            public const int GETKEYBOARDSPEED=             10;
            public const int SETKEYBOARDSPEED=             11;
            public const int LANGDRIVER=					12;
            public const int ICONHORIZONTALSPACING=        13;
            public const int GETSCREENSAVETIMEOUT=         14;
            public const int SETSCREENSAVETIMEOUT=         15;
            public const int GETSCREENSAVEACTIVE=          16;
            public const int SETSCREENSAVEACTIVE=          17;
            public const int GETGRIDGRANULARITY=           18;
            public const int SETGRIDGRANULARITY=           19;
            public const int SETDESKWALLPAPER=             20;
            public const int SETDESKPATTERN=               21;
            public const int GETKEYBOARDDELAY=             22;
            public const int SETKEYBOARDDELAY=             23;
            public const int ICONVERTICALSPACING=          24;
            public const int GETICONTITLEWRAP=             25;
            public const int SETICONTITLEWRAP=             26;
            public const int GETMENUDROPALIGNMENT=         27;
            public const int SETMENUDROPALIGNMENT=         28;
            public const int SETDOUBLECLKWIDTH=            29;
            public const int SETDOUBLECLKHEIGHT=           30;
            public const int GETICONTITLELOGFONT=          31;
            public const int SETDOUBLECLICKTIME=           32;
            public const int SETMOUSEBUTTONSWAP=           33;
            public const int SETICONTITLELOGFONT=          34;
            public const int GETFASTTASKSWITCH=            35;
            public const int SETFASTTASKSWITCH=            36;
            public const int SETDRAGFULLWINDOWS=			37;
            public const int GETDRAGFULLWINDOWS=			38;
            public const int GETNONCLIENTMETRICS=			41;
            public const int SETNONCLIENTMETRICS=			42;
            public const int GETMINIMIZEDMETRICS=			43;
            public const int SETMINIMIZEDMETRICS=			44;
            public const int GETICONMETRICS =				45;
            public const int SETICONMETRICS =				46;
            public const int SETWORKAREA = 47;
            public const int GETWORKAREA = 48;
            public const int SETPENWINDOWS = 49;
            public const int GETHIGHCONTRAST = 66;
            public const int SETHIGHCONTRAST = 67;			
            public const int GETKEYBOARDPREF =             68;
            public const int SETKEYBOARDPREF =             69;
            public const int GETSCREENREADER =             70;
            public const int SETSCREENREADER =             71;
            public const int GETANIMATION    =             72;
            public const int SETANIMATION    =             73;
            public const int GETFONTSMOOTHING =            74;
            public const int SETFONTSMOOTHING =            75;
            public const int SETDRAGWIDTH =				76;
            public const int SETDRAGHEIGHT =				77;
            public const int SETHANDHELD =					78;
            public const int GETLOWPOWERTIMEOUT =			79;
            public const int GETPOWEROFFTIMEOUT =			80;
            public const int SETLOWPOWERTIMEOUT =			81;
            public const int SETPOWEROFFTIMEOUT =			82;
            public const int GETLOWPOWERACTIVE =			83;
            public const int GETPOWEROFFACTIVE =			84;
            public const int SETLOWPOWERACTIVE =			85;
            public const int SETPOWEROFFACTIVE =			86;
            public const int SETCURSORS =					87;
            public const int SETICONS =					88;
            public const int GETDEFAULTINPUTLANG =			89;
            public const int SETDEFAULTINPUTLANG =			90;
            public const int SETLANGTOGGLE =				91;
            public const int GETWINDOWSEXTENSION =			92;
            public const int SETMOUSETRAILS =				93;
            public const int GETMOUSETRAILS =				94;
            /// <summary>
            /// SETSCREENSAVERRUNNING and SCREENSAVERRUNNING share 97, so either name selects the
            /// same action.
            /// </summary>
            public const int SETSCREENSAVERRUNNING =		97;
            public const int SCREENSAVERRUNNING =			97;
            /// <summary>
            /// The codes from 50 to 65 are listed after the 90s. Declaration order has no effect
            /// here, because only the values are passed to Windows.
            /// </summary>
            public const int GETFILTERKEYS	=				50;
            public const int SETFILTERKEYS=				51;
            public const int GETTOGGLEKEYS=				52;
            public const int SETTOGGLEKEYS=				53;
            public const int GETMOUSEKEYS  =				54;
            public const int SETMOUSEKEYS  =				55;
            public const int GETSHOWSOUNDS =				56;
            public const int SETSHOWSOUNDS =				57;
            public const int GETSTICKYKEYS =				58;
            public const int SETSTICKYKEYS =				59;
            public const int GETACCESSTIMEOUT =			60;
            public const int SETACCESSTIMEOUT =			61;
            public const int GETSERIALKEYS =				62;
            public const int SETSERIALKEYS =				63;
            public const int GETSOUNDSENTRY =				64;
            public const int SETSOUNDSENTRY =				65;
            public const int GETSNAPTODEFBUTTON =			95;
            public const int SETSNAPTODEFBUTTON =			96;
            public const int GETMOUSEHOVERWIDTH =			98;
            public const int SETMOUSEHOVERWIDTH =			99;
            public const int GETMOUSEHOVERHEIGHT =			100;
            public const int SETMOUSEHOVERHEIGHT =			101;
            public const int GETMOUSEHOVERTIME =			102;
            public const int SETMOUSEHOVERTIME =			103;
            public const int GETWHEELSCROLLLINES =			104;
            public const int SETWHEELSCROLLLINES =			105;
            public const int GETMENUSHOWDELAY =			106;
            public const int SETMENUSHOWDELAY =			107;
            public const int GETSHOWIMEUI =				110;
            public const int SETSHOWIMEUI =				111;
            public const int GETMOUSESPEED =				112;
            public const int SETMOUSESPEED =				113;
            /// <summary>
            /// GETSCREENSAVERRUNNING is 114, a separate code from the 97 used by the set action
            /// above.
            /// </summary>
            public const int GETSCREENSAVERRUNNING =		114;
            public const int GETDESKWALLPAPER =			115;
            /// <summary>
            /// The block from 0x1000 keeps strict pairs, with each GET code followed by its SET
            /// code, for example GETMENUANIMATION 0x1002 and SETMENUANIMATION 0x1003.
            /// </summary>
            public const int GETACTIVEWINDOWTRACKING =		0x1000;
            public const int SETACTIVEWINDOWTRACKING =		0x1001;
            public const int GETMENUANIMATION        =		0x1002;
            public const int SETMENUANIMATION        =		0x1003;
            public const int GETCOMBOBOXANIMATION    =		0x1004;
            public const int SETCOMBOBOXANIMATION    =		0x1005;
            public const int GETLISTBOXSMOOTHSCROLLING =	0x1006;
            public const int SETLISTBOXSMOOTHSCROLLING =	0x1007;
            public const int GETGRADIENTCAPTIONS =         0x1008;
            public const int SETGRADIENTCAPTIONS =         0x1009;
            public const int GETKEYBOARDCUES =             0x100A;
            public const int SETKEYBOARDCUES =             0x100B;
            /// <summary>
            /// The menu underline names reuse the keyboard cue codes 0x100A and 0x100B, so both
            /// names reach the same setting.
            /// </summary>
            public const int GETMENUUNDERLINES =           SPI_INDEX.GETKEYBOARDCUES;
            public const int SETMENUUNDERLINES =           SPI_INDEX.SETKEYBOARDCUES;
            public const int GETACTIVEWNDTRKZORDER =       0x100C;
            public const int SETACTIVEWNDTRKZORDER =       0x100D;
            public const int GETHOTTRACKING =              0x100E;
            public const int SETHOTTRACKING =              0x100F;
            public const int GETMENUFADE =                 0x1012;
            public const int SETMENUFADE =                 0x1013;
            public const int GETSELECTIONFADE =            0x1014;
            public const int SETSELECTIONFADE =            0x1015;
            public const int GETTOOLTIPANIMATION =         0x1016;
            public const int SETTOOLTIPANIMATION =         0x1017;
            public const int GETTOOLTIPFADE =              0x1018;
            public const int SETTOOLTIPFADE =              0x1019;
            public const int GETCURSORSHADOW =             0x101A;
            public const int SETCURSORSHADOW =             0x101B;
            public const int GETMOUSESONAR =				0x101C;
            public const int SETMOUSESONAR =				0x101D;
            public const int GETMOUSECLICKLOCK =			0x101E;
            public const int SETMOUSECLICKLOCK =			0x101F;
            public const int GETMOUSEVANISH =				0x1020;
            public const int SETMOUSEVANISH =				0x1021;
            public const int GETFLATMENU =					0x1022;
            public const int SETFLATMENU =					0x1023;
            public const int GETDROPSHADOW =				0x1024;
            public const int SETDROPSHADOW =				0x1025;
            public const int GETUIEFFECTS =                0x103E;
            public const int SETUIEFFECTS =                0x103F;

            /// <summary>
            /// A second block from 0x2000 keeps the same GET then SET pairing, for example
            /// GETCARETWIDTH 0x2006 and SETCARETWIDTH 0x2007.
            /// </summary>
            public const int GETFOREGROUNDLOCKTIMEOUT =    0x2000;
            public const int SETFOREGROUNDLOCKTIMEOUT =    0x2001;
            public const int GETACTIVEWNDTRKTIMEOUT =      0x2002;
            public const int SETACTIVEWNDTRKTIMEOUT =      0x2003;
            public const int GETFOREGROUNDFLASHCOUNT =     0x2004;
            public const int SETFOREGROUNDFLASHCOUNT =     0x2005;
            public const int GETCARETWIDTH =               0x2006;
            public const int SETCARETWIDTH =               0x2007;
            public const int GETMOUSECLICKLOCKTIME =       0x2008;
            public const int SETMOUSECLICKLOCKTIME =       0x2009;
            public const int GETFONTSMOOTHINGTYPE =        0x200A;
            public const int SETFONTSMOOTHINGTYPE =        0x200B;

            public const int GETFONTSMOOTHINGCONTRAST =    0x200C;
            public const int SETFONTSMOOTHINGCONTRAST =    0x200D;
            public const int GETFOCUSBORDERWIDTH =         0x200E;
            public const int SETFOCUSBORDERWIDTH =         0x200F;
            public const int GETFOCUSBORDERHEIGHT =        0x2010;
            public const int SETFOCUSBORDERHEIGHT =        0x2011;
        }

        //
        // fontsmoothingtype flags
        //
        public class FE_INDEX
        {
            /// <summary>
            /// Values for the font smoothing type that go with the GETFONTSMOOTHINGTYPE and
            /// SETFONTSMOOTHINGTYPE actions.
            /// </summary>
            public const int FONTSMOOTHINGSTANDARD =    0x0001;
            public const int FONTSMOOTHINGCLEARTYPE =   0x0002;
            public const int FONTSMOOTHINGDOCKING =     0x8000;
        }

        //
        // Flags
        //

        public class SPIF_FLAGS
        {
            /// <summary>
            /// Bits for the iWinIni argument, which can be OR-ed together. UPDATEINIFILE |
            /// SENDWININICHANGE gives 3, which saves the change in the user profile and broadcasts
            /// it to other windows.
            /// </summary>
            public const int UPDATEINIFILE =               0x0001;
            public const int SENDWININICHANGE =            0x0002;
            // This is an alias for SPIF_SENDWININICHANGE. 
            public const int SENDCHANGE =					SPIF_FLAGS.SENDWININICHANGE;
        }

        #endregion

        #region WTS Notifications

        // The session change notification matches the windows constants
        public class WTS_NOTIFY
        {
            /// <summary>
            /// Flags value for WTSRegisterSessionNotification. A value of 0 limits notifications to
            /// the caller's session, and 1 asks for events from every session.
            /// </summary>
            public const int FOR_ALL_SESSIONS = 1;
            public const int FOR_THIS_SESSION = 0;
        }

        public class WTS_NOTIFY_ID
        {
            /// <summary>
            /// Event codes that arrive in the wParam of Win32Windows.WM.WTSSESSION_CHANGE once a
            /// window is registered. For example, locking the workstation delivers SESSION_LOCK,
            /// which is 7.
            /// </summary>
            public const int CONSOLE_CONNECT = 0x1;
            public const int CONSOLE_DISCONNECT = 0x2;
            public const int REMOTE_CONNECT = 0x3;
            public const int REMOTE_DISCONNECT = 0x4;
            public const int SESSION_LOGON = 0x5;
            public const int SESSION_LOGOFF = 0x6;
            public const int SESSION_LOCK = 0x7;
            public const int SESSION_UNLOCK = 0x8;
        }
        #endregion

        [DllImport("Kernel32.dll", SetLastError=true)]
        public static extern int GetLastError();

        /// <summary>
        /// Takes an SM_INDEX value and returns the metric as an int. Flag-type indices such as
        /// MOUSEPRESENT give nonzero for true. An index Windows does not know also yields 0, which
        /// a caller cannot tell apart from a real zero metric.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int GetSystemMetrics(int index);

		/// <summary>
		/// The four overloads differ only in how the uiParam/pvParam pair is marshalled. This one
		/// passes a raw pointer, or IntPtr.Zero when the action uses no buffer. All four take an
		/// SPI_INDEX action and SPIF_FLAGS bits in iWinIni.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern bool SystemParametersInfo(int iAction, int iParam, IntPtr pvParam, int iWinIni );
		/// <summary>
		/// ref bool is marshalled as a 4-byte Win32 BOOL, which is what a GET action writes back
		/// for an on/off setting.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern bool SystemParametersInfo(int iAction, int iParam, ref bool bState, int iWinIni );
		/// <summary>
		/// Here the bool travels in the uiParam slot, which is where SET actions for on/off
		/// settings read the new state. pvParam is still passed separately.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern bool SystemParametersInfo(int iAction, bool bState, IntPtr pvParam, int iWinIni );
		/// <summary>
		/// ref int receives a 32-bit result. For example, SPI_INDEX.GETWHEELSCROLLLINES writes the
		/// number of lines scrolled per wheel notch into riParam.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern bool SystemParametersInfo(int iAction, int iParam, ref int riParam, int iWinIni );

        /// <summary>
        /// Takes the same window handle and id that were given to RegisterHotKey below.
        /// SetLastError=true lets a caller read the failure code through Marshal.GetLastWin32Error
        /// after a false return.
        /// </summary>
        [DllImport("User32.dll", SetLastError=true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        #region Session Notifications
        /// <summary>
        /// Registers hWnd to receive WM.WTSSESSION_CHANGE messages. flags takes a WTS_NOTIFY value.
        /// </summary>
        [DllImport("Wtsapi32.dll")]
        public static extern bool WTSRegisterSessionNotification(IntPtr hWnd, int flags);

        /// <summary>
        /// Takes the handle that was passed to WTSRegisterSessionNotification.
        /// </summary>
        [DllImport("Wtsapi32.dll")]
        public static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);

        #endregion

        #region Exit Windows
        /// <summary>
        /// These values become the exit flags for ExitWindowsEx. LogOff is 0, so logging off is the
        /// action when no type bit is set.
        /// </summary>
        public enum ExitWindowsType { LogOff = 0, ShutDown = 1, Reboot = 2, PowerOff = 8 };
        /// <summary>
        /// Override bits are OR-ed onto the exit type, and NoOverride adds nothing.
        /// </summary>
        public enum ExitWindowsOverride { NoOverride = 0, ForceExit = 4, ForceIfHung = 16 };

        /// <summary>
        /// The parameterless form reboots the machine and forces only applications that stop
        /// responding.
        /// </summary>
        public static bool ExitWindows()
        {
            return ExitWindows(ExitWindowsType.Reboot, ExitWindowsOverride.ForceIfHung);
        }

        /// <summary>
        /// Combines the two enums into one flag word, so Reboot (2) | ForceIfHung (16) gives 18. It
        /// then enables the shutdown privilege on this process's token and asks Windows to exit.
        /// Returns false when the token cannot be opened, and otherwise returns whatever
        /// ExitWindowsEx returns.
        /// </summary>
        public static bool ExitWindows(ExitWindowsType exitType, ExitWindowsOverride exitOverride)
        {
            // Prepare for logging off
            // We have to create our own token so we can use AdjustTokenPrivileges against it
            // In place of the normal Process.Token
            int flags = (int)exitType | (int)exitOverride;
            // Starts as a null handle, and OpenProcessToken fills it through the ref argument.
            IntPtr hToken = new IntPtr(0);
            // OpenProcessToken needs a process handle, not a process id, and Process.Handle
            // supplies that handle for the running process.
            IntPtr pid = Process.GetCurrentProcess().Handle;
            // Adjust rights are requested so the same handle can be passed to
            // AdjustTokenPrivileges, and query rights are requested alongside them.
            if(!Win32Kernel.OpenProcessToken(pid,Win32Kernel.TOKEN_ADJUST_PRIVILEGES |
                Win32Kernel.TOKEN_QUERY, ref hToken))
			{
                // Without a token the privilege cannot be enabled, so the method returns before it
                // reaches ExitWindowsEx.
                return false;
			}
            Win32Kernel.TOKEN_PRIVILEGES tkp;
            tkp = new Win32Kernel.TOKEN_PRIVILEGES();
            // Fills the LUID inside tkp for the shutdown privilege name. string.Empty as the
            // system name means the lookup is done on the local machine.
            Win32Kernel.LookupPrivilegeValue(string.Empty, "SeShutdownPrivilege", ref tkp.Privilege.Luid);
            tkp.PrivilegeCount = 1;  // one privilege to set    
            // Marking the single entry as enabled is what turns the privilege on when the
            // structure is applied to the token.
            tkp.Privilege.Attributes = Win32Kernel.SE_PRIVILEGE_ENABLED;
            // Passing Win32.FALSE for DisableAllPrivileges means only the listed privilege
            // changes. The zero buffer length and null pointers ask for no copy of the previous
            // state.
            Win32Kernel.AdjustTokenPrivileges(hToken, Win32.FALSE, ref tkp, 0, IntPtr.Zero, IntPtr.Zero);
            // The handle can be closed before the exit call because the privilege change stays on
            // the process token itself.
            Win32Kernel.CloseHandle(hToken);

            // The second argument is the reason code, passed here as 0.
            return ExitWindowsEx(flags, 0);
        }

        /// <summary>
        /// Protected, so outside callers reach it only through ExitWindows, which enables the
        /// privilege first.
        /// </summary>
        [DllImport("User32.dll")]
        protected static extern bool ExitWindowsEx(int dwFlags, int dwReason);
        #endregion

        #region Hotkey Registration

        /// <summary>
        /// fsModifiers holds System.Windows.Forms.Keys modifier bits, not MOD_ flags. For example,
        /// Keys.Control | Keys.Alt (0x60000) becomes 0x0003. vk is passed through unchanged, and
        /// any bit other than Shift, Control and Alt is dropped.
        /// </summary>
        public static bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk)
        {
            // Starts at zero so that a call with no modifier bits registers the bare key.
            uint flags = 0;
            // Convert from the Keys modifiers to the OS flags
            if((fsModifiers & (uint)Keys.Shift)!=0) flags|=0x0004; // MOD_SHIFT
            if((fsModifiers & (uint)Keys.Control)!=0) flags|=0x0002; // MOD_CONTROL
            if((fsModifiers & (uint)Keys.Alt)!=0) flags|=0x0001; // MOD_ALT

            // Now we're ready to have a loving relationship
            return ActualRegisterHotKey(hWnd, id, flags, vk);
        }

        /// <summary>
        /// EntryPoint binds this private name to the native RegisterHotKey, because the public
        /// wrapper above already uses that name with the same parameter types. SetLastError=true
        /// lets Marshal.GetLastWin32Error report why a registration failed, for example when
        /// another window already holds the combination.
        /// </summary>
        [DllImport("User32.dll", EntryPoint="RegisterHotKey", SetLastError=true)]
        private static extern bool ActualRegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);
        #endregion
    }
}
