using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Remoting;
using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk.Features {
	/// <summary>
	/// Provides access to the TVAdjust feature.
	/// </summary>
	public sealed class TVAdjust {
		private TVAdjust() {}
		
		/// <summary>
		/// Determines if TVAdjust is supported.
		/// "Supported" means that the framework and the hardware can
		/// provide the feature.
		/// </summary>
		/// <returns>True if TVAdjust is supported.</returns>
		public static bool IsSupported() {
			return Feature.IsSupported(FeatureType.AdjustTv);
		}

		/// <summary>
		/// Determines if TVAdjust is supported for the specified adapter.
		/// "Supported" means that the framework and the hardware can
		/// provide the feature.
		/// </summary>
		/// <param name="adapter">The adapter for which to check for support.</param>
		/// <returns>True if TVAdjust is supported.</returns>
		public static bool IsSupported(IPowerDeskCompatibleAdapter adapter) {
			return Feature.IsSupported(FeatureType.AdjustTv, adapter);
		}

		/// <summary>
		/// Determines if TVAdjust is currently available.
		/// </summary>
		/// <returns>True if TVAdjust is available.</returns>
		public static bool IsAvailable() {
			return Feature.IsAvailable(FeatureType.AdjustTv);
		}

		/// <summary>
		/// Determines if TVAdjust is currently available for the specified adapter.
		/// </summary>
		/// <param name="adapter">The adapter for which to check for availability.</param>
		/// <returns>True if TVAdjust is available.</returns>
		public static bool IsAvailable(IPowerDeskCompatibleAdapter adapter) {
			return Feature.IsAvailable(FeatureType.AdjustTv, adapter);
		}

		/// <summary>
		/// Returns all output, on all adapters,  that can have TVAdjust.  These outputs are not guarenteed
		/// to have TVAdjust at a later time due to, for instance, hardware/driver limitations, or
		/// changing display usage.  An AttachedOuput that does not support TVAdjust will fli back
		/// to a DVO.
		/// </summary>
		/// <returns></returns>
		public static IOutput[] GetAllSupportedOutputs() {
			// Gathers the single-output combinations from every compatible adapter into one array.
			ArrayList output = new ArrayList();
			foreach (IPowerDeskCompatibleAdapter cardInfo in PowerDeskCompatibleAdapter.All) {
				output.AddRange(GetAllSupportedOutputs(cardInfo));
			}
			// The list holds the IOutput items of the per-adapter overload.
			return (IOutput[]) output.ToArray(typeof(IOutput));
		}

		/// <summary>
		/// Returns all outputs, on the given adapter, that can have TVAdjust, .e.g. output allocated to
		/// GoTo.  These outputs are not guarenteed to have TVAdjust at a later time due to, for instance,
		/// hardware/driver limitations, or changing display usage.  An AttachedOutput that does not support
		/// support TVAdjust will fall back to a DVO.
		/// 
		///  If no outputs are returned, the adapter does not support TVAdjust.
		/// </summary>
		/// <param name="adapter"></param>
		/// <returns></returns>
		public static IOutput[] GetAllSupportedOutputs(IPowerDeskCompatibleAdapter adapter) {
			ArrayList output = new ArrayList();
			// The feature reports supported source combinations, which may span several outputs;
			// TVAdjust works on one output at a time, so only one-element combinations are kept.
			foreach (IOutput[] outputs in Feature.GetAllSupportedSourceCombinations(FeatureType.AdjustTv, adapter)) {
				if (outputs.Length == 1) {
					output.Add(outputs[0]);
				}
			}
			// An empty array means the adapter offers no single-output combination for TVAdjust.
			return (IOutput[]) output.ToArray(typeof(IOutput)); 
		}

		/// <summary>
		/// This method will go through all the supported TVAdjust outputs and see if the specified one is in the list
		/// </summary>
		/// <param name="adapter"></param>
		/// <param name="output"></param>
		/// <returns></returns>
		public static bool IsOutputValid(IPowerDeskCompatibleAdapter adapter, IOutput output) {
			// Equality is decided by the output's Equals, so the check depends on how IOutput
			// implementations compare.
			foreach (IOutput curOutput in GetAllSupportedOutputs(adapter)) {
				if (curOutput.Equals(output)) {
					return true;
				}
			}
			return false;
		
		}
		
		/// <summary>
		/// Returns all the currently active (<see cref="ITVAdjust.Active"/>) instances on all adapters.
		/// </summary>
		/// <returns>All the currently active instances of <see cref="ITVAdjust"/>.</returns>
		internal static ITVAdjust[] GetAllActiveInstances() {
			ArrayList adjustments = new ArrayList();
			foreach (IFeature feature in Feature.GetAllActiveInstances(FeatureType.AdjustTv)) {
				// Each active feature is wrapped in a new ITVAdjustImpl, so repeated calls return
				// distinct wrappers over the same underlying features.
				adjustments.Add(new ITVAdjustImpl(feature));
			}
			return (ITVAdjust[]) adjustments.ToArray(typeof(ITVAdjust));
		}
		
		/// <summary>
		/// Returns all the currently active (<see cref="ITVAdjust.Active"/>) instances on the
		/// specified adapter.
		/// </summary>
		/// <param name="adapter">The adapter for which to retreive the active TVAdjust instances.</param>
		/// <returns>All the currently active instances of <see cref="ITVAdjust"/>.</returns>
		internal static ITVAdjust[] GetAllActiveInstances(IPowerDeskCompatibleAdapter adapter) {
			ArrayList adjustments = new ArrayList();
			foreach (IFeature feature in Feature.GetAllActiveInstances(FeatureType.AdjustTv, adapter)) {
				adjustments.Add(new ITVAdjustImpl(feature));
			}
			return (ITVAdjust[]) adjustments.ToArray(typeof(ITVAdjust));
		}

		/// <summary>
		/// Returns an interface that represents the tvadjust that can currently be on the
		/// specified output.  This function will return even if the tvadjust cannot take place
		/// due to hardware/driver limitations, or changing display usage.  The 
		/// feature is validated when the <see cref="ITVAdjust.Active"/> property
		/// is set.
		/// </summary>
		/// <param name="adapter">The <see cref="PowerDeskCompatibleAdapter"/> for the feature (or null
		/// to use the default one).</param>
		/// <param name="output">The output in question.</param>
		/// <returns>An instance of an implementation of <see cref="ITVAdjust"/> that represent
		/// the supported tvadjust on the specified output.</returns>
		internal static ITVAdjust FromOutput(IPowerDeskCompatibleAdapter adapter, IOutput output) {
			// A new wrapper is built on every call; state that has been set but not applied on one
			// wrapper is not seen by another.
			return new ITVAdjustImpl(adapter, output);
		}


		/// <summary>
		/// Our TVAdjust implementation of the <see cref="ITVAdjust"/> interface.
		/// </summary>
		private class ITVAdjustImpl : MarshalByRefObject, ITVAdjust, IApplicable, IAttributesApplier, IApplier {
			/// <summary>
			/// Wraps a generic AdjustTv feature and adds the TV-specific attributes and their apply
			/// step to the feature's own applier chain.
			/// </summary>
			private IFeature mFeature;							// The underlying feature
			private SetTVAdjustDestinationsAttributes mSetAttribs;	// The set attributes escape to use for the TVAdjust feature

			/// <summary>
			/// Set by the DisplayRect and Overscan setters and cleared by Apply and Reset; it tells
			/// the applier whether this object has pending attribute changes.
			/// </summary>
			private bool mDirty = false;						// Are there unapplied attributes?

			/// <summary>
			/// Constructor to use when initializing from an existing feature.
			/// </summary>
			/// <param name="feature">An existing feature.</param>
			/// <exception cref="System.ArgumentNullException">If <i>feature</i> == <b>null</b>.</exception>
			/// <exception cref="ArgumentException">If <i>feature</i> is not
			/// a TVAdjust feature.</exception>
			public ITVAdjustImpl(IFeature feature) {
				if (feature == null) {
					throw new ArgumentNullException("feature");
				}
				// Guards against wrapping a feature of another type, since every escape below
				// assumes AdjustTv attributes.
				if (feature.Type != FeatureType.AdjustTv) {
					throw new ArgumentException("Not a TVAdjust feature");
				}
				mFeature = feature;
				// The pending-attributes escape is built once up front; setters write into it and
				// Apply sends it, so its values persist until Apply or Reset.
				mSetAttribs = new SetTVAdjustDestinationsAttributes(feature.Adapter.SafeDisplay.Name, (uint) feature.Handle,
					Feature.OutputCombination.FromOutputs(feature.Destinations));
			}
			
			/// <summary>
			/// Constructor to use when initializing from an adapter and destination (not model).
			/// </summary>
			/// <param name="adapter">The <see cref="PowerDeskCompatibleAdapter"/> for the output.</param>
			/// <param name="output">The output on which to perform TVAdjust.</param>
			public ITVAdjustImpl(IPowerDeskCompatibleAdapter adapter, IOutput output) {
				// The same single output is passed as both source and destination, which is why
				// Output can read Sources[0].
				mFeature = Feature.FromOutputs(FeatureType.AdjustTv, adapter, new IOutput[] {output}, new IOutput[] {output});
				mSetAttribs = new SetTVAdjustDestinationsAttributes(mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle,
					Feature.OutputCombination.FromOutputs(mFeature.Destinations));
			}

			#region ITVAdjust members
			bool ITVAdjust.Active {
				get {
					return mFeature.Active;
				}
				set {
					mFeature.Active = value;
				}
			}


			IPowerDeskCompatibleAdapter ITVAdjust.Adapter {
				get {
					return mFeature.Adapter;
				}
			}
			
			IOutput ITVAdjust.Output {
				get {
					// Assumes the feature has exactly one source, as created by the adapter/output
					// constructor or filtered by GetAllSupportedOutputs.
					return mFeature.Sources[0];
				}
			}
	
			/// <summary>
			/// <see cref="ITVAdjust.Supported"/>
			/// </summary>
			TVAdjustAttribute[] ITVAdjust.Supported {
				get {
					ArrayList supported = new ArrayList();
					// The driver is queried on each read, so the result can change as display
					// usage changes.
					FindFeatureDestinationSupportedAttributes findSupportedAttrib
						= new FindFeatureDestinationSupportedAttributes(mFeature.Adapter.SafeDisplay.Name, 
						(uint) mFeature.Handle, Feature.OutputCombination.FromOutputs(mFeature.Destinations));
					// Each flag is tested separately; the returned array holds only the attributes
					// whose bits are all set.
					if ((findSupportedAttrib.SupportedAttributes & SupportedTVAdjustAttributes.BoundingRect) == SupportedTVAdjustAttributes.BoundingRect) {
						supported.Add(TVAdjustAttribute.BoundingRect);
					}
					if ((findSupportedAttrib.SupportedAttributes & SupportedTVAdjustAttributes.DisplayRect) == SupportedTVAdjustAttributes.DisplayRect) {
						supported.Add(TVAdjustAttribute.DisplayRect);
					}
					if ((findSupportedAttrib.SupportedAttributes & SupportedTVAdjustAttributes.Overscan) == SupportedTVAdjustAttributes.Overscan) {
						supported.Add(TVAdjustAttribute.Overscan);
					}
					return (TVAdjustAttribute[]) supported.ToArray(typeof(TVAdjustAttribute));
				}
			}
			
			/// <summary>
			/// <see cref="ITVAdjust.Adjustable"/>
			/// </summary>
			TVAdjustAttribute[] ITVAdjust.Adjustable {
				get {
					ArrayList adjustable = new ArrayList();
					// Only DisplayRect and Overscan can be adjustable; BoundingRect is read-only
					// and never appears here.
					FindFeatureDestinationsAdjustableAttributes findAdjustableAttrib
						= new FindFeatureDestinationsAdjustableAttributes(mFeature.Adapter.SafeDisplay.Name, 
						(uint) mFeature.Handle, Feature.OutputCombination.FromOutputs(mFeature.Destinations));
					if ((findAdjustableAttrib.AdjustableAttributes & SupportedTVAdjustAttributes.DisplayRect) == SupportedTVAdjustAttributes.DisplayRect) {
						adjustable.Add(TVAdjustAttribute.DisplayRect);
					}
					if ((findAdjustableAttrib.AdjustableAttributes & SupportedTVAdjustAttributes.Overscan) == SupportedTVAdjustAttributes.Overscan) {
						adjustable.Add(TVAdjustAttribute.Overscan);
					}
					return (TVAdjustAttribute[]) adjustable.ToArray(typeof(TVAdjustAttribute));
				}
			}

			/// <summary>
			/// <see cref="ITVAdjust.IsSupported"/>
			/// </summary>
			bool ITVAdjust.IsSupported(TVAdjustAttribute attrib) {
				// Goes through the interface view because Supported and Adjustable are explicit
				// implementations and cannot be reached on this directly.
				foreach (TVAdjustAttribute supported in ThisITVAdjust.Supported) {
					if (supported == attrib) {
						return true;
					}
				}
				return false;
			}
			
			/// <summary>
			/// <see cref="ITVAdjust.IsAdjustable"/>
			/// </summary>
			bool ITVAdjust.IsAdjustable(TVAdjustAttribute attrib) {
				foreach (TVAdjustAttribute adjustable in ThisITVAdjust.Adjustable) {
					if (adjustable == attrib) {
						return true;
					}
				}
				return false;
			}
			
			/// <summary>
			/// <see cref="ITVAdjust.OnTop"/>
			/// </summary>
			bool ITVAdjust.OnTop {
				get {
					GetFeatureDestinationStack stack = new GetFeatureDestinationStack(mFeature.Adapter.SafeDisplay.Name, mFeature.Sources[0].Index);
					ArrayList features = stack.Features;
					// Index zero in the destination stack is the top; a handle missing from the
					// stack gives -1 and so reads as not on top.
					return (features.IndexOf(mFeature.Handle) == 0); // if lowest is on top.
				}
				set {
					// Only bringing to the top is supported; there is no operation to push a
					// feature down.
					if (!value) throw new InvalidOperationException("Can't set thje OnTop property to false");
					
					BringFeatureToTop bringFeatureToTop = new BringFeatureToTop(mFeature.Adapter.SafeDisplay.Name,
						(uint) mFeature.Handle, Feature.OutputCombination.FromOutputs(mFeature.Sources));
					// Succeeds only when the driver reports exactly the requested set of
					// destinations as brought to top.
					if (bringFeatureToTop.DestinationsBroughtToTop != Feature.OutputCombination.FromOutputs(mFeature.Sources)) {
						throw new ApplicationException("Bringing feature to the top of the feature stack failed.");
					}
				}
			}
				
			/// <summary>
			/// <see cref="ITVAdjust.BoundingRect"/>
			/// </summary>
			Rectangle ITVAdjust.BoundingRect {
				get {
					// Reading an attribute the driver does not report as supported throws instead
					// of returning a default rectangle.
					if (!ThisITVAdjust.IsSupported(TVAdjustAttribute.BoundingRect)) {
						throw new InvalidOperationException("BoundingRect not supported");
					}

					GetTVAdjustDestinationAttributes getAttribs = new GetTVAdjustDestinationAttributes(mFeature.Adapter.SafeDisplay.Name,
						(uint) mFeature.Handle, mFeature.Sources[0].Index);
					return getAttribs.BoundingRect;
				}
			}

			/// <summary>
			/// <see cref="ITVAdjust.DisplayRect"/>
			/// </summary>
			Rectangle ITVAdjust.DisplayRect {
				get {
					if (!ThisITVAdjust.IsSupported(TVAdjustAttribute.DisplayRect)) {
						throw new InvalidOperationException("DisplayRect not supported");
					}
					// Returns the driver's current value, not a value set here but not yet
					// applied.
					GetTVAdjustDestinationAttributes getAttribs = new GetTVAdjustDestinationAttributes(mFeature.Adapter.SafeDisplay.Name,
						(uint) mFeature.Handle, mFeature.Sources[0].Index);
					return getAttribs.DisplayRect;
				}
				set {
					// A new value is only staged in the escape and takes effect on the next Apply.
					if (!ThisITVAdjust.IsAdjustable(TVAdjustAttribute.DisplayRect)) {
						throw new InvalidOperationException("DisplayRect not adjustable");
					}
					mSetAttribs.DisplayRect = value;
					mDirty = true;
				}
			}

			/// <summary>
			/// <see cref="ITVAdjust.Overscan"/>
			/// </summary>
			bool ITVAdjust.Overscan {
				get {
					if (!ThisITVAdjust.IsSupported(TVAdjustAttribute.Overscan)) {
						throw new InvalidOperationException("Overscan not supported");
					}
					GetTVAdjustDestinationAttributes getAttribs = new GetTVAdjustDestinationAttributes(mFeature.Adapter.SafeDisplay.Name,
						(uint) mFeature.Handle, mFeature.Sources[0].Index);
					return getAttribs.Overscan;
				}
				set {
					if (!ThisITVAdjust.IsAdjustable(TVAdjustAttribute.Overscan)) {
						throw new InvalidOperationException("Overscan not adjustable");
					}
					// Staged like DisplayRect; the getter keeps returning the applied value until
					// Apply runs.
					mSetAttribs.Overscan = value;
					mDirty = true;
				}
			}

			event FeatureChangeHandler ITVAdjust.TVAdjustChanged {
				add {
					// Notifications are tied to the underlying feature, so handlers see changes
					// made through any wrapper of that feature.
					Feature.AttachFeatureChangeNotification(mFeature, value);
				}
				remove {
					Feature.DetachFeatureChangeNotification(mFeature, value);
				}
			}
			
			#endregion
			
			#region IApplicable members.
			IStateApplier IApplicable.StateApplier {
				get {
					// No attributes for the generic feature.
					return mFeature.GetIApplicable(new IAttributesUpdater[0]).StateApplier;
				}
			}
			
			IAttributesApplier[] IApplicable.AttributesAppliers {
				get {
					ArrayList applier = new ArrayList();
					// The feature's own attribute appliers run first, then this object, which
					// sends the TV-specific attributes.
					foreach (IAttributesApplier attribApplier in mFeature.GetIApplicable(new IAttributesUpdater[0]).AttributesAppliers) {
						applier.Add(attribApplier);
					}
					applier.Add(this);
					return (IAttributesApplier[]) applier.ToArray(typeof(IAttributesApplier));
				}
			}

			/// <summary>
			/// <see cref="IApplicable.OnCompletion"/>
			/// </summary>
			void IApplicable.OnCompletion(object sender, bool stateApplied, bool attributesApplied) {
				FeatureChanges changes = FeatureChanges.None;
				// Turns the two applied flags into a combined change mask for the feature change
				// event; if both are false, the mask is None.
				if (stateApplied) changes |= FeatureChanges.State;
				if (attributesApplied) changes |= FeatureChanges.Attributes;
				Feature.OnFeatureChange(mFeature, sender, changes);
			}

			/// <summary>
			/// <see cref="IApplier.IsDirty"/>
			/// </summary>
			bool IApplier.IsDirty {
				get {
					return mDirty;
				}
			}
			
			/// <summary>
			/// <see cref="IApplier.Test"/>
			/// </summary>
			bool IApplier.Test(out ICompletionTask[] tasks) {
				bool success = false;
				// Asks the driver to validate the staged attributes without committing them;
				// completion tasks are collected either way.
				success = mSetAttribs.Test();
				tasks = CompletionTask.FromDriverData(mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks); 
				return success;
			}
			
			/// <summary>
			/// <see cref="IApplier.Apply"/>
			/// </summary>
			bool IApplier.Apply(out ICompletionTask[] tasks) {
				bool success = false;
				success = mSetAttribs.Apply();
				tasks = CompletionTask.FromDriverData(mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks); 
				// The dirty flag is cleared even when Apply reports failure, so a failed apply is
				// not retried as dirty.
				mDirty = false;
				return success;
			}
			
			/// <summary>
			/// <see cref="IApplier.Reset"/>
			/// </summary>
			void IApplier.Reset() {
				mDirty = false;
				// Discards staged values by rebuilding the escape from the feature's current
				// destinations.
				mSetAttribs = new SetTVAdjustDestinationsAttributes(mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle,
					Feature.OutputCombination.FromOutputs(mFeature.Destinations));
			}
			#endregion
			
			/// <summary>
			/// Gives typed access to the explicit interface members from inside the class.
			/// </summary>
			private ITVAdjust ThisITVAdjust {
				get {
					return this;
				}
			}
		}
	}
}
