/*
 * When the session locks, turns off every active PixelTouch and ZoomDualHead instance, then pushes
 * all of them through a single Applier.Apply call. Start subscribes the handler and Stop removes
 * it; a fresh delegate removes the earlier one because delegates compare by target and method.
 */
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

			foreach(IPixelTouch pixelTouch in pixelTouches) {
				if (pixelTouch.Active) {
					pixelTouch.Active = false;
				}
			}

			IZoomDualHead[]	zoomDualHeads = ZoomDualHeadSingleton.GetAllActiveInstances();

			foreach(IZoomDualHead zoomDualHead in zoomDualHeads) {
				if (zoomDualHead.Active) {
					zoomDualHead.Active = false;
				}
			}

			// Every instance is applied, including those that were already inactive.
			System.Collections.ArrayList	allToApply = new System.Collections.ArrayList();

			allToApply.AddRange(pixelTouches);
			allToApply.AddRange(zoomDualHeads);
			Applier.Apply(allToApply.ToArray());
		}
	}
}
