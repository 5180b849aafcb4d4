using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Runtime.Remoting.Lifetime;

namespace Matrox.PowerDesk.Features
{
	//The Feature type, represent an internal pointer to an installed feature
	//driver, this type is the base type that allow the direct manipulation
	//of installed feature drivers
	internal class Feature
	{
		static Feature()
		{
            // Subscribes on first use of Feature, so display change checks begin only once this
            // type has been touched.
            CustomSystemEvents.DisplayChanged +=
                new EventHandler(Features.FeatureUpdater.DisplayChanged);
		}

        /// <summary>
        /// Determine if the specified feature type is supported on any 
        /// powerdesk compatible adapter or not.
        /// </summary>
        /// <param name="type">The type to test.</param>
        /// <returns>True if the feature type is supported, false otherwise.</returns>
        public static bool IsSupported(FeatureType type)
        {
            // Returns false when there are no compatible adapters.
            foreach(Devices.IPowerDeskCompatibleAdapter adapter in Devices.PowerDeskCompatibleAdapter.All)
            {
                if (IsSupported(type, adapter))
                    return true;
            }

            return false;
        }

		/// <summary>
		/// Determine if the specified feature type is supported on the given adapter or not.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <param name="adapter">The adapter on which to search for the support.</param>
		/// <returns>True if the feature type is supported, false otherwise.</returns>
		public static bool IsSupported(FeatureType type, Devices.IPowerDeskCompatibleAdapter adapter)
		{
			if (adapter == null)
				throw new ArgumentNullException("adapter");

			// Asks the driver through an escape on the adapter's display name. The enum value is
			// passed as a raw int, so FeatureType values must match the driver's codes.
			Escapes.GetFeatureSupport gfs = new Matrox.PowerDesk.Escapes.GetFeatureSupport(
				adapter.SafeDisplay.Name, (int)type);

			return gfs.Supported;
		}

		/// <summary>
		/// Determine if the specified feature type is supported on the given adapter or not.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <param name="setup">The setup to test the feature with.</param>
		/// <param name="adapter">The adapter on which to search for the support.</param>
		/// <returns>True if the feature type is supported, false otherwise.</returns>
		public static bool IsSupported(FeatureType type, Escapes.DisplaySetup setup, Devices.IPowerDeskCompatibleAdapter adapter)
		{
			if (adapter == null)
				throw new ArgumentNullException("adapter");

			Escapes.GetFeatureSupport gfs = new Matrox.PowerDesk.Escapes.GetFeatureSupport(
				adapter.SafeDisplay.Name, (int)type, setup);

			return gfs.Supported;
		}

        /// <summary>
        /// Determine if the specified feature type is available on any 
        /// powerdesk compatible adapter or not.
        /// </summary>
        /// <param name="type">The type to test.</param>
        /// <returns>True if the feature type is available, false otherwise.</returns>
        public static bool IsAvailable(FeatureType type)
        {
            foreach(Devices.IPowerDeskCompatibleAdapter adapter in Devices.PowerDeskCompatibleAdapter.All)
            {
                if (IsAvailable(type, adapter))
                    return true;
            }

            return false;
        }

		/// <summary>
		/// Determine if the specified feature type is available on the given adapter or not.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <param name="adapter">The adapter on which to search for the support.</param>
		/// <returns>True if the feature type is available, false otherwise.</returns>
		public static bool IsAvailable(FeatureType type, Devices.IPowerDeskCompatibleAdapter adapter)
		{
            // Availability is currently the same as support. Callers such as FeatureUpdater still
            // test the two separately, so the Availability branch there cannot be reached until
            // this changes.
            if (IsSupported(type, adapter))
                return true;
            else
                return false;
		}

