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
