// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// Window tracking: the driver asks for the windows of one process and is told when to use them.
using System;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// One window of the tracked process, in display-relative coordinates.
	/// </summary>
	[Serializable]
	public class gcWindowData
	{
		public IntPtr hWindow;
		public Rect pRectWindow;

		[Serializable]
		public struct Rect
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		internal gcWindowData Copy()
		{
			gcWindowData copy = new gcWindowData();
			copy.hWindow = hWindow;
			copy.pRectWindow = pRectWindow;
			return copy;
		}
	}

	/// <summary>
	/// PID is the process whose windows the driver asked for (0 for none); UpdateWindowList
	/// hands the windows over. The board keeps up to 90 windows; a list that is empty, longer,
	/// or whose count does not fit the array is refused.
	/// </summary>
	public class WindowTrack
	{
		private const int MaxWindows = 90;

		private string mDisplay;
		private int mPid;

		public WindowTrack(string displayName)
		{
			mDisplay = Device.Require(displayName);
			DisplayState display = Device.Display(mDisplay);
			lock (Device.Sync)
			{
				mPid = display.TrackedProcess;
			}
		}

		public int PID
		{
			get { return mPid; }
		}

		public bool UpdateWindowList(string processName, gcWindowData[] windows, int count)
		{
			if (windows == null || count <= 0 || count > windows.Length || count > MaxWindows)
				return false;
			gcWindowData[] list = new gcWindowData[count];
			for (int i = 0; i < count; i++)
			{
				if (windows[i] == null)
					return false;
				list[i] = windows[i].Copy();
			}
			DisplayState display = Device.Display(mDisplay);
			lock (Device.Sync)
			{
				display.WindowListProcess = processName == null ? "" : processName;
				display.WindowList = list;
			}
			return true;
		}
	}

	/// <summary>
	/// Turns the use of the window list on or off; the assignment sends it.
	/// </summary>
	public class WndObjectSetup
	{
		private string mDisplay;

		public WndObjectSetup(string displayName)
		{
			mDisplay = Device.Require(displayName);
		}

		public bool Enable
		{
			set
			{
				DisplayState display = Device.Display(mDisplay);
				lock (Device.Sync)
				{
					display.WindowTracking = value;
				}
			}
		}
	}
}
