/*
 * Hands out ITVAdjust objects keyed by a string built from the ITVAdjust type name plus the
 * adapter's and output's ToString results, delegating lookup and creation to Singleton with
 * CreateTvAdjust as the creator.
 */
using System;
using System.Runtime.Remoting.Contexts;

using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.Features
{
	public sealed class TVAdjustSingleton
	{
		private TVAdjustSingleton () {}
		
		public static ITVAdjust GetInstance (IPowerDeskCompatibleAdapter adapter, IOutput output) {
			if (adapter == null) {
				throw new System.ArgumentNullException ("adapter");
			}
			if (output == null) {
				throw new System.ArgumentNullException ("output");
			}

			string uri = typeof (ITVAdjust).ToString () + adapter.ToString ()+output.ToString ();
			return (ITVAdjust)Singleton.GetInstance (uri, new SingletonCreator (CreateTvAdjust), new object[] {new object[] {adapter, output}});
		}
		
		/// <summary>
		/// Expects args[0] to be the adapter and args[1] the output, matching the inner array built
		/// in GetInstance.
		/// </summary>
		public static MarshalByRefObject CreateTvAdjust (object[] args) {
			return (MarshalByRefObject)TVAdjust.FromOutput ((IPowerDeskCompatibleAdapter)args[0], (IOutput)args[1]);
		}
	}
}
