/*
 * Puts the generic Feature layer to work for FeatureType.DVDMax. The static methods forward
 * support, availability, combination and active-instance queries to Feature, and turn each IOutput
 * into an IAttachedOutput through AttachedOutput.FromOutput. IDVDMaxImpl wraps one IFeature and
 * keeps one cached attributes object for each source or destination output requested. Those
 * objects stage new values into driver escape objects and mark themselves dirty; nothing reaches
 * the driver until an IApplicable caller runs Test or Apply. Apply sends the escape and stores the
 * applied values in user settings. Attribute getters read those stored settings first and only
 * query the driver when no setting exists.
 */
using System;
using System.Collections;

using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Features;
using Matrox.PowerDesk.Settings;

namespace Matrox.PowerDesk.Features {
	/// <summary>
	/// Represents a DVDMax feature.
	/// </summary>
	public sealed class DVDMax {
		/// <summary>
		/// The private constructor leaves only static members here; callers get IDVDMax instances
		/// from FromOutputs or GetAllActiveInstances.
		/// </summary>
		private DVDMax(){}

		//////////////////////////////////////////////////////////
		// STATIC METHODS

		#region Static methods

		/// <summary>
		/// Checks whether DVDMax is supported by any of the <see cref="IPowerDeskCompatibleAdapter"/> in the system.
		/// </summary>
		/// <returns><c>true</c> if the feature is supported by any of the <see cref="IPowerDeskCompatibleAdapter"/> in the system; otherwise <c>false</c>.</returns>
		public static bool IsSupported() {
			return Feature.IsSupported(FeatureType.DVDMax);
		}

		/// <summary>
		/// Checks whether the <see cref="DVDMax"/> feature is supported by the specified adapter.
		/// </summary>
		/// <returns><c>true</c> if the feature is supported by the specified adapter; otherwise <c>false</c>.</returns>
		public static bool IsSupported(IPowerDeskCompatibleAdapter adapter) {
			return Feature.IsSupported(FeatureType.DVDMax, adapter);
		}
		
		/// <summary>
		/// Checks whether the <see cref="DVDMax"/> feature is supported in the specified adapter's <see cref="Escapes.DisplaySetup"/>.
		/// </summary>
		/// <returns><c>true</c> if the feature is supported  in the specified adapter's <see cref="Escapes.DisplaySetup"/>; otherwise <c>false</c>.</returns>
		public static bool IsSupported(IPowerDeskCompatibleAdapter adapter, Escapes.DisplaySetup setup) {
			// Feature.IsSupported takes the setup before the adapter, so the arguments are swapped
			// in this call.
			return Feature.IsSupported(FeatureType.DVDMax, setup, adapter);
		}

		/// <summary>
		/// Checks whether DVDMax is available for use by any of the <see cref="IPowerDeskCompatibleAdapter"/> in the system.
		/// </summary>
		/// <returns><c>true</c> if the feature is available for use with by of the <see cref="IPowerDeskCompatibleAdapter"/> in the system; otherwise <c>false</c>.</returns>
		public static bool IsAvailable() {
			return Feature.IsAvailable(FeatureType.DVDMax);
		}

		/// <summary>
		/// Checks whether the <see cref="DVDMax"/> feature is available for use with the specified adapter.
		/// </summary>
		/// <returns><c>true</c> if the feature is available for use with the specified adapter; otherwise <c>false</c>.</returns>
		public static bool IsAvailable(IPowerDeskCompatibleAdapter adapter) {
			return Feature.IsAvailable(FeatureType.DVDMax, adapter);
		}
	
		/// <summary>
		/// Retrieves all supported source output combinations that can be used to create <see cref="DVDMax"/> feature instances.
		/// </summary>
		/// <remarks>N.B This method will also return the source output combinations that only support none-seamless DVDMax features.</remarks>
		/// <returns>An array of arrays of supported source output combination.</returns>
		public static IAttachedOutput[][] GetAllSupportedSourceCombinations() {
			// Concatenates each adapter's combinations in PowerDeskCompatibleAdapter.All order
			// without removing duplicates; for example, adapters returning 3 and 2 combinations
			// give 5 arrays, the first adapter's three first.
			ArrayList superAL = new ArrayList();
			
			foreach(IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All) {
				superAL.AddRange(GetAllSupportedSourceCombinations(adapter));
			}

			// ToArray with the element type IAttachedOutput[] produces an array whose runtime type
			// really is IAttachedOutput[][], which is what lets this cast succeed.
			return (IAttachedOutput[][])superAL.ToArray(typeof(IAttachedOutput[]));
		}

