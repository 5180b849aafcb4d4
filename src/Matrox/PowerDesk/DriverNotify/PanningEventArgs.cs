using System;
using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.DriverNotify
{
	/// <summary>
	/// Arguments of the Panning notification
	/// </summary>
	public class PanningEventArgs : BasicNotification
	{
		private System.Drawing.Rectangle mVisibleArea = new System.Drawing.Rectangle();
		//
		// Constructor
		//
		public PanningEventArgs(IAttachedDisplay attachedDisplay,System.Drawing.Rectangle visibleArea):base(attachedDisplay)
		{
			// An empty rectangle (all fields zero) is rejected; a rectangle with zero width but a
			// non-zero position is still accepted.
			if (visibleArea.IsEmpty)
			{
				throw new ArgumentException("visibleArea");
			}
			mVisibleArea = visibleArea;
		}
		//
		// Process visible area at which window viewport should be moved
		//
		public System.Drawing.Rectangle VisibleArea
		{
			get
			{
				return mVisibleArea;
			}
		}
	} // Class PanningEventArgs
} // Namespace Matrox.PowerDesk.DriverNotify