        /// <summary>
        /// Return all supported source combination from all powerdesk compatible
        /// adapters.
        /// </summary>
        /// <param name="type">The feature on which to operate.</param>
        /// <returns>The list of all supported source combinations.</returns>
        public static Devices.IOutput[][] GetAllSupportedSourceCombinations(FeatureType type)
        {
            ArrayList outputs = new ArrayList();

            foreach(Devices.IPowerDeskCompatibleAdapter adapter in Devices.PowerDeskCompatibleAdapter.All)
            {
                outputs.AddRange(GetAllSupportedSourceCombinations(type, adapter));
            }

            return (Devices.IOutput[][])outputs.ToArray(typeof(Devices.IOutput[]));
        }

		/// <summary>
		/// Return all supported source combination for the specified adapter.
		/// </summary>
		/// <param name="type">The feature on which to operate.</param>
		/// <param name="adapter">The adapter.</param>
		/// <returns>The list of all supported source combinations.</returns>
		public static Devices.IOutput[][] GetAllSupportedSourceCombinations(FeatureType type, Devices.IPowerDeskCompatibleAdapter adapter)
		{
			if (adapter == null)
				throw new ArgumentNullException("adapter");

			Escapes.GetFeatureSupportedSources gfss = new Matrox.PowerDesk.Escapes.GetFeatureSupportedSources(
				adapter.SafeDisplay.Name, (int)type);

            // Each entry is a bit mask of output indexes. Bit n stands for output n, so a value of
            // 5 (binary 101) means outputs 0 and 2.
            int[] outputIndexes = (int[])gfss.SourcesCombinations.ToArray(typeof(int));

            ArrayList outputs = new ArrayList();
            foreach(int outputIndex in outputIndexes)
            {
                outputs.Add(OutputCombination.FromIndexFlags(adapter, outputIndex));
            }
        
            return (Devices.IOutput[][])outputs.ToArray(typeof(Devices.IOutput[]));
		}