		/// <summary>
		/// Retrieves all supported source output combinations that can be used to create <see cref="DVDMax"/> feature instances for the specified adapter.
		/// </summary>
		/// <remarks>N.B This method will also return the source output combinations that only support none-seamless DVDMax features.</remarks>
		/// <returns>An array of arrays of supported source output combination.</returns>
		public static IAttachedOutput[][] GetAllSupportedSourceCombinations(IPowerDeskCompatibleAdapter adapter) {
			ArrayList superAL = new ArrayList();

			// Output order within each combination is kept, which matters because
			// IsSourceCombinationValid compares whole arrays with ArrayAlgos.Equals.
			foreach(IOutput[] outputsArray in Feature.GetAllSupportedSourceCombinations(FeatureType.DVDMax, adapter)) {
				ArrayList al = new ArrayList();
				foreach(IOutput output in outputsArray)
					al.Add(AttachedOutput.FromOutput(output));
				// The inner array gets the element type IAttachedOutput so it can be stored in the
				// typed outer array built at the end.
				superAL.Add((IAttachedOutput[])al.ToArray(typeof(IAttachedOutput)));
			}

			return (IAttachedOutput[][])superAL.ToArray(typeof(IAttachedOutput[]));
		}

		/// <summary>
		/// Retrieves all supported destination output combinations that can be used to create <see cref="DVDMax"/>
		/// feature instance for the specified adapter and source attached outputs combination.
		/// </summary>
		/// <remarks>
		/// <para>This method can be used to retrieve the valid destinations for any type of DVDMax, seamless or
		/// none-seamless.</para>
		/// <para>N.B This method will also return the destination output combinations that only support none-seamless
		/// DVDMax features if the source output combination is valid for only none-seamless DVDMax features.</para>
		/// </remarks>
		/// <returns>An array of arrays of supported destinations.</returns>
		public static IOutput[][] GetAllSupportedDestinationCombinations(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources) {
			return Feature.GetAllSupportedDestinationCombinations(FeatureType.DVDMax, adapter, sources);
		}

