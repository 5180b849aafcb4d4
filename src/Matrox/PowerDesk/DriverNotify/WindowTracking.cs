using System;
using Matrox.PowerDesk.Win32Wrapper;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.DriverNotify
{
	//
	//	This class is used to track the windows of an application. The tracking list is maintained
	//	by the driver and sent to the minidriver.
	//
	internal class WindowTracking
	{
		//
		//  This object contains the list of all the rectangles.
		//
		private static System.Collections.ArrayList sRectangles = new System.Collections.ArrayList ( );

		//
		//	Maximum number of window entries kept in the tracking list.
		//
		private const int sMaxRectangleListEntry = 90;
		
		//
		//  The list of window class names that will cause the enum process to stop
		//  and not include the window in the list.
		//
		private static string[]	sExcludedClasses = {
			"Button", "BUTTON", "Edit", "EDIT", "Static", "STATIC",
			"ComboBox", "COMBOBOX", "ComboLBox", "COMBOLBOX", "ListBox", "LISTBOX",
			"ComboBoxEx32", "SysTreeView32", "SysListView32", "SysHeader32",
			"AfxWnd42", "msctls_trackbar32", "msctls_updown32", "tooltips_class32", 
			"ATL:SysListView", "ATL:SysListView32", ".Window."
		};

		//
		//	This class implements only static members, and therefore doesn't
		//	need to be instantiated.
		//
		private WindowTracking()
		{
		}

		//	
		//	Starts window tracking for the specified display.
		//
		public static void Start ( Matrox.PowerDesk.Devices.IPowerDeskCompatibleDisplay display )
		{
			WindowTrack	windowTrack = new WindowTrack ( display.Name );
			int			currentPID	= windowTrack.PID;

			if ( currentPID != 0 )
			{
				// The list is static and shared, so it is reset before each enumeration;
				// concurrent Start calls would interleave their entries.
				sRectangles.Clear ();
				if ( EnumWindowRectangles ( currentPID ) )
				{
					// The array copy and the count passed below come from the same list, so they
					// agree.
					gcWindowData[]	rectArray = (gcWindowData[]) sRectangles.ToArray ( typeof ( gcWindowData ) );
					// Throws if the process has exited since its id was read from the tracker.
					System.Diagnostics.Process	currentProcess = System.Diagnostics.Process.GetProcessById ( currentPID );

					if ( windowTrack.UpdateWindowList ( currentProcess.ProcessName, rectArray, sRectangles.Count) )
					{
						//  Start only if gathering the window list was sucessful.
						WndObjectSetup exclusionWindowSetup = new WndObjectSetup ( display.Name );
						// Tracking is enabled only after the driver accepted the window list; an
						// empty list or a rejected update leaves it off.
						exclusionWindowSetup.Enable = true;
					}
				}
			}
		}

		//	
		//	Stops window tracking for the specified display.
		//
		public static void Stop ( Matrox.PowerDesk.Devices.IPowerDeskCompatibleDisplay display )
		{
			WndObjectSetup 	exclusionWindowSetup = new WndObjectSetup ( display.Name );
			exclusionWindowSetup.Enable = false;
		}

		//  
		//  Enumerates (recursively) all the parent and children windows of the current application.
		//
		private static bool EnumWindowRectangles ( int processID )
		{
			Win32Windows.CallBack_EnumWindows callBack_enumDelegate = new Win32Windows.CallBack_EnumWindows ( EnumWindowsProc );
			// The process id travels through the callback's lParam, which EnumWindowsProc casts
			// back to int.
			Win32Windows.EnumWindows ( callBack_enumDelegate, ( System.IntPtr ) processID );

			//
			//	If the rectangle list contained nothing, then Start() should not start window tracking.
			//
			return sRectangles.Count > 0;
		}
		
		//
		//	This is the callback that is called each time a parent window is enumerated.
		//
		private static bool EnumWindowsProc ( IntPtr hWnd, IntPtr lParam )
		{
			int		desiredPID	= ( int ) lParam;
			int		currentPID	= 0;

			// Fills currentPID with the owning process id of the window.
			Win32Kernel.GetWindowThreadProcessId ( hWnd, ref currentPID );

			if ( currentPID == desiredPID )
			{	//	A window of our altered process was found.
				//	Add it to our list of windows to track.
				//
				if ( AddRectangle ( hWnd ) )
				{
					Win32Windows.CallBack_EnumChildWindows	childCallBackProc = new Win32Windows.CallBack_EnumChildWindows ( EnumChildWindowsProc );
					Win32Windows.EnumChildWindows (	hWnd, childCallBackProc, IntPtr.Zero );
				}
			}

			// Always returns true so enumeration covers every top-level window.
			return true;
		}

		//
		//	This is the callback that is called each time a children window is enumerated.
		//
		private static bool EnumChildWindowsProc ( IntPtr hWnd, IntPtr lParam )
		{
			// The result is ignored; rejected children do not stop enumeration of their siblings.
			AddRectangle ( hWnd );
			return true;
		}

		//
		//	Adds the specified window to the list (if not empty and valid).
		//	Returns true if the window is accepted, false otherwise.
		//
		private static bool AddRectangle ( IntPtr hWnd )
		{
			bool				rectangleAdded = false;
			gcWindowData 		newWindow = new gcWindowData ( );
			Win32.RECT			windowRect = new Win32.RECT ( );

			newWindow.hWindow = hWnd;

			Win32Windows.GetWindowRect ( hWnd, ref windowRect );

			// Zero-size windows, e.g. minimized or hidden ones with an empty rectangle, are
			// skipped.
			if ( windowRect.right > windowRect.left && windowRect.bottom > windowRect.top )
			{
				if ( IsClassNameValid ( hWnd ) )
				{
					rectangleAdded = true;
					System.Drawing.Rectangle rectangle = System.Drawing.Rectangle.FromLTRB ( windowRect.left, windowRect.top, windowRect.right, windowRect.bottom );
					IAttachedDisplay attachedDisplay = AttachedDisplay.FromRectNearest ( rectangle );
					// Converts to coordinates relative to the nearest display's top-left, e.g. a
					// window at (1300,50) on a display whose area starts at (1280,0) becomes
					// (20,50).
					rectangle.Offset ( -attachedDisplay.Area.Left, -attachedDisplay.Area.Top );
					newWindow.pRectWindow.left = rectangle.Left;
					newWindow.pRectWindow.top = rectangle.Top;
					newWindow.pRectWindow.right = rectangle.Right;
					newWindow.pRectWindow.bottom = rectangle.Bottom;
					// Beyond 90 entries windows are silently dropped, yet still reported as
					// accepted so their children are still enumerated.
					if ( sRectangles.Count < sMaxRectangleListEntry ) sRectangles.Add ( newWindow );
				}
			}

			return rectangleAdded;
		}

		//
		//	Goes thru our excluded list to determine if a target window class 
		//	is valid or not.
		//
		private static bool IsClassNameValid ( IntPtr hWnd )
		{
			System.Text.StringBuilder classNameBuilder = new System.Text.StringBuilder ( 1024 );
			// Class names longer than the 1024-character buffer are truncated and so will not
			// match any excluded name.
			Win32Windows.GetClassName ( hWnd, classNameBuilder, classNameBuilder.Capacity );
			
			string	className = classNameBuilder.ToString ( );
			bool	classValid = true;
			for ( int i = 0; i < sExcludedClasses.Length; i++ )
			{
				// Comparison is case-sensitive, which is why both spellings of several class names
				// are listed.
				if ( sExcludedClasses [ i ] == className )
				{
					classValid = false;
					break;
				}
			}

			return classValid;
		}
	} // class WindowTracking
} // namespace Matrox.PowerDesk.DriverNotify
