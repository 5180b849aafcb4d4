using System.Runtime.InteropServices;
namespace Matrox.PowerDesk.Win32Wrapper
{
	/// <summary>
	/// 'Root' class for all Win32 wrapping entities.
	/// </summary>
    public class Win32
    {

        /// <summary>
        /// Win32 BOOL false; any nonzero BOOL means true.
        /// </summary>
        public const int FALSE = 0;

		/// <summary>
		/// The Win32 identification for a successful operation.
		/// </summary>
        public const long ERROR_SUCCESS = 0;

        /// <summary>
        /// Flat names of the window messages and session-change codes, as the callers use them.
        /// </summary>
        public const int WM_DESTROY = Win32Windows.WM.DESTROY;
        public const int WM_DEVICECHANGE = Win32Windows.WM.DEVICECHANGE;
        public const int WM_DISPLAYCHANGE = Win32Windows.WM.DISPLAYCHANGE;
        public const int WM_WTSSESSION_CHANGE = Win32Windows.WM.WTSSESSION_CHANGE;
        public const int WTS_CONSOLE_CONNECT = Win32System.WTS_NOTIFY_ID.CONSOLE_CONNECT;
        public const int WTS_CONSOLE_DISCONNECT = Win32System.WTS_NOTIFY_ID.CONSOLE_DISCONNECT;
        public const int WTS_REMOTE_CONNECT = Win32System.WTS_NOTIFY_ID.REMOTE_CONNECT;
        public const int WTS_REMOTE_DISCONNECT = Win32System.WTS_NOTIFY_ID.REMOTE_DISCONNECT;
        public const int WTS_SESSION_LOGON = Win32System.WTS_NOTIFY_ID.SESSION_LOGON;
        public const int WTS_SESSION_LOGOFF = Win32System.WTS_NOTIFY_ID.SESSION_LOGOFF;
        public const int WTS_SESSION_LOCK = Win32System.WTS_NOTIFY_ID.SESSION_LOCK;
        public const int WTS_SESSION_UNLOCK = Win32System.WTS_NOTIFY_ID.SESSION_UNLOCK;


        /// <summary>
        /// A point structure as defined by Windows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINTL
        {
            /// <summary>
            /// Two sequential ints, 8 bytes, matching the Windows POINTL layout that DEVMODE_union
            /// overlays.
            /// </summary>
            public int x;
            public int y;
        }

        /// <summary>
        /// A rect structure as defined by Windows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// Right and bottom are exclusive by Windows convention: left 10 and right 110 give a
            /// width of 100 pixels.
            /// </summary>
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
		/// A structure used when processing session switch events. Can be passed into the WndProc method as the paramater.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct WTSSESSION_NOTIFICATION
		{
			private int cbSize;
			private int dwSessionId;
		}
    }
}