		/// <summary>
		/// Checks whether a source <see cref="IAttachedOutput"/> combination is valid for a given <see cref="IPowerDeskCompatibleAdapter"/>.
		/// </summary>
		/// <returns><c>true</c> when the source combination is valid; otherwise, <c>false</c>.</returns>
		public static bool IsSourceCombinationValid(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources) {
			// Rebuilds the full combination list from Feature on every call, then looks for one
			// entry equal to sources under ArrayAlgos.Equals; an adapter with no combinations
			// always gives false.
			foreach(IAttachedOutput[] sourceArray in GetAllSupportedSourceCombinations(adapter)) {
				if(ArrayAlgos.Equals(sourceArray, sources))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Checks whether a destination output combination is valid or not for a specified adapter and source attached outputs.
		/// </summary>
		/// <returns><c>true</c> if the source combination is 'destination' valid; otherwise <c>false</c>.</returns>
		public static bool IsDestinationCombinationValid(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources, IOutput[] destinations) {
			return Feature.IsDestinationCombinationValid(FeatureType.DVDMax, adapter, sources, destinations);
		}

		/// <summary>
		/// Gets all active <see cref="IDVDMax"/> instances.
		/// </summary>
		/// <returns><see cref="IDVDMax"/> array.</returns>
		internal static IDVDMax[] GetAllActiveInstances() {
			ArrayList al = new ArrayList();

			// Each call wraps every active feature in a new IDVDMaxImpl, so attribute caches and
			// staged values are not shared between wrappers from different calls.
			foreach(IFeature feature in Feature.GetAllActiveInstances(FeatureType.DVDMax))
				al.Add(new IDVDMaxImpl(feature));

			return (IDVDMax[])al.ToArray(typeof(IDVDMax));
		}
		
		/// <summary>
		/// Gets all active <see cref="IDVDMax"/> instances for a given <paramref name="adapter"/>.
		/// </summary>
		/// <returns><see cref="IDVDMax"/> array.</returns>
		internal static IDVDMax[] GetAllActiveInstances(IPowerDeskCompatibleAdapter adapter) {
			ArrayList al = new ArrayList();

			// Same wrapping as the parameterless overload, limited to features on the given
			// adapter.
			foreach(IFeature feature in Feature.GetAllActiveInstances(FeatureType.DVDMax, adapter))
				al.Add(new IDVDMaxImpl(feature));

			return (IDVDMax[])al.ToArray(typeof(IDVDMax));
		}

		/// <summary>
		/// Creates a new instance for the specified adapter, sources and destinations.
		/// </summary>
		/// <returns><see cref="IDVDMax"/> instance.</returns>
		internal static IDVDMax FromOutputs(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources, IOutput[] destinations) {
			// No validation happens here; the arguments go straight to Feature.FromOutputs through
			// the IDVDMaxImpl constructor.
			return new IDVDMaxImpl(adapter, sources, destinations);	
		}

		#endregion

		//////////////////////////////////////////////////////////
		// INTERFACE IMPLEMENTATIONS

		private class IDVDMaxImpl : IDVDMax, IApplicable {

			/// <summary>
			/// The wrapped generic feature; the adapter, handle, sources, destinations and active
			/// state all come from it.
			/// </summary>
			private IFeature mFeature;
		
			/// <summary>
			/// Cache of attributes objects keyed by output, so repeated GetSourceAttributes or
			/// GetDestinationAttributes calls return the same object and its staged values. Only
			/// objects stored here take part in applying.
			/// </summary>
			private Hashtable mSourceAttributes = new Hashtable();
			private Hashtable mDestinationAttributes = new Hashtable();

			/// <summary>
			/// Rejects null and features of another type, so every wrapper built this way always
			/// refers to a FeatureType.DVDMax feature.
			/// </summary>
			public IDVDMaxImpl(IFeature feature) {
				if(feature == null)
					throw new ArgumentNullException("feature");
				if(feature.Type != FeatureType.DVDMax)
					throw new ArgumentException("Not a DVDMax feature");
				mFeature = feature;
			}

			/// <summary>
			/// Wraps whatever Feature.FromOutputs creates for these outputs, passing the arguments
			/// through unchanged.
			/// </summary>
			public IDVDMaxImpl(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources, IOutput[] destinations) {
				mFeature = Feature.FromOutputs(FeatureType.DVDMax, adapter, sources, destinations);
			}

			//////////////////////////////////////////////////////////////
			// IDVDMax IMPLEMENTATION

			bool IDVDMax.Active {
				get {
					return mFeature.Active;
				}
				set {
					mFeature.Active = value;
				}
			}

			IPowerDeskCompatibleAdapter IDVDMax.Adapter {
				get {
					return mFeature.Adapter;
				}
			}

			/// <summary>
			/// Each read builds a new array of new IAttachedOutput wrappers from the feature's
			/// current sources.
			/// </summary>
			IAttachedOutput[] IDVDMax.Sources {
				get {
					ArrayList al = new ArrayList();
					foreach(IOutput output in mFeature.Sources)
						al.Add(AttachedOutput.FromOutput(output));
					return (IAttachedOutput[])al.ToArray(typeof(IAttachedOutput));
				}
			}

			IOutput[] IDVDMax.Destinations {
				get {
					// Returns the feature's destination array as Feature gives it, with no
					// conversion.
					return mFeature.Destinations;
				}
			}

			IDVDMaxSourceAttributes IDVDMax.GetSourceAttributes(IAttachedOutput source) {
				if(source == null)
					throw new ArgumentNullException("source");
				
				// The Hashtable indexer gives null for a missing key, so an object is created on
				// the first request and reused later; two calls with the same source therefore see
				// the same staged values.
				if(mSourceAttributes[source] == null)
					mSourceAttributes[source] = SourceAttributes.FromOutput(this, source);
				
				return (IDVDMaxSourceAttributes)mSourceAttributes[source];
			}

			IDVDMaxDestinationAttributes IDVDMax.GetDestinationAttributes(IOutput destination) {
				if(destination == null)
					throw new ArgumentNullException("destination");
				
				// Same create-once caching as for sources, keyed by the destination output.
				if(mDestinationAttributes[destination] == null)
					mDestinationAttributes[destination] = DestinationAttributes.FromOutput(this, destination);
				
				return (IDVDMaxDestinationAttributes)mDestinationAttributes[destination];
			}

			IDVDMaxMultipleSourcesAttributes IDVDMax.GetMultipleSourcesAttributes(IAttachedOutput[] sources) {
				return null;
			}

			IDVDMaxMultipleDestinationsAttributes IDVDMax.GetMultipleDestinationsAttributes(IOutput[] destinations) {
				return null;
			}

			event FeatureChangeHandler IDVDMax.DVDMaxChanged {
				add {
					// The handler is registered with Feature against mFeature; this wrapper keeps
					// no delegate list of its own.
					Feature.AttachFeatureChangeNotification(mFeature, value);
				}
				remove {
					Feature.DetachFeatureChangeNotification(mFeature, value);
				}
			}

			//////////////////////////////////////////////////////////////
			// IApplicable IMPLEMENTATION

			IStateApplier IApplicable.StateApplier {
				get {
					// Every cached attributes object is handed to the feature as an
					// IAttributesUpdater; if none have been requested yet, an empty array is
					// passed.
					ArrayList al = new ArrayList();
					al.AddRange(mSourceAttributes.Values);
					al.AddRange(mDestinationAttributes.Values);
					return mFeature.GetIApplicable((IAttributesUpdater[])al.ToArray(typeof(IAttributesUpdater))).StateApplier;
				}
			}

			IAttributesApplier[] IApplicable.AttributesAppliers {
				get {
					// The result lists the feature's own appliers first, then the cached source
					// attributes, then the destination attributes. Order within each Hashtable's
					// values is not defined.
					ArrayList al = new ArrayList();

					ArrayList updatersList = new ArrayList();
					updatersList.AddRange(mSourceAttributes.Values);
					updatersList.AddRange(mDestinationAttributes.Values);
					IApplicable ia = mFeature.GetIApplicable((IAttributesUpdater[])updatersList.ToArray(typeof(IAttributesUpdater)));

					foreach(IAttributesApplier applier in ia.AttributesAppliers)
						al.Add(applier);

					al.AddRange(mSourceAttributes.Values);
					al.AddRange(mDestinationAttributes.Values);

					return (IAttributesApplier[])al.ToArray(typeof(IAttributesApplier));
				}
			}

			void IApplicable.OnCompletion(object sender, bool stateApplied, bool attributesApplied) {
				// Combines the two results into flags; for example stateApplied true and
				// attributesApplied false gives State alone, and both false still forwards None.
				FeatureChanges deltas = FeatureChanges.None;
				if(stateApplied)
					deltas |= FeatureChanges.State;
				if(attributesApplied)
					deltas |= FeatureChanges.Attributes;
				Feature.OnFeatureChange(mFeature, sender, deltas);
			}

			/// <summary>
			/// Holds only the factory method; the private constructor keeps it from being
			/// instantiated.
			/// </summary>
			private sealed class SourceAttributes {
				private SourceAttributes(){}

				public static IDVDMaxSourceAttributes FromOutput(IDVDMaxImpl dvdMax, IAttachedOutput output) {
					return new IDVDMaxSourceAttributesImpl(dvdMax, output);
				}

				private class IDVDMaxSourceAttributesImpl : IDVDMaxSourceAttributes, IAttributesApplier, IApplier, IAttributesUpdater {

					/// <summary>
					/// mSetAttribs collects staged values: setters write into it, Test and Apply
					/// send it, and Reset replaces it.
					/// </summary>
					private IDVDMaxImpl mDVDMax;
					private IAttachedOutput mOutput;
					private Escapes.SetDVDMaxSourcesAttributes mSetAttribs;

					/// <summary>
					/// Casts to the interface so explicit interface members can be called on this
					/// object.
					/// </summary>
					private IDVDMaxSourceAttributes ThisIDVDMaxSourceAttributes {
						get {
							return this;
						}
					}

					public IDVDMaxSourceAttributesImpl(IDVDMaxImpl dvdMax, IAttachedOutput output) {
						mDVDMax = dvdMax;
						mOutput = output;
						// The escape targets the combination of all the feature's sources, not
						// only mOutput, so each source's object sends values for the whole
						// combination.
						mSetAttribs = new Escapes.SetDVDMaxSourcesAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, Feature.OutputCombination.FromOutputs(mDVDMax.mFeature.Sources));
					}

					// ATTRIBUTES SUPPORT
					
					DVDMaxSourceAttribute[] IDVDMaxSourceAttributes.Supported {
						get {
							// The driver is queried on every read; nothing is cached.
							Escapes.FindFeatureSourceSupportedAttributes ff = new Escapes.FindFeatureSourceSupportedAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, Feature.OutputCombination.FromOutputs(mDVDMax.mFeature.Sources));
							
							ArrayList al = new ArrayList();
							
							// Masks map as 2 to PreserveAspectRatio, 1 to PreserveCropping and 4
							// to SyncMethod, and the list order stays fixed whatever the bits; for
							// example SupportedAttributes 5 gives PreserveCropping then
							// SyncMethod.
							if((ff.SupportedAttributes & 2) == 2)
								al.Add(DVDMaxSourceAttribute.PreserveAspectRatio);

							if((ff.SupportedAttributes & 1) == 1)
								al.Add(DVDMaxSourceAttribute.PreserveCropping);

                            if ((ff.SupportedAttributes & 4) == 4)
								al.Add(DVDMaxSourceAttribute.SyncMethod);

							return (DVDMaxSourceAttribute[])al.ToArray(typeof(DVDMaxSourceAttribute));
						}
					}

					DVDMaxSourceAttribute[] IDVDMaxSourceAttributes.Adjustable {
						get {
							// Uses the same mask mapping as Supported, read from the adjustable
							// set instead.
							Escapes.FindFeatureSourcesAdjustableAttributes ff = new Escapes.FindFeatureSourcesAdjustableAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, Feature.OutputCombination.FromOutputs(mDVDMax.mFeature.Sources));
							
							ArrayList al = new ArrayList();
							
							if((ff.AdjustableAttributes & 2) == 2)
								al.Add(DVDMaxSourceAttribute.PreserveAspectRatio);

							if((ff.AdjustableAttributes & 1) == 1)
								al.Add(DVDMaxSourceAttribute.PreserveCropping);

                            if ((ff.AdjustableAttributes & 4) == 4)
								al.Add(DVDMaxSourceAttribute.SyncMethod);

							return (DVDMaxSourceAttribute[])al.ToArray(typeof(DVDMaxSourceAttribute));
						}
					}

					/// <summary>
					/// Re-queries the driver through Supported on each call, so every attribute
					/// getter costs at least one driver query before it reads a value.
					/// </summary>
					bool IDVDMaxSourceAttributes.IsSupported(DVDMaxSourceAttribute attrib) {
						foreach(DVDMaxSourceAttribute supported in ThisIDVDMaxSourceAttributes.Supported)
							if(supported == attrib)
								return true;
						return false;
					}
					
					bool IDVDMaxSourceAttributes.IsAdjustable(DVDMaxSourceAttribute attrib) {
						foreach(DVDMaxSourceAttribute adjustable in ThisIDVDMaxSourceAttributes.Adjustable)
							if(adjustable == attrib)
								return true;
						return false;
					}

					// PreserveAspectRatio
					DVDMaxPreserveAspectRatioMethod mNewPreserveAspectRatio = DVDMaxPreserveAspectRatioMethod.DontPreserve;
					/// <summary>
					/// mNewPreserveAspectRatio keeps the staged value so Apply can store it in
					/// settings; the dirty flag records that a setter ran since the last Apply or
					/// Reset.
					/// </summary>
					bool mPreserveAspectDirty = false;
					DVDMaxPreserveAspectRatioMethod IDVDMaxSourceAttributes.PreserveAspectRatio {
						get {
							// The getter runs its steps in order: a support check, then the stored
							// user setting, then the driver's value for this output. A setting
							// stored by an earlier Apply therefore wins over the driver's current
							// value.
							if(!ThisIDVDMaxSourceAttributes.IsSupported(DVDMaxSourceAttribute.PreserveAspectRatio))
								throw new InvalidOperationException("PreserveAspectRatio not supported");
							ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
							object featureInst = new Feature.FeatureInstance(mDVDMax.mFeature);
							// The setting is keyed by the feature instance, not the output, so
							// every source output of one feature reads the same stored value.
							object o = settingsEditor.GetSettingEx("Feature.DVDMax.PreserveAspectRatio", featureInst);
							if(o != null)
								return (DVDMaxPreserveAspectRatioMethod)o;

							Escapes.GetDVDMaxSourceAttributes ds = new Escapes.GetDVDMaxSourceAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, mOutput.Index);
							return (DVDMaxPreserveAspectRatioMethod)ds.PreserveAspectRatio;
						}
						set {
							if(!ThisIDVDMaxSourceAttributes.IsAdjustable(DVDMaxSourceAttribute.PreserveAspectRatio))
								throw new InvalidOperationException("PreserveAspectRatio not adjustable");
							// The setter only stages the value; the escape, the copy kept for
							// settings and the dirty flag are updated together, and nothing is
							// sent until Test or Apply.
							mSetAttribs.PreserveAspectRatio = (int)value;
							mNewPreserveAspectRatio = value;
							mPreserveAspectDirty = true;
						}
					}

					// PreserveCropping
					bool mNewPreserveCropping = true; // <- Default is to preserve!
					/// <summary>
					/// The dirty flag starts false, so IsDirty stays false until a setter or
					/// UpdateAttributes runs.
					/// </summary>
					bool mPreserveCroppingDirty = false;
					bool IDVDMaxSourceAttributes.PreserveCropping {
						get {
							if(!ThisIDVDMaxSourceAttributes.IsSupported(DVDMaxSourceAttribute.PreserveCropping))
								throw new InvalidOperationException("PreserveCropping not supported");
							// Same lookup order as PreserveAspectRatio: support check, stored
							// setting, then driver value.
							ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
							object featureInst = new Feature.FeatureInstance(mDVDMax.mFeature);
							object o = settingsEditor.GetSettingEx("Feature.DVDMax.PreserveCropping", featureInst);
							if(o != null)
								return (bool)o;

							Escapes.GetDVDMaxSourceAttributes ds = new Escapes.GetDVDMaxSourceAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, mOutput.Index);
							return ds.PreserveCropping;
						}
						set {
							if(!ThisIDVDMaxSourceAttributes.IsAdjustable(DVDMaxSourceAttribute.PreserveCropping))
								throw new InvalidOperationException("PreserveCropping not adjustable");
							mSetAttribs.PreserveCropping = value;
							mNewPreserveCropping = value;
							mPreserveCroppingDirty = true;
						}
					}

