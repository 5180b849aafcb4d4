namespace Matrox.PowerDesk
{
	using System;
	using Matrox.PowerDesk.Settings;
	using Matrox.PowerDesk.Features;

	internal class SessionManager : MarshalByRefObject, IStartable
	{
		bool IStartable.Initialize()
		{
			return true;
		}

		bool IStartable.Start()
		{
			CustomSystemEvents.SessionLock += new EventHandler(SessionLockHandler);
			return true;
		}

		void IStartable.Stop()
		{
			CustomSystemEvents.SessionLock -= new EventHandler(SessionLockHandler);
		}

		private void SessionLockHandler(
			object	sender,
			EventArgs args
			)
		{
			IPixelTouch[]	pixelTouches = PixelTouchSingleton.GetAllActiveInstances();

			foreach(IPixelTouch p1 in pixelTouches) {
				if (p1.Active) {
					p1.Active = false;
				}
			}

			IZoomDualHead[]	zoomDualHeads = ZoomDualHeadSingleton.GetAllActiveInstances();

			foreach(IZoomDualHead p2 in zoomDualHeads) {
				if (p2.Active) {
					p2.Active = false;
				}
			}

			System.Collections.ArrayList	allToApply = new System.Collections.ArrayList();

			allToApply.AddRange(pixelTouches);
			allToApply.AddRange(zoomDualHeads);
			Applier.Apply(allToApply.ToArray());
		}
	}
}
