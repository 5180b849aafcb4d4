/*
 * Holds window message numbers, window style and redraw flag constants, and User32 imports for
 * enumerating, inspecting and repainting windows. Callers combine the flag classes with bitwise OR
 * and pass them to the matching import, such as GWL indices to GetWindowLong and SetWindowLong, or
 * RDW_FLAGS to RedrawWindow. ForceDesktopRedraw is the one method with a body, and it repaints the
 * desktop window together with every window below it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Matrox.PowerDesk.Win32Wrapper
{

	/// <summary>
	/// Windows access methods and APIs
	/// </summary>
	public class Win32Windows
	{
        #region Window Messages
        /// <summary>
        /// Message numbers a window procedure compares against. For example, HOTKEY arrives when a
        /// combination registered through Win32System.RegisterHotKey is pressed, and
        /// WTSSESSION_CHANGE arrives after Win32System.WTSRegisterSessionNotification.
        /// </summary>
        public class WM
        {
            public const int DESTROY			= 0x0002;
            public const int DISPLAYCHANGE		= 0x007E;
            public const int QUERYENDSESSION =	0x0011;
            public const int PALETTECHANGED  =    0x0311;
            public const int HOTKEY	 =		0x0312;
            public const int WTSSESSION_CHANGE = 0x02B1;
			public const int DEVICECHANGE			= 0x0219;
        }
        #endregion

		#region GetWindowLong/SetWindowLong flags

		/// <summary>
		/// Bits for the flags argument of RedrawWindow. INVALIDATE and VALIDATE, ERASE and NOERASE,
		/// and INTERNALPAINT and NOINTERNALPAINT each name opposite requests.
		/// </summary>
		public class RDW_FLAGS
		{
			public const int INVALIDATE			= 0x0001;
			public const int INTERNALPAINT		= 0x0002;
			public const int ERASE				= 0x0004;

			public const int VALIDATE			= 0x0008;
			public const int NOINTERNALPAINT	= 0x0010;
			public const int NOERASE			= 0x0020;

			public const int NOCHILDREN			= 0x0040;
			public const int ALLCHILDREN		= 0x0080;

			public const int UPDATENOW			= 0x0100;
			public const int ERASENOW			= 0x0200;

			public const int FRAME				= 0x0400;
			public const int NOFRAME			= 0x0800;
		}
		
		/// <summary>
		/// Negative offsets select predefined window data in GetWindowLong and SetWindowLong. STYLE
		/// (-16) reads the WS_FLAGS bits, and EXSTYLE (-20) reads the WS_EX_FLAGS bits.
		/// </summary>
		public class GWL
		{
			public const int EXSTYLE	=	-20;
			public const int STYLE		=	-16;

			public const int WNDPROC	=	-4;
			public const int HINSTANCE	=	-6;
			public const int ID			=	-12;
			public const int USERDATA	=	-21;
		}

		/// <summary>
		/// Non-negative offsets into a dialog window's extra bytes, used with the same
		/// GetWindowLong and SetWindowLong calls.
		/// </summary>
		public class DWL
		{
			public const int	DLGPROC		=	4;
			public const int	MSGRESULT	=	0;
			public const int	USER		=	8;
		}

		//
		//  WS_ Values
		//
		public class WS_FLAGS
		{
			public const int  OVERLAPPED       = 0             ;
			/// <summary>
			/// 0x80000000 exceeds int.MaxValue, so unchecked is needed to store that bit pattern.
			/// As an int, POPUP is negative.
			/// </summary>
			public const int  POPUP            = unchecked((int)0x80000000);
			public const int  CHILD            = 0x40000000    ;
			public const int  MINIMIZE         = 0x20000000    ;
			public const int  VISIBLE          = 0x10000000    ;
			public const int  DISABLED         = 0x08000000    ;
			public const int  CLIPSIBLINGS     = 0x04000000    ;
			public const int  CLIPCHILDREN     = 0x02000000    ;
			public const int  MAXIMIZE         = 0x01000000    ;
			public const int  CAPTION          = 0x00C00000    ; /* WS_BORDER | WS_DLGFRAME  */
			public const int  BORDER           = 0x00800000    ;
			public const int  DLGFRAME         = 0x00400000    ;
			public const int  VSCROLL          = 0x00200000    ;
			public const int  HSCROLL          = 0x00100000    ;
			public const int  SYSMENU          = 0x00080000    ;
			public const int  THICKFRAME       = 0x00040000    ;
			public const int  GROUP            = 0x00020000    ;
			public const int  TABSTOP          = 0x00010000    ;

			/// <summary>
			/// MINIMIZEBOX and MAXIMIZEBOX share their bits with GROUP and TABSTOP, so the style
			/// word alone cannot tell which meaning is set.
			/// </summary>
			public const int  MINIMIZEBOX      = 0x00020000    ;
			public const int  MAXIMIZEBOX      = 0x00010000    ;

			public const int  TILED            = OVERLAPPED;
			public const int  ICONIC           = MINIMIZE;
			public const int  SIZEBOX          = THICKFRAME;
			/// <summary>
			/// TILEDWINDOW refers to OVERLAPPEDWINDOW, which is declared below. C# constants may
			/// refer forward, so the order of these lines does not matter.
			/// </summary>
			public const int  TILEDWINDOW      = OVERLAPPEDWINDOW;

			//
			// Common Window Styles
			//

			public const int OVERLAPPEDWINDOW = (OVERLAPPED     |
				CAPTION        |
				SYSMENU        |
				THICKFRAME     |
				MINIMIZEBOX    |
				MAXIMIZEBOX);
			/// <summary>
			/// POPUP | BORDER | SYSMENU works out to 0x80880000, which is negative as an int.
			/// OVERLAPPEDWINDOW above works out to 0x00CF0000.
			/// </summary>
			public const int POPUPWINDOW     =   (POPUP          |
				BORDER         |
				SYSMENU);

			public const int CHILDWINDOW     =     (CHILD);
		}

		//
		//  WS_EX_ Values
		//
		public class WS_EX_FLAGS
		{
			public const int DLGMODALFRAME     = 0x00000001    ;
			public const int NOPARENTNOTIFY    = 0x00000004    ;
			public const int TOPMOST           =              0x00000008;
			public const int ACCEPTFILES       =              0x00000010;
			public const int TRANSPARENT       =              0x00000020;

			public const int MDICHILD          =              0x00000040;
			public const int TOOLWINDOW        =              0x00000080;
			public const int WINDOWEDGE        =              0x00000100;
			public const int CLIENTEDGE        =              0x00000200;
			public const int CONTEXTHELP       =              0x00000400;

			public const int RIGHT             =              0x00001000;
			public const int LEFT              =              0x00000000;
			public const int RTLREADING        =              0x00002000;
			public const int LTRREADING        =              0x00000000;
			public const int LEFTSCROLLBAR     =              0x00004000;
			public const int RIGHTSCROLLBAR    =              0x00000000;

			public const int CONTROLPARENT     =              0x00010000;
			public const int STATICEDGE        =              0x00020000;
			public const int APPWINDOW         =              0x00040000;
			public const int LAYERED           =              0x00080000;
			public const int NOINHERITLAYOUT   =              0x00100000; // Disable inheritence of mirroring by children
			public const int LAYOUTRTL         =              0x00400000; // Right to left mirroring

			
			public const int NOACTIVATE        =              0x08000000;

			/// <summary>
			/// WINDOWEDGE | CLIENTEDGE gives 0x300. This is separate from the WS_FLAGS constant of
			/// the same name and belongs in the extended style word.
			/// </summary>
			public const int OVERLAPPEDWINDOW  =              (WINDOWEDGE | CLIENTEDGE);
			public const int PALETTEWINDOW     =              (WINDOWEDGE | TOOLWINDOW | TOPMOST);
		}

		#endregion

		/// <summary>
		/// The callback returns true to keep enumerating or false to stop. lParam is handed to it
		/// unchanged from the EnumChildWindows call.
		/// </summary>
		public delegate bool CallBack_EnumChildWindows( IntPtr hChildWnd, IntPtr lParam);
		[DllImport("User32.dll")]
		public static extern int EnumChildWindows(IntPtr hWnd, CallBack_EnumChildWindows cbEnumChildWindows, IntPtr lParam);

		/// <summary>
		/// Windows calls the delegate only while EnumWindows runs, so the delegate must stay
		/// referenced until that call returns.
		/// </summary>
		public delegate bool CallBack_EnumWindows( IntPtr hWnd, IntPtr lParam);
		[DllImport("User32.dll")]
		public static extern int EnumWindows(CallBack_EnumWindows cbEnumWindows, IntPtr lParam);

		/// <summary>
		/// Copies the class name into lpClassName, up to nMaxCount characters, so the StringBuilder
		/// needs at least that capacity. Returns the number of characters copied, or 0 on failure.
		/// </summary>
		[DllImport("User32.dll", CharSet=CharSet.Auto)]
		public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		[DllImport("User32.dll")]
		public static extern bool GetCursorPos(out Win32.POINTL pt );

		[DllImport("User32.dll")]
		public static extern IntPtr GetDesktopWindow();

		[DllImport("User32.dll")]
		public static extern int GetWindowLong(IntPtr hWnd, int index);

		[DllImport("User32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref Win32.RECT lpRect );

		[DllImport("User32.dll")]
		public static extern bool MessageBeep(int uType);

		/// <summary>
		/// The ref RECT overload limits the redraw to one rectangle. The IntPtr overload below
		/// accepts IntPtr.Zero to cover the whole window.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern bool RedrawWindow(IntPtr hWnd, ref Win32.RECT lprcUpdate, IntPtr hrgnUpdate, int flags);
		[DllImport("User32.dll")]
		public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, int flags);

		[DllImport("User32.dll")]
		public static extern bool SetCursorPos(int x, int y);

		[DllImport("User32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Returns the previous value stored at the index. A typical read-modify-write uses
		/// GWL.STYLE: read the style, OR in WS_FLAGS.VISIBLE, then write it back here.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong );

		/// <summary>
		/// No rectangle and no region means the whole desktop window is invalidated. ALLCHILDREN
		/// extends this to every child window, ERASE asks for the background to be erased, and
		/// UPDATENOW makes the painting happen before RedrawWindow returns.
		/// </summary>
		public static void ForceDesktopRedraw()
		{
			RedrawWindow(GetDesktopWindow(),IntPtr.Zero,IntPtr.Zero,
				Win32Windows.RDW_FLAGS.INVALIDATE |
				Win32Windows.RDW_FLAGS.ALLCHILDREN |
				Win32Windows.RDW_FLAGS.UPDATENOW |
				Win32Windows.RDW_FLAGS.ERASE);
		}

	}
}