					// SyncMethod
					DVDMaxSyncMethod mNewSyncMethod = DVDMaxSyncMethod.OnLockUnlock;
					bool mSyncMethodDirty = false;
					DVDMaxSyncMethod IDVDMaxSourceAttributes.SyncMethod {
						get {
							// Same three-step lookup, with the driver's integer cast to
							// DVDMaxSyncMethod.
							if(!ThisIDVDMaxSourceAttributes.IsSupported(DVDMaxSourceAttribute.SyncMethod)) throw new InvalidOperationException("SyncMethod not supported");
							ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
							object featureInst = new Feature.FeatureInstance(mDVDMax.mFeature);
							object o = settingsEditor.GetSettingEx("Feature.DVDMax.SyncMethod", featureInst);
							if(o != null)
								return (DVDMaxSyncMethod)o;
							Escapes.GetDVDMaxSourceAttributes ds = new Escapes.GetDVDMaxSourceAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, mOutput.Index);
							return (DVDMaxSyncMethod)ds.SyncMethod;
						}
						set {
							if(!ThisIDVDMaxSourceAttributes.IsAdjustable(DVDMaxSourceAttribute.SyncMethod)) throw new InvalidOperationException("SyncMethod not adjustable");
							mSetAttribs.SyncMethod = (int)value;
							mNewSyncMethod = value;
							mSyncMethodDirty = true;
						}
					}