        /// <summary>
        /// Return true if the sources are valid, false otherwise.
        /// </summary>
        /// <param name="type">Feature on which to operate.</param>
        /// <param name="adapter">The adapter which will act as source.</param>
        /// <param name="sources">The array of output to test if valid source.</param>
        /// <returns>True if the sources are valid, false otherwise.</returns>
        public static bool IsSourceCombinationValid(FeatureType type,
                                                    Devices.IPowerDeskCompatibleAdapter adapter,
                                                    Devices.IOutput[] sources)
        {
            // Compares against every supported combination, so order matters only in whatever way
            // ArrayAlgos.Equals treats it. OutputCombination.FromIndexFlags yields outputs in
            // ascending index order.
            foreach (Devices.IOutput[] cadidateSources in GetAllSupportedSourceCombinations(type, adapter))
            {
                if (ArrayAlgos.Equals(cadidateSources, sources))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Return all supported destination combination from the combination of
        /// source output provided.
        /// </summary>
        /// <param name="type">The type on which to operate.</param>
        /// <param name="adapter">The adapter to which the sources output belongs.</param>
        /// <param name="sources">The output sources.</param>
        /// <returns>All destination combination for the sources.</returns>
        public static Devices.IOutput[][] GetAllSupportedDestinationCombinations(
            FeatureType type, Devices.IPowerDeskCompatibleAdapter adapter, Devices.IOutput[] sources)
        {
            if (adapter == null)
                throw new ArgumentNullException("adapter");

            if (sources == null)
                throw new ArgumentNullException("sources");

            // The sources are validated before querying destinations, so an invalid source set
            // throws instead of returning an empty list. This also means every destination check
            // costs two extra driver queries.
            if (!IsSourceCombinationValid(type, adapter, sources))
                throw new ArgumentException("Source combination not valid");

            ArrayList outputs = new ArrayList();
            Escapes.GetFeatureSupportedDestinations gfsd =
                new Escapes.GetFeatureSupportedDestinations(
                adapter.SafeDisplay.Name, (int)type, unchecked((uint)OutputCombination.FromOutputs(sources)));

            foreach(int destinationIndex in gfsd.DestinationsCombinations)
            {
                outputs.Add(OutputCombination.FromIndexFlags(adapter, destinationIndex));
            }

            return (Devices.IOutput[][])outputs.ToArray(typeof(Devices.IOutput[]));
        }

        /// <summary>
        /// Return true if the destinations are valid, false otherwise.
        /// </summary>
        /// <param name="type">Feature on which to operate.</param>
        /// <param name="adapter">The adapter on which the destinations will be.</param>
        /// <param name="destinations">The array of output to test if valid.</param>
        /// <returns>True if the sources are valid, false otherwise.</returns>
        public static bool IsDestinationCombinationValid(FeatureType type,
                                                        Devices.IPowerDeskCompatibleAdapter adapter,
                                                        Devices.IOutput[] sources,
                                                        Devices.IOutput[] destinations)
        {
            // Throws an ArgumentException when the sources are invalid, rather than returning
            // false.
            foreach (Devices.IOutput[] candidateDestinations
                        in GetAllSupportedDestinationCombinations(type, adapter, sources))
            {
                if (ArrayAlgos.Equals(candidateDestinations, destinations))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Return all feature instances present on all powerdesk complatible adapters.
        /// </summary>
        /// <param name="type">The type for which to search.</param>
        /// <returns>The list of all feature instances.</returns>
        public static IFeature[] GetAllInstances(FeatureType type)
        {   
            ArrayList features = new ArrayList();

            foreach (Devices.IPowerDeskCompatibleAdapter adapter in Devices.PowerDeskCompatibleAdapter.All)
            {
                IFeature[] featuresOnAdapter = GetAllInstances(type, adapter);
                features.AddRange(featuresOnAdapter);
            }

            return (IFeature[])features.ToArray(typeof(IFeature));
        }

        /// <summary>
        /// Return all feature instances present on the provided adapter.
        /// </summary>
        /// <param name="type">The type for which to search.</param>
        /// <param name="adapter">The adapter on which to search for instance.</param>
        /// <returns>The list of all feature instances on the adapter.</returns>
        public static IFeature[] GetAllInstances(FeatureType type, Devices.IPowerDeskCompatibleAdapter adapter)
        {   
            if (adapter == null)
                throw new ArgumentNullException("adapter");

            ArrayList features = new ArrayList();

            Escapes.GetFeatureInstanceHandles gfih = new Escapes.GetFeatureInstanceHandles(
                adapter.SafeDisplay.Name);

            int handle;
            Escapes.GetFeatureInfo gfi;
            // Each handle costs one more driver query to read its type. Handles of other feature
            // types are skipped.
            foreach (uint curHandle in (uint[])gfih.FeatureHandles)
            {
                // Handles travel as uint to the driver but are stored as int. The unchecked cast
                // keeps the bit pattern, so values above int.MaxValue become negative.
                handle = unchecked((int)curHandle);
                gfi = new Escapes.GetFeatureInfo(adapter.SafeDisplay.Name, curHandle);
                if (gfi.FeatureType == (int)type)
                {
                    features.Add(new IFeatureImpl(adapter, handle));
                }
            }
            return (IFeature[])features.ToArray(typeof(IFeature));
        }

        /// <summary>
        /// Return all feature instances present on all powerdesk compatible adapters.
        /// </summary>
        /// <returns>The list of features instances.</returns>
        public static IFeature[] GetAllInstances()
        {   
            ArrayList features = new ArrayList();

            foreach (Devices.IPowerDeskCompatibleAdapter adapter in Devices.PowerDeskCompatibleAdapter.All)
            {
                IFeature[] featuresOnAdapter = GetAllInstances(adapter);
                features.AddRange(featuresOnAdapter);
            }

            return (IFeature[])features.ToArray(typeof(IFeature));
        }

        /// <summary>
        /// Return all feature instances present on the provided adapter.
        /// </summary>
        /// <param name="adapter">The adapter on which to search for instance.</param>
        /// <returns>The list of features instances.</returns>
        public static IFeature[] GetAllInstances(Devices.IPowerDeskCompatibleAdapter adapter)
        {   
            if (adapter == null)
                throw new ArgumentNullException("adapter");

            ArrayList features = new ArrayList();

            Escapes.GetFeatureInstanceHandles gfih = new Escapes.GetFeatureInstanceHandles(
                adapter.SafeDisplay.Name);

            int handle;
            foreach (uint curHandle in (uint[])gfih.FeatureHandles)
            {
                Escapes.GetFeatureInfo gfi = new Escapes.GetFeatureInfo(
                    adapter.SafeDisplay.Name, curHandle);

                handle = unchecked((int)curHandle);
                // Each IFeatureImpl constructor queries the driver again. It throws when a handle
                // has become invalid between the enumeration and this call.
                features.Add(new IFeatureImpl(adapter, handle));
            }
            return (IFeature[])features.ToArray(typeof(IFeature));
        }

        /// <summary>
        /// Return all active feature instances present on all powerdesk compatible adapters.
        /// </summary>
        /// <param name="type">The type for which to search.</param>
        /// <returns>The list of all active feature instances.</returns>
        public static IFeature[] GetAllActiveInstances(FeatureType type)
        {
            ArrayList features = new ArrayList();

            foreach(IFeature feature in GetAllInstances(type))
            {
                // Active queries the driver for every instance, so this costs one escape call per
                // feature.
                if (feature.Active)
                    features.Add(feature);
            }

            return (IFeature[])features.ToArray(typeof(IFeature));
        }

        /// <summary>
        /// Return all active feature instances present on the provided adapter.
        /// </summary>
        /// <param name="type">The type for which to search.</param>
        /// <param name="adapter">The adapter.</param>
        /// <returns>The list of all active feature instances from an adapter.</returns>
        public static IFeature[] GetAllActiveInstances(FeatureType type,
            Devices.IPowerDeskCompatibleAdapter adapter)
        {
            ArrayList features = new ArrayList();

            foreach(IFeature feature in GetAllInstances(type, adapter))
            {
                if (feature.Active)
                    features.Add(feature);
            }

            return (IFeature[])features.ToArray(typeof(IFeature));
        }

        public static IFeature FromOutputs(FeatureType type, Devices.IPowerDeskCompatibleAdapter adapter, 
                                            Devices.IOutput[] sources, Devices.IOutput[] destinations)
        {
            // Creates a new driver handle every time. Calling this twice for the same outputs
            // yields two distinct instances.
            return new IFeatureImpl(type, adapter, sources, destinations);
        }

		/// <summary>
		/// Construct an arbitrary feature.
		/// </summary>
        /// <param name="adapter">The adapter.</param>
		/// <param name="handle">Specifies the feature handle.</param>
		/// <returns>A Feature.</returns>
		public static IFeature FromHandle(Devices.IPowerDeskCompatibleAdapter adapter, int handle)
		{
			return new IFeatureImpl(adapter, handle);
		}

        internal static void OnFeatureChange(IFeature feature, object sender, FeatureChanges changes)
        {
            // Listeners are keyed by the feature object. Lookup therefore depends on IFeatureImpl
            // equality, which compares handles only.
            Notifications.Notify("Notification.Feature.Change", feature, new object[] { sender, changes });
        }

        public static void AttachFeatureChangeNotification(IFeature feature, FeatureChangeHandler handler)
        {
            Notifications.Add("Notification.Feature.Change", feature, handler);
        }

        public static void DetachFeatureChangeNotification(IFeature feature, FeatureChangeHandler handler)
        {
            Notifications.Remove("Notification.Feature.Change", feature, handler);
        }
	
		//****************************************************************************
		// Features.Feature.IFeatureImpl
		//****************************************************************************
		private class IFeatureImpl : IFeature, IApplicable
		{
			public IFeatureImpl(Devices.IPowerDeskCompatibleAdapter adapter, int handle)
			{
				if (adapter == null)
					throw new ArgumentNullException("adapter");

				Escapes.GetFeatureInfo gfi = new Matrox.PowerDesk.Escapes.GetFeatureInfo(
					adapter.SafeDisplay.Name, unchecked((uint)handle));

				// Throws before any field is set, so no instance exists for a handle the driver
				// rejects.
				if (!gfi.HandleValid)
					throw new System.ArgumentException("Invalid feature handle", "handle");

				mAdapter = adapter;
				mType = (FeatureType)gfi.FeatureType;
				mHandle = handle;
				// Sources and destinations are captured once here and are not refreshed from the
				// driver afterwards.
				mSources = OutputCombination.FromIndexFlags(adapter, gfi.Sources);
				mDestinations = OutputCombination.FromIndexFlags(adapter, gfi.Destinations);
			}

            public IFeatureImpl(FeatureType type, Devices.IPowerDeskCompatibleAdapter adapter, 
                                Devices.IOutput[] sources, Devices.IOutput[] destinations)
            {
                // Validation runs before any state is stored and before the driver creates a
                // handle. A null adapter or null sources fails inside this check.
                if (!IsDestinationCombinationValid(type, adapter, sources, destinations))
                    throw new ArgumentException("Invalid destinations");

                mAdapter = adapter;
                mType = type;
                // Stores copies so that later changes to the caller's arrays cannot alter the
                // stored outputs.
                mSources = (Devices.IOutput[])sources.Clone();
                mDestinations = (Devices.IOutput[])destinations.Clone();

                Escapes.CreateFeatureHandle cfh = new Matrox.PowerDesk.Escapes.CreateFeatureHandle(
                    adapter.SafeDisplay.Name, (int)type, 
                    OutputCombination.FromOutputs(sources),
                    OutputCombination.FromOutputs(destinations));

                if (!cfh.HandleValid)
                    throw new System.ApplicationException("Unable to create feature handle");
                
                mHandle = unchecked((int)cfh.FeatureHandle);
            }

            public override bool Equals(object src)
            {
                if (src == null || !(src is IFeatureImpl))
                    return false;

                IFeatureImpl other = (IFeatureImpl)src;
                // Two wrappers of the same driver handle are equal even if their adapters or
                // cached outputs differ.
                return (this.mHandle == other.mHandle);
            }

            public override int GetHashCode()
            {
                return mHandle.GetHashCode();
            }

			#region IFeature
			FeatureType IFeature.Type
			{
				get	{ return mType;	}
			}

            int IFeature.Handle
            {
                get { return mHandle; }
            }

			bool IFeature.Active
			{
				get
				{
					// Reads the live driver state each time. Only the setter is deferred.
					Escapes.GetFeatureInfo gfi = 
						new Matrox.PowerDesk.Escapes.GetFeatureInfo(mAdapter.SafeDisplay.Name, unchecked((uint)mHandle));
					return gfi.FeatureEnabled;
				}

				set
				{
					// Only records the requested state. The driver changes only when the state
					// applier runs Apply.
					mActivate = value;
					mDirtyState = true;
				}
			}

			Devices.IPowerDeskCompatibleAdapter IFeature.Adapter
			{
				get { return mAdapter; }
			}

			Devices.IOutput[] IFeature.Sources
			{
				get { return mSources; }

				set	
				{
					// Throws on null. The new outputs remain pending until the attributes applier
					// runs.
					mNewSources = (Devices.IOutput[])value.Clone();
					mDirtyAttributes = true;
				}
			}

			Devices.IOutput[] IFeature.Destinations
			{
				get	{ return mDestinations; }

				set	
				{
					mNewDestinations = (Devices.IOutput[])value.Clone();
					mDirtyAttributes = true;
				}
			}

			IApplicable IFeature.GetIApplicable(IAttributesUpdater[] updaters)
			{
				// Updaters are stored on the feature, and each call replaces the previous set.
				// They run only when a test enables an inactive feature.
				mUpdaters = updaters;
				return this;
			}
			#endregion

            private class InternalStateApplier : System.MarshalByRefObject, IStateApplier
			{
				public InternalStateApplier(IFeatureImpl feature)
				{
					mFeature = feature;
				}

				#region IApplier
				bool IApplier.IsDirty
				{
					get { return mFeature.mDirtyState; }
				}

				bool IApplier.Test(out ICompletionTask[] tasks)
				{
					bool success = false;

					// Every branch compares the requested state with the live state. When they
					// match, no escape is sent and the result is success with no tasks.
					if (mFeature.mActivate)
					{
						if (((IFeature)mFeature).Active)
						{
							success = true;
							tasks = new ICompletionTask[0];
						}
						else
						{
							if (mFeature.mUpdaters != null)
							{
								// The attribute updaters run during Test only, not during Apply,
								// so any driver state they need must already be in place before
								// the test.
								foreach(IAttributesUpdater updater in mFeature.mUpdaters)
									updater.UpdateAttributes();
							}

							Escapes.SetFeatureActivatedState sfas = 
								new Matrox.PowerDesk.Escapes.SetFeatureActivatedState(
								mFeature.mAdapter.SafeDisplay.Name, unchecked((uint)mFeature.mHandle));

							sfas.FeatureState = true;

							success = sfas.Test();
							tasks = CompletionTask.FromDriverData(
								mFeature.mAdapter.SafeDisplay,
								(Escapes.gcDrvCompletionTask[])sfas.CompletionTasks.ToArray(
								typeof(Escapes.gcDrvCompletionTask)));
						}
					}
					else
					{
						if (((IFeature)mFeature).Active)
						{
							Escapes.SetFeatureActivatedState sfas =
								new Matrox.PowerDesk.Escapes.SetFeatureActivatedState(
								mFeature.mAdapter.SafeDisplay.Name, unchecked((uint)mFeature.mHandle));

							sfas.FeatureState = false;

							success = sfas.Test();
							tasks = CompletionTask.FromDriverData(
								mFeature.mAdapter.SafeDisplay,
								(Escapes.gcDrvCompletionTask[])sfas.CompletionTasks.ToArray(
								typeof(Escapes.gcDrvCompletionTask)));
						}
						else
						{
							success = true;
							tasks = new ICompletionTask[0];
						}
					}

					return success;
				}

				bool IApplier.Apply(out ICompletionTask[] tasks)
				{
					bool success = false;

					if (mFeature.mActivate)
					{
						if (((IFeature)mFeature).Active)
						{
							success = true;
							tasks = new ICompletionTask[0];
						}
						else
						{
							Escapes.SetFeatureActivatedState sfas =
								new Matrox.PowerDesk.Escapes.SetFeatureActivatedState(
								mFeature.mAdapter.SafeDisplay.Name, unchecked((uint)mFeature.mHandle));

							sfas.FeatureState = true;

							success = sfas.Apply();
							tasks = CompletionTask.FromDriverData(
								mFeature.mAdapter.SafeDisplay,
								(Escapes.gcDrvCompletionTask[])sfas.CompletionTasks.ToArray(
								typeof(Escapes.gcDrvCompletionTask)));
						}
					}
					else
					{
						if (((IFeature)mFeature).Active)
						{
							Escapes.SetFeatureActivatedState sfas = 
								new Matrox.PowerDesk.Escapes.SetFeatureActivatedState(
								mFeature.mAdapter.SafeDisplay.Name, unchecked((uint)mFeature.mHandle));

							sfas.FeatureState = false;

							success = sfas.Apply();
							tasks = CompletionTask.FromDriverData(
								mFeature.mAdapter.SafeDisplay,
								(Escapes.gcDrvCompletionTask[])sfas.CompletionTasks.ToArray(
								typeof(Escapes.gcDrvCompletionTask)));
						}
						else
						{
							success = true;
							tasks = new ICompletionTask[0];
						}
					}

					// The dirty flag is cleared whatever the outcome, so a failed apply is not
					// retried unless Active is set again.
					mFeature.mDirtyState = false;

					return success;
				}

				void IApplier.Reset()
				{
					mFeature.mDirtyState = false;
				}
				#endregion

				#region IStateApplier
				bool IStateApplier.State
				{
					get	{ return mFeature.mActivate; }
				}
				#endregion

				private IFeatureImpl mFeature;
			}

            private class InternalAttributesApplier : System.MarshalByRefObject, IAttributesApplier
			{
				public InternalAttributesApplier(IFeatureImpl feature)
				{
					mFeature = feature;
				}
	
				#region IApplier
				bool IApplier.IsDirty
				{
					get	{ return mFeature.mDirtyAttributes; }	
				}

				bool IApplier.Test(out ICompletionTask[] tasks)
				{
					bool success = false;

					Devices.IOutput[] srcs;
					if (mFeature.mNewSources != null)
						srcs = mFeature.mNewSources;
					else
						srcs = mFeature.mSources;

					Devices.IOutput[] dsts;
					if (mFeature.mNewDestinations != null)
						dsts = mFeature.mNewDestinations;
					else
						dsts = mFeature.mDestinations;

					Escapes.UpdateFeatureOutputs ufo = new Matrox.PowerDesk.Escapes.UpdateFeatureOutputs(
						mFeature.mAdapter.SafeDisplay.Name, unchecked((uint)mFeature.mHandle),
						OutputCombination.FromOutputs(srcs), 
                        OutputCombination.FromOutputs(dsts));

					// Test only checks the pending outputs; they are committed by Apply.
					success = ufo.Test();
					tasks = CompletionTask.FromDriverData(
						mFeature.mAdapter.SafeDisplay,
						(Escapes.gcDrvCompletionTask[])ufo.CompletionTasks.ToArray(
						typeof(Escapes.gcDrvCompletionTask)));

					return success;
				}

				bool IApplier.Apply(out ICompletionTask[] tasks)
				{
					bool success = false;

					Devices.IOutput[] srcs;
					if (mFeature.mNewSources != null)
						srcs = mFeature.mNewSources;
					else
						srcs = mFeature.mSources;

					Devices.IOutput[] dsts;
					if (mFeature.mNewDestinations != null)
						dsts = mFeature.mNewDestinations;
					else
						dsts = mFeature.mDestinations;

					Escapes.UpdateFeatureOutputs ufo = new Matrox.PowerDesk.Escapes.UpdateFeatureOutputs(
						mFeature.mAdapter.SafeDisplay.Name, unchecked((uint)mFeature.mHandle),
						OutputCombination.FromOutputs(srcs), 
                        OutputCombination.FromOutputs(dsts));

					success = ufo.Apply();
					tasks = CompletionTask.FromDriverData(
						mFeature.mAdapter.SafeDisplay,
						(Escapes.gcDrvCompletionTask[])ufo.CompletionTasks.ToArray(
						typeof(Escapes.gcDrvCompletionTask)));

					// The flag is cleared whatever the result, so the same pending outputs are not
					// reapplied automatically.
					mFeature.mDirtyAttributes = false;

					if (success)
					{
						mFeature.mSources = srcs;
						mFeature.mNewSources = null;
						mFeature.mDestinations = dsts;
						mFeature.mNewDestinations = null;
					}

					return success;
				}

				/// <summary>
				/// Discards the pending outputs and leaves the committed ones unchanged.
				/// </summary>
				void IApplier.Reset()
				{
					mFeature.mDirtyAttributes = false;
					mFeature.mNewSources = null;
					mFeature.mNewDestinations = null;
				}
				#endregion

				private IFeatureImpl mFeature;
			}

			IStateApplier IApplicable.StateApplier
			{
				// Each access returns a new applier that shares this feature's flags. Separate
				// appliers therefore see the same dirty state.
				get { return new InternalStateApplier(this); }
			}

			IAttributesApplier[] IApplicable.AttributesAppliers
			{
				get 
				{
                    // A feature has exactly one attributes applier.
                    return new IAttributesApplier[] { new InternalAttributesApplier(this) };
				}
			}

			void IApplicable.OnCompletion(Object sender, bool stateApplied, 
				bool attributesApplied)
			{
			}

			private FeatureType mType = 0;

			private int mHandle = 0;

			private Devices.IPowerDeskCompatibleAdapter mAdapter = null;

			private Devices.IOutput[] mSources = null;

			private Devices.IOutput[] mDestinations = null;

			private bool mDirtyState = false;

			private bool mActivate = false;

			private bool mDirtyAttributes = false;

			private Devices.IOutput[] mNewSources = null;

			private Devices.IOutput[] mNewDestinations = null;

			private IAttributesUpdater[] mUpdaters = null;
		}

		//****************************************************************************
		// Features.Feature.OutputCombination
		//****************************************************************************
		internal sealed class OutputCombination
		{
			private OutputCombination()
			{}

			public static int FromOutputs(Devices.IOutput[] outputs)
			{
				int ret = 0;

				// Each output sets bit Index. For example, outputs 0 and 1 give 3. Duplicates
				// collapse into the same bit, and a null array throws.
				foreach(Devices.IOutput output in outputs)
					ret |= 1 << output.Index;

				return ret;
			}

			public static Devices.IOutput[] FromIndexFlags( Devices.IPowerDeskCompatibleAdapter adapter,
                                                            int iOutputFlags)
			{
                if (adapter == null)
                    throw new System.ArgumentNullException("adapter");

				ArrayList lst = new ArrayList();

				// Scans all 32 bits of an int. The shift is arithmetic, so a negative mask keeps a
				// 1 in the sign position. That bit is still tested only once, at i equal to 31.
				for(int i=0; i < Marshal.SizeOf(typeof(int))*8; i++)
				{
					if ((iOutputFlags & 0x1) != 0)
						lst.Add(Devices.Output.FromAdapter(adapter, i));

					iOutputFlags = iOutputFlags >> 1;
				}
				return (Devices.IOutput[])lst.ToArray(typeof(Devices.IOutput));
			}
		}

        //****************************************************************************
        // Features.Feature.FeatureInstance
        //****************************************************************************
        [Serializable]
        internal class FeatureInstance
        {   
            public FeatureInstance(Features.IFeature feature)
            {
                mType = feature.Type;
                mAdapter = feature.Adapter;
                // Stores references to the feature's arrays without copying them.
                mSources = feature.Sources;
                mDestinations = feature.Destinations;
            }

            public override bool Equals(object src)
            {
                if (src == null || !(src is FeatureInstance))
                    return false;

                FeatureInstance other = (FeatureInstance)src;

                // Any invalid adapter or output makes the instances unequal, even when an instance
                // is compared with itself.
                if (!mAdapter.Valid || !other.mAdapter.Valid)
                    return false;

                foreach(Devices.IOutput source in this.mSources)
                {
                    if (!source.Valid)
                        return false;
                }

                foreach(Devices.IOutput source in other.mSources)
                {
                    if (!source.Valid)
                        return false;
                }

                foreach(Devices.IOutput destination in this.mDestinations)
                {
                    if (!destination.Valid)
                        return false;
                }

                foreach(Devices.IOutput destination in other.mDestinations)
                {
                    if (!destination.Valid)
                        return false;
                }


                return (this.mType == other.mType &&
                        this.mAdapter.Equals(other.mAdapter) &&
                        ArrayAlgos.Equals(this.mSources, other.mSources) &&
                        ArrayAlgos.Equals(this.mDestinations, other.mDestinations));
            }

            public override int GetHashCode()
            {
                return (mType.GetHashCode()
                        + mAdapter.GetHashCode()
                        + mSources.Length.GetHashCode()
                        + mDestinations.Length.GetHashCode());
            }

            private FeatureType mType;
            private Devices.IPowerDeskCompatibleAdapter mAdapter;
            private Devices.IOutput[] mSources;
            private Devices.IOutput[] mDestinations;
        }
	}
}
