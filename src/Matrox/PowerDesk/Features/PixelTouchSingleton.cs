using System;
using System.Runtime.Remoting;
using System.Collections;

using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.Features
{
	/// <summary>
	/// This is the PixelTouch singleton facility
	/// </summary>

	public sealed class PixelTouchSingleton
	{
		/// <summary>
		/// Private so that we can't get an instance of Singleton
		/// </summary>

		private PixelTouchSingleton ()
		{
		}
		
		/// <summary>
		/// Return an instance of IPixelTouch if possible
		/// </summary>

		public static IPixelTouch GetInstance (IAttachedOutput output)
		{
			if (output == null)
				throw new ArgumentNullException ("output");

			// Keyed by output alone, unlike MonitorAdjust, which also includes the adapter in its
			// key.
			string id = typeof (IPixelTouch).ToString () + output.ToString ();

			return (IPixelTouch) Singleton.GetInstance (id, new SingletonCreator (CreatePixelTouch), new object[] { new object[] { output } });
		}

		/// <summary>
		/// Get the PixelTouchs of all active PixelTouch features currently
		/// in use. The typical usage scenario is when the app loads. This
		/// way the application can hook up to the state of any active
		/// PixelTouch in a single call of the app.
		/// </summary>

		public static IPixelTouch[] GetAllActiveInstances ()
		{
			ArrayList pixelTouches = new ArrayList ();
			
			// Each active feature is mapped back to the shared instance for its output, so callers
			// receive the same objects as GetInstance.
			foreach (IPixelTouch pixelTouch in PixelTouch.GetAllActiveInstances ()) {
					pixelTouches.Add (GetInstance (pixelTouch.Output));
			}
			
			return (IPixelTouch[]) pixelTouches.ToArray (typeof (IPixelTouch));
		}

		public static IPixelTouch[] GetAllActiveInstances (IPowerDeskCompatibleAdapter adapter)
		{
			ArrayList pixelTouches = new ArrayList ();
			
			foreach (IPixelTouch pixelTouch in PixelTouch.GetAllActiveInstances (adapter)) {
					pixelTouches.Add (GetInstance (pixelTouch.Output));
			}
			
			return (IPixelTouch[]) pixelTouches.ToArray (typeof (IPixelTouch));
		}

		/// <summary>
		/// args[0] must be the output passed by GetInstance inside the wrapping array.
		/// </summary>
		public static MarshalByRefObject CreatePixelTouch (object[] args)
		{
			return (MarshalByRefObject) PixelTouch.FromOutput ((IAttachedOutput) args[0]);
		}
	}
}