					// Interfaces IApplier
					
					bool IApplier.IsDirty {
						get {
							// True if any of the three attributes has a staged value.
							return mPreserveAspectDirty || mPreserveCroppingDirty || mSyncMethodDirty;
						}
					}

					bool IApplier.Test(out ICompletionTask[] tasks) {
						bool success = false;

						// Test sends the staged values but leaves the dirty flags and stored
						// settings untouched.
						success = mSetAttribs.Test();

						tasks = CompletionTask.FromDriverData(mDVDMax.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);

						return success;
					}

					bool IApplier.Apply(out ICompletionTask[] tasks) {
						bool success = false;
						
						// Apply clears all dirty flags whatever the result. It stores a setting
						// only for the attributes the driver reports in AppliedAttributes, using
						// the same masks as Supported; for example AppliedAttributes 3 stores
						// aspect ratio and cropping but not sync method.
						success = mSetAttribs.Apply();
						
						tasks = CompletionTask.FromDriverData(mDVDMax.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);

						mPreserveAspectDirty = false;
						mPreserveCroppingDirty = false;
						mSyncMethodDirty = false;

						ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
						object featureInst = new Feature.FeatureInstance(mDVDMax.mFeature);
						if((mSetAttribs.AppliedAttributes & 2) == 2) {
							settingsEditor.SetSettingEx("Feature.DVDMax.PreserveAspectRatio", featureInst, mNewPreserveAspectRatio);
						}
						if((mSetAttribs.AppliedAttributes & 1) == 1) {
							settingsEditor.SetSettingEx("Feature.DVDMax.PreserveCropping", featureInst, mNewPreserveCropping);
						}
						if((mSetAttribs.AppliedAttributes & 4) == 4) {
							settingsEditor.SetSettingEx("Feature.DVDMax.SyncMethod", featureInst, mNewSyncMethod);
						}

						return success;
					}

