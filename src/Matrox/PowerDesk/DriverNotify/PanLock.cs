using System;
using Matrox.PowerDesk.Win32Wrapper;
using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.DriverNotify
{
	//
	//	This class is used to keep the mouse cursor in the visible area during a pan operation.
	//
	internal class PanLock
	{
		//
		//	This class implements only static members, and therefore doesn't
		//	need to be instantiated.
		//
		private PanLock()
		{
		}

		//
		//	Executes the pan lock operation.
		//
		public static void Execute ( IPowerDeskCompatibleDisplay display )
		{
			// Only the first attached output is used; the display must have at least one, or the
			// index throws.
			int	headToLock = 0;

			//
			//	Get the attached display, then the VisibleArea for output 0.
			//
			System.Drawing.Rectangle	newCursorRect = display.AttachedOutputs[headToLock].VisibleArea;
			//
			//  Move the cursor to the nearest position within the new clipping region.
			//
			System.Drawing.Point  cursorPos = System.Windows.Forms.Cursor.Position;

			// Clamps X into [Left, Right - 1], e.g. with Left 0 and Right 1024, X = 1500 becomes 1023
			// and X = -5 becomes 0; Right is one past the last pixel.
			cursorPos.X = Math.Max ( Math.Min ( cursorPos.X, newCursorRect.Right - 1 ), newCursorRect.Left );
			cursorPos.Y = Math.Max ( Math.Min ( cursorPos.Y, newCursorRect.Bottom - 1 ), newCursorRect.Top );
			// Setting the position only when clamping is needed is not attempted; the cursor is
			// always rewritten, even if it was already inside.
			System.Windows.Forms.Cursor.Position = cursorPos;
		}
	} // class PanLock
} // namespace Matrox.PowerDesk.DriverNotify
