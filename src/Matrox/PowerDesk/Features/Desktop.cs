/*
 * Exposes the desktop display feature through static queries and a per-output wrapper. Support and
 * availability checks pass FeatureType.Desktop to Feature. The supported-output lists keep only
 * source combinations that hold exactly one output, and validity checks scan those lists.
 * FromOutput wraps a Feature bound to a single output. The wrapper's properties read or reorder
 * the feature stack through escape objects, and its event forwards handlers to Feature.
 */
using System;
using System.Collections;

using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk.Features {
	#region Desktop

	internal sealed class Desktop {
		private Desktop() { }

        public static bool IsSupported() {
            return Feature.IsSupported(FeatureType.Desktop);
        }

        public static bool IsSupported(IPowerDeskCompatibleAdapter adapter) {
            return Feature.IsSupported(FeatureType.Desktop, adapter);
        }

        public static bool IsAvailable() {
            return Feature.IsAvailable(FeatureType.Desktop);
        }

        public static bool IsAvailable(IPowerDeskCompatibleAdapter adapter) {
            return Feature.IsAvailable(FeatureType.Desktop, adapter);
        }

		/// <summary>
		/// Appends each adapter's results in the order PowerDeskCompatibleAdapter.All yields them,
		/// without removing duplicates.
		/// </summary>
		public static IAttachedOutput[] GetAllSupportedOutputs() {
            ArrayList outputList = new ArrayList();

			foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All) {
				outputList.AddRange(GetAllSupportedOutputs(adapter));
			}

			return (IAttachedOutput[]) outputList.ToArray(typeof(IAttachedOutput));
		}

		public static IAttachedOutput[] GetAllSupportedOutputs(IPowerDeskCompatibleAdapter adapter) {
            ArrayList outputList = new ArrayList();

            foreach (IOutput[] outputs in Feature.GetAllSupportedSourceCombinations(FeatureType.Desktop, adapter)) {
                // Desktop can only work with one output at a time.
                if (outputs.Length == 1) {
                    outputList.Add(AttachedOutput.FromOutput(outputs[0]));
                }
			}

			return (IAttachedOutput[]) outputList.ToArray(typeof(IAttachedOutput));
		}

		/// <summary>
		/// Rebuilds the supported list on every call and compares with Equals, so an output that
		/// adapter doesn't support gives false.
		/// </summary>
		public static bool IsOutputValid(IPowerDeskCompatibleAdapter adapter, IAttachedOutput output) {
			foreach (IAttachedOutput each in GetAllSupportedOutputs(adapter)) {
				if (each.Equals(output)) {
					return true;
				}
			}

			return false;
		}

		public static IDesktop FromOutput(IPowerDeskCompatibleAdapter adapter, IAttachedOutput output) {
			return new IDesktopImpl(adapter, output);
		}

		#region IDesktopImpl

		private class IDesktopImpl : MarshalByRefObject, IDesktop {
			IFeature mFeature;

			public IDesktopImpl(IPowerDeskCompatibleAdapter adapter, IAttachedOutput output) { 
				// The one output serves as both the attached output and the only source, so
				// Sources[0] later refers to it.
				mFeature = Feature.FromOutputs(FeatureType.Desktop, adapter, new IAttachedOutput[] { output}, new IOutput[] { output});
			}

			IPowerDeskCompatibleAdapter IDesktop.Adapter {
				get {
					return mFeature.Adapter;
				}
			}

			IAttachedOutput IDesktop.Output {
				get {
					// Builds a new attached output from the first source on each read instead of
					// returning the constructor's argument.
					return AttachedOutput.FromOutput(mFeature.Sources[0]);
				}
			}

			bool IDesktop.OnTop {
				get {
					GetFeatureDestinationStack escape = new GetFeatureDestinationStack(mFeature.Adapter.SafeDisplay.Name, mFeature.Sources[0].Index);
					// IndexOf gives -1 when the handle is absent, so only a feature at position 0
					// of that output's stack reads as on top.
					return escape.Features.IndexOf( mFeature.Handle) == 0;
				}
				set {				
					// Only true is accepted, because the feature can only be raised, not lowered.
					if (value == false) {
						throw new InvalidOperationException("Can't set thje OnTop property to false");
					}

					BringFeatureToTop escape = new BringFeatureToTop(mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle, Feature.OutputCombination.FromOutputs(mFeature.Sources));
					escape.Bring();

					// Any difference between the destinations raised and those requested, even a
					// partial raise, counts as failure.
					if (escape.DestinationsBroughtToTop != Feature.OutputCombination.FromOutputs(mFeature.Sources)) {
						throw new ApplicationException("Bringing feature to the top of the feature stack failed.");
					}
				}
			}
			
			event FeatureChangeHandler IDesktop.DesktopChanged {
				add {
					// Handlers are attached and detached against the wrapped feature, so removal
					// needs the same instance that was added.
					Feature.AttachFeatureChangeNotification(mFeature, value);
				}
				remove {
					Feature.DetachFeatureChangeNotification(mFeature, value);
				}
			}
		}

		#endregion
	}

	#endregion
}
