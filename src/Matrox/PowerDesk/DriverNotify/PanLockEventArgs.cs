using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.DriverNotify
{
	/// <summary>
	/// Arguments of the Pan Lock notification
	/// </summary>
	public class PanLockEventArgs : BasicNotification
	{
		private System.Drawing.Point mCursorPos;
		//
		// Constructor
		//
		public PanLockEventArgs(IAttachedDisplay attachedDisplay,System.Drawing.Point cursorPos):base(attachedDisplay)
		{
			mCursorPos = cursorPos;
		}
		//
		// Cursor point at start of panning
		//
		public System.Drawing.Point CursorPos
		{
			get
			{
				// Point is a value type, so callers get a copy and cannot change the stored
				// position.
				return mCursorPos;
			}
		}
	} // Class PanLockEventArgs
} // Namespace Matrox.PowerDesk.DriverNotify