					void IApplier.Reset() {
						mPreserveAspectDirty = false;
						mPreserveCroppingDirty = false;
						mSyncMethodDirty = false;					
						// A fresh escape drops every staged value; the mNew fields keep their last
						// values but are only stored again after a later Apply reports them
						// applied.
						mSetAttribs = new Escapes.SetDVDMaxSourcesAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, Feature.OutputCombination.FromOutputs(mDVDMax.mFeature.Sources));
					}

					void IAttributesUpdater.UpdateAttributes() {
						// Copies the current value (stored setting or driver value) into the
						// escape for each adjustable attribute not already staged, so the escape
						// carries every adjustable attribute while user changes are kept. This
						// also sets the dirty flags, so IsDirty becomes true whenever any
						// attribute is adjustable.
						if(ThisIDVDMaxSourceAttributes.IsAdjustable(DVDMaxSourceAttribute.PreserveAspectRatio) && !mPreserveAspectDirty)
							ThisIDVDMaxSourceAttributes.PreserveAspectRatio = ThisIDVDMaxSourceAttributes.PreserveAspectRatio;
						if(ThisIDVDMaxSourceAttributes.IsAdjustable(DVDMaxSourceAttribute.PreserveCropping) && !mPreserveCroppingDirty)
							ThisIDVDMaxSourceAttributes.PreserveCropping = ThisIDVDMaxSourceAttributes.PreserveCropping;
						if(ThisIDVDMaxSourceAttributes.IsAdjustable(DVDMaxSourceAttribute.SyncMethod) && !mSyncMethodDirty)
							ThisIDVDMaxSourceAttributes.SyncMethod = ThisIDVDMaxSourceAttributes.SyncMethod;
					}
				}
			}

			/// <summary>
			/// Holds only the factory method for destination attributes objects.
			/// </summary>
			private sealed class DestinationAttributes {
				private DestinationAttributes() {}

				public static IDVDMaxDestinationAttributes FromOutput(IDVDMaxImpl dvdMax, IOutput output) {
					return new IDVDMaxDestinationAttributesImpl(dvdMax, output);
				}

				private class IDVDMaxDestinationAttributesImpl : IDVDMaxDestinationAttributes, IAttributesApplier, IApplier, IAttributesUpdater {

					private IDVDMaxImpl mDVDMax;
					private IOutput mOutput;
					/// <summary>
					/// Built on the combination of all the feature's destinations, mirroring the
					/// source side.
					/// </summary>
					private Escapes.SetDVDMaxDestinationsAttributes mSetAttribs;

					public IDVDMaxDestinationAttributesImpl(IDVDMaxImpl dvdMax, IOutput output) {
						mDVDMax = dvdMax;
						mOutput = output;
						mSetAttribs = new Escapes.SetDVDMaxDestinationsAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, Feature.OutputCombination.FromOutputs(mDVDMax.mFeature.Destinations));
					}

					// ATTRIBUTES SUPPORT

					DVDMaxDestinationAttribute[] IDVDMaxDestinationAttributes.Supported {
						get {
							Escapes.FindFeatureDestinationSupportedAttributes ff = new Escapes.FindFeatureDestinationSupportedAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, Feature.OutputCombination.FromOutputs(mDVDMax.mFeature.Destinations));
							
							ArrayList al = new ArrayList();
							
							// Bit 1 maps to AspectRatio, bit 2 to VideoRunning.
							// Bit 1 is also checked in AppliedAttributes in Apply.
							if((ff.SupportedAttributes & 1) == 1)
								al.Add(DVDMaxDestinationAttribute.AspectRatio);
							// VideoRunning can only appear as supported: Adjustable checks mask 1
							// alone, and the property has no setter.
							if((ff.SupportedAttributes & 2) == 2)
								al.Add(DVDMaxDestinationAttribute.VideoRunning);

							return (DVDMaxDestinationAttribute[])al.ToArray(typeof(DVDMaxDestinationAttribute));
						}
					}

					DVDMaxDestinationAttribute[] IDVDMaxDestinationAttributes.Adjustable {
						get {
							Escapes.FindFeatureDestinationsAdjustableAttributes ff = new Escapes.FindFeatureDestinationsAdjustableAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, Feature.OutputCombination.FromOutputs(mDVDMax.mFeature.Destinations));
							
							ArrayList al = new ArrayList();
							
							// Mask 1 gives AspectRatio; no other bit is mapped here.
							if((ff.AdjustableAttributes & 1) == 1)
								al.Add(DVDMaxDestinationAttribute.AspectRatio);

							return (DVDMaxDestinationAttribute[])al.ToArray(typeof(DVDMaxDestinationAttribute));
						}
					}

					bool IDVDMaxDestinationAttributes.IsSupported(DVDMaxDestinationAttribute attrib) {
						foreach(DVDMaxDestinationAttribute supported in ThisIDVDMaxDestinationAttributes.Supported)
							if(supported == attrib)
								return true;
						return false;
					}
					
					bool IDVDMaxDestinationAttributes.IsAdjustable(DVDMaxDestinationAttribute attrib) {
						foreach(DVDMaxDestinationAttribute adjustable in ThisIDVDMaxDestinationAttributes.Adjustable)
							if(adjustable == attrib)
								return true;
						return false;
					}
					bool mAspectRatioDirty = false;
					DVDMaxAspectRatio mNewAspectRatio = DVDMaxAspectRatio.Aspect4x3;
					DVDMaxAspectRatio IDVDMaxDestinationAttributes.AspectRatio {
						get {
							// Support check, then the stored user setting, then the driver's value
							// for this destination output.
							if(!ThisIDVDMaxDestinationAttributes.IsSupported(DVDMaxDestinationAttribute.AspectRatio)) throw new InvalidOperationException("AspectRatio not supported");
							ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
							object featureInst = new Feature.FeatureInstance(mDVDMax.mFeature);
							object o = settingsEditor.GetSettingEx("Feature.DVDMax.AspectRatio", featureInst);
							if(o != null)
								return (DVDMaxAspectRatio)o;
							Escapes.GetDVDMaxDestinationAttributes ds = new Escapes.GetDVDMaxDestinationAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, mOutput.Index);
							return (DVDMaxAspectRatio)ds.AspectRatio;
						}
						set {
							if(!ThisIDVDMaxDestinationAttributes.IsAdjustable(DVDMaxDestinationAttribute.AspectRatio)) throw new InvalidOperationException("AspectRatio not adjustable");
							// Staged only; the escape, the stored-copy field and the dirty flag
							// change together.
							mSetAttribs.AspectRatio = (int)value;
							mNewAspectRatio = value;
							mAspectRatioDirty = true;
						}
					}

					/// <summary>
					/// Always read live from the driver and never from settings; any nonzero driver
					/// value means true.
					/// </summary>
					bool IDVDMaxDestinationAttributes.VideoRunning {
						get {
							if(!ThisIDVDMaxDestinationAttributes.IsSupported(DVDMaxDestinationAttribute.VideoRunning)) throw new InvalidOperationException("VideoRunning not supported");
							Escapes.GetDVDMaxDestinationAttributes ds = new Escapes.GetDVDMaxDestinationAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, mOutput.Index);
							return ds.VideoRunning != 0;
						}
					}

					bool IDVDMaxDestinationAttributes.OnTop {
						get {
							// Reads the feature stack for this destination output. OnTop is true
							// only when this feature's handle sits at index 0; a handle missing
							// from the stack gives IndexOf -1, so false.
							Escapes.GetFeatureDestinationStack feStack = new Escapes.GetFeatureDestinationStack(mDVDMax.mFeature.Adapter.SafeDisplay.Name, mOutput.Index);
							ArrayList features = feStack.Features;
							
							return (features.IndexOf(mDVDMax.mFeature.Handle) == 0);
						}
						set {
							// Only true is accepted. Unlike the staged attributes, this acts at
							// once, for the feature's whole destination combination.
							if(!value)
								throw new InvalidOperationException("Can't set thje OnTop property to false");
							
							Escapes.BringFeatureToTop bft = new Escapes.BringFeatureToTop(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, Feature.OutputCombination.FromOutputs(mDVDMax.mFeature.Destinations));
							
							// Succeeds only if the driver reports exactly the requested
							// combination brought to top; anything less throws.
							if(bft.DestinationsBroughtToTop != Feature.OutputCombination.FromOutputs(mDVDMax.mFeature.Destinations))
								throw new ApplicationException("Bringing feature to the top of the feature stack failed.");
						}
					}

					// Interfaces IApplier
					
					bool IApplier.IsDirty {
						get {
							// Only AspectRatio can be set on a destination, so it is the only
							// dirty flag.
							return mAspectRatioDirty;
						}
					}

					bool IApplier.Test(out ICompletionTask[] tasks) {
						bool success = false;

						// Sends the staged values without clearing the dirty flag or storing
						// settings.
						success = mSetAttribs.Test();

						tasks = CompletionTask.FromDriverData(mDVDMax.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);

						return success;
					}

					bool IApplier.Apply(out ICompletionTask[] tasks) {
						bool success = false;
						
						// The dirty flag is cleared whatever the result; the setting is stored
						// only when the driver reports mask 1 in AppliedAttributes.
						success = mSetAttribs.Apply();
						
						tasks = CompletionTask.FromDriverData(mDVDMax.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);

						mAspectRatioDirty = false;

						ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
						object featureInst = new Feature.FeatureInstance(mDVDMax.mFeature);
						if((mSetAttribs.AppliedAttributes & 1) == 1) {
							settingsEditor.SetSettingEx("Feature.DVDMax.AspectRatio", featureInst, mNewAspectRatio);
						}

						return success;
					}

					void IApplier.Reset() {
						mAspectRatioDirty = false;
						// A fresh escape for the destination combination discards the staged
						// aspect ratio.
						mSetAttribs = new Escapes.SetDVDMaxDestinationsAttributes(mDVDMax.mFeature.Adapter.SafeDisplay.Name, (uint)mDVDMax.mFeature.Handle, Feature.OutputCombination.FromOutputs(mDVDMax.mFeature.Destinations));
					}

					void IAttributesUpdater.UpdateAttributes() {
						// Copies the current aspect ratio into the escape when it is adjustable
						// and unstaged, which also marks this object dirty.
						if(ThisIDVDMaxDestinationAttributes.IsAdjustable(DVDMaxDestinationAttribute.AspectRatio) && !mAspectRatioDirty)
							ThisIDVDMaxDestinationAttributes.AspectRatio = ThisIDVDMaxDestinationAttributes.AspectRatio;
					}

					/// <summary>
					/// Cast helper so explicit interface members can be called on this object.
					/// </summary>
					private IDVDMaxDestinationAttributes ThisIDVDMaxDestinationAttributes {
						get {
							return this;
						}
					}
				}
			}
		}
	}
}
