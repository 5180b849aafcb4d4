/*
 * Exposes the clone feature through static queries and a private IClone implementation, all built
 * on the generic Feature layer with FeatureType.Clone. Source combinations come back from Feature
 * as IOutput arrays and are rewrapped as IAttachedOutput arrays, while destination queries pass
 * through unchanged. Each ICloneImpl wraps one IFeature and lazily keeps one attributes object per
 * destination output. That object stages method and prescale values in a driver request, and the
 * same objects are handed to the feature's IApplicable as updaters and returned as attribute
 * appliers. After Apply, values the driver reports as applied are stored in user settings, and the
 * getters read those settings before asking the driver.
 */
namespace Matrox.PowerDesk.Features
{
    using System;
    using System.Collections;
    using Matrox.PowerDesk.Settings;
    using Matrox.PowerDesk.Devices;
    using Matrox.PowerDesk.Escapes;

    /// <summary>
    /// The clone is the fundamental feature of the PowerDesk multi-monitor technology.
    /// It is used to define which piece of the pysical desktop is displayed on
    /// each fisical display.
    /// This class provides a set of static methods that applie to all instance of
    /// the clone of a particular adapter. Methods that can be done on a particular
    /// instance of the clone are done through the <see cref="IClone"/> interface.
    /// </summary>
    public sealed class Clone
    {
        /// <summary>
        /// This object should not be instantiated since it has only static members.
        /// </summary>
        private Clone() {}
        
        /// <summary>
        /// Returns whether the clone feature is supported on all the PowerDesk compatible adapters.
        /// </summary>
        /// <returns>True if the clone is supported on all adapters, false otherwise.</returns>
        public static bool IsSupported()
        {
            // The answer comes from Feature.IsSupported for the clone type; this overload does no
            // adapter iteration of its own.
            return Feature.IsSupported(FeatureType.Clone);
        }

        /// <summary>
        /// Returns whether the clone feature is supported on the given adapter.
        /// </summary>
        /// <param name="adapter">The adapter to test.</param>
        /// <returns>True if the clone is supported on the given adapter, false otherwise.</returns>
        public static bool IsSupported(IPowerDeskCompatibleAdapter adapter)
        {
            return Feature.IsSupported(FeatureType.Clone, adapter);
        }

        /// <summary>
        /// Returns whether the clone feature is available on all the PowerDesk compatible adapters.
        /// </summary>
        /// <returns>True if the clone is available on all adapters, false otherwise.</returns>
        public static bool IsAvailable()
        {
            // Availability is asked separately from support, and both are answered by Feature for
            // the clone type, so this class keeps no state for either.
            return Feature.IsAvailable(FeatureType.Clone);
        }

        /// <summary>
        /// Returns whether the clone feature is available on the given adapter.
        /// </summary>
        /// <param name="adapter">The adapter to test.</param>
        /// <returns>True if the clone is available on the given adapter, false otherwise.</returns>
        public static bool IsAvailable(IPowerDeskCompatibleAdapter adapter)
        {
            return Feature.IsAvailable(FeatureType.Clone, adapter);
        }

        /// <summary>
        /// Returns the all the supported source combinations on all the compatible adapters.
        /// </summary>
        /// <returns>The supported source combinations.</returns>
        public static IAttachedOutput[][] GetAllSupportedSourceCombinations()
        {
            // Combinations from every adapter are merged into one flat list, so the result does
            // not say which adapter a combination came from.
            ArrayList combinations = new ArrayList();
            
            foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All)
            {
                // AddRange appends each inner IAttachedOutput[] as one element, so the list holds
                // arrays. For example, adapters with 2 and 3 combinations give 5 elements.
                combinations.AddRange(GetAllSupportedSourceCombinations(adapter));
            }
            
            // Typing ToArray with IAttachedOutput[] yields a jagged array; with no adapters the
            // outer array is empty.
            return (IAttachedOutput[][])combinations.ToArray(typeof(IAttachedOutput[]));
        }
        
        /// <summary>
        /// Gets all the supported source combinations of a particular adapter.
        /// </summary>
        /// <param name="adapter">The adapter on witch to test.</param>
        /// <returns>The supported source combinations.</returns>
        public static IAttachedOutput[][] GetAllSupportedSourceCombinations(IPowerDeskCompatibleAdapter adapter)
        {
            // Holds one IAttachedOutput[] per supported combination, built in the order Feature
            // returns them.
            ArrayList combinations = new ArrayList();
            
            // Feature returns raw IOutput arrays; each is rewrapped so callers get the same
            // IAttachedOutput form that IsSourceCombinationValid compares against.
            foreach (IOutput[] source_combination in Feature.GetAllSupportedSourceCombinations(FeatureType.Clone, adapter))
            {
                ArrayList outputs = new ArrayList();
                foreach (IOutput output in source_combination)
                {
                    // Outputs keep the order they had within the combination Feature returned.
                    outputs.Add(AttachedOutput.FromOutput(output));
                }

                // Typing the inner ToArray with IAttachedOutput makes each element a typed array
                // rather than object[], which the outer cast to IAttachedOutput[][] needs.
                combinations.Add((IAttachedOutput[])outputs.ToArray(typeof(IAttachedOutput)));
            }

            return (IAttachedOutput[][])combinations.ToArray(typeof(IAttachedOutput[]));
        }
        
        /// <summary>
        /// Returns all the supported destination combinations of a particular adapter.
        /// </summary>
        /// <param name="adapter">The adapter on which to test.</param>
        /// <param name="sources">The sources to test for.</param>
        /// <returns>The supported destination combinations.</returns>
        public static IOutput[][] GetAllSupportedDestinationCombinations(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources)
        {
            // Sources are passed as attached outputs, and the destination arrays are returned as
            // plain IOutput arrays without conversion.
            return Feature.GetAllSupportedDestinationCombinations(FeatureType.Clone, adapter, sources);
        }

        /// <summary>
        /// Indicates whether the given source combination is supported by the given adapter.
        /// </summary>
        /// <param name="adapter">The adapter to test on.</param>
        /// <param name="sources">The sources combination to test.</param>
        /// <returns>True if the source combination is supported, false otherwise.</returns>
        public static bool IsSourceCombinationValid(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources)
        {
            // Re-queries the adapter's combinations on every call and scans them in order; it
            // returns on the first match, and an adapter with no combinations gives false.
            foreach (IAttachedOutput[] supported_sources in GetAllSupportedSourceCombinations(adapter))
            {
                // Whether two combinations match is decided entirely by ArrayAlgos.Equals on the
                // two arrays.
                if (ArrayAlgos.Equals(supported_sources, sources))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Indicates whether the given destination combination is supported by the given adapter
        /// with the given sources.
        /// </summary>
        /// <param name="adapter">The adapter to test on.</param>
        /// <param name="sources">The sources combination to test.</param>
        /// <param name="destinations">The destination combination to test.</param>
        /// <returns>True if the destination combination is supported, false otherwise.</returns>
        public static bool IsDestinationCombinationValid(IPowerDeskCompatibleAdapter adapter,
                                                  IAttachedOutput[] sources, IOutput[] destinations)
        {
            // Unlike the source check, which scans the list itself, destination validity is
            // decided by Feature.
            return Feature.IsDestinationCombinationValid(FeatureType.Clone, adapter, sources, destinations);
        }

        /// <summary>
        /// Each call creates new wrappers, so destination attribute caches and staged changes are
        /// not shared between the results of separate calls.
        /// </summary>
        internal static IClone[] GetAllActiveInstances()
        {
            ArrayList clones = new ArrayList();

            // Each IFeature goes through the ICloneImpl constructor, which throws
            // ArgumentException if its Type is not Clone.
            foreach (IFeature feature in Feature.GetAllActiveInstances(FeatureType.Clone))
            {
                clones.Add(new ICloneImpl(feature));
            }

            return (IClone[])clones.ToArray(typeof(IClone));
        }

        /// <summary>
        /// Same wrapping as the overload above, limited to the clone features Feature reports as
        /// active on this adapter.
        /// </summary>
        internal static IClone[] GetAllActiveInstances(IPowerDeskCompatibleAdapter adapter)
        {
            ArrayList clones = new ArrayList();

            foreach (IFeature feature in Feature.GetAllActiveInstances(FeatureType.Clone, adapter))
            {
                clones.Add(new ICloneImpl(feature));
            }

            return (IClone[])clones.ToArray(typeof(IClone));
        }

        /// <summary>
        /// Creates a wrapper around a clone feature built from explicit outputs; CloneDualHead uses
        /// this with outputs 0 and 1.
        /// </summary>
        internal static IClone FromOutputs(IPowerDeskCompatibleAdapter adapter,
                                           IAttachedOutput[] sources, IOutput[] destinations)
        {
            return new ICloneImpl(adapter, sources, destinations);
        }

        /// <summary>
        /// Adapts one IFeature to IClone, and implements IApplicable so the apply machinery gets
        /// both the feature's own state and any per-destination attribute changes.
        /// </summary>
        private class ICloneImpl : IClone, IApplicable
        {
            /// <summary>
            /// Active, Adapter, Sources and Destinations are all read from this feature on each
            /// access; the wrapper caches none of them.
            /// </summary>
            private IFeature mFeature;
            /// <summary>
            /// Maps a destination IOutput to its attributes object, created on first request; its
            /// values are what the IApplicable members pass on.
            /// </summary>
            private Hashtable mDestinationAttributes = new Hashtable();

            public ICloneImpl(IFeature feature)
            {
                // Both checks run before assignment, so a rejected feature never leaves a
                // half-built wrapper.
                if (feature == null)
                {
                    throw new ArgumentNullException("feature");
                }

                if (feature.Type != FeatureType.Clone)
                {
                    throw new ArgumentException("Not a clone feature");
                }
            
                mFeature = feature;
            }

            /// <summary>
            /// Does no argument checks of its own; what happens on bad outputs is left to
            /// Feature.FromOutputs.
            /// </summary>
            public ICloneImpl(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources, IOutput[] destinations)
            {
                mFeature = Feature.FromOutputs(FeatureType.Clone, adapter, sources, destinations);
            }

            bool IClone.Active
            {
                get
                {
                    return mFeature.Active;
                }
                set
                {
                    mFeature.Active = value;
                }
            }

            IPowerDeskCompatibleAdapter IClone.Adapter
            {
                get
                {
                    return mFeature.Adapter;
                }
            }

            IAttachedOutput[] IClone.Sources
            {
                get
                {
                    // Converts on every get, so each call returns a new array of new
                    // AttachedOutput wrappers.
                    ArrayList sources = new ArrayList();
                    
                    foreach (IOutput output in mFeature.Sources)
                    {
                        sources.Add(AttachedOutput.FromOutput(output));
                    }

                    return (IAttachedOutput[])sources.ToArray(typeof(IAttachedOutput));
                }
            }

            IOutput[] IClone.Destinations
            {
                get
                {
                    return mFeature.Destinations;
                }
            }

            /// <summary>
            /// Returns one cached attributes object per destination, so values set through it stay
            /// staged until Apply or Reset.
            /// </summary>
            ICloneDestinationAttributes IClone.GetDestinationAttributes(IOutput destination)
            {
                if (destination == null)
                {
                    throw new ArgumentNullException("destination");
                }

                // The Hashtable indexer gives null for a missing key, so the first call for an
                // output creates the object and later calls reuse it.
                if (mDestinationAttributes[destination] == null)
                {
                    // Any non-null output is accepted as a key; the output is not looked up in
                    // Destinations here.
                    mDestinationAttributes[destination] = DestinationAttributes.FromOutput(this, destination);
                }

                return (ICloneDestinationAttributes)mDestinationAttributes[destination];
            }

            ICloneMultipleDestinationsAttributes IClone.GetMultipleDestinationsAttributes(IOutput[] destinations)
            {
                return null;
            }

            /// <summary>
            /// Handlers are registered with Feature against mFeature; this wrapper stores none of
            /// them itself.
            /// </summary>
            event FeatureChangeHandler IClone.CloneChanged
            {
                add
                {
                    Feature.AttachFeatureChangeNotification(mFeature, value);
                }
                remove
                {
                    Feature.DetachFeatureChangeNotification(mFeature, value);
                }
            }
            
            /// <summary>
            /// Only destinations whose attributes have been requested are in the table, so only
            /// those are passed as updaters to the feature's applier.
            /// </summary>
            IStateApplier IApplicable.StateApplier
            {
                get
                {
                    ArrayList appliers = new ArrayList();
                    // The table values are ICloneDestinationAttributesImpl instances, which
                    // implement IAttributesUpdater, so the cast array below holds them.
                    appliers.AddRange(mDestinationAttributes.Values);
                    
                    return mFeature.GetIApplicable((IAttributesUpdater[])appliers.ToArray(typeof(IAttributesUpdater))).StateApplier;
                }
            }
            
            IAttributesApplier[] IApplicable.AttributesAppliers
            {
                get
                {
                    // The result lists the feature's own appliers first and then the
                    // per-destination objects, in that order.
                    ArrayList appliers = new ArrayList();
                    ArrayList updaters = new ArrayList();
                    
                    updaters.AddRange(mDestinationAttributes.Values);
                    // The same updaters are passed here as for StateApplier, so both views come
                    // from an IApplicable built the same way.
                    IApplicable current_feature = mFeature.GetIApplicable((IAttributesUpdater[])updaters.ToArray(typeof(IAttributesUpdater)));
                    foreach (IAttributesApplier applier in current_feature.AttributesAppliers)
                    {
                        appliers.Add(applier);
                    }

                    // The destination objects are added again, this time as IAttributesAppliers in
                    // their own right.
                    appliers.AddRange(mDestinationAttributes.Values);
                    
                    return (IAttributesApplier[])appliers.ToArray(typeof(IAttributesApplier));
                }
            }
            
            /// <summary>
            /// Builds the change flags from the two results. For example, stateApplied true and
            /// attributesApplied false give State only, and both false still forward None.
            /// </summary>
            void IApplicable.OnCompletion(object sender, bool stateApplied, bool attributesApplied)
            {
                FeatureChanges changes = FeatureChanges.None;
                if (stateApplied)
                {
                    changes |= FeatureChanges.State;
                }
                if (attributesApplied)
                {
                    changes |= FeatureChanges.Attributes;
                }
                
                // Forwards the change to Feature for mFeature, together with the sender.
                Feature.OnFeatureChange(mFeature, sender, changes);
            }
            

            /// <summary>
            /// Holds the factory only; the constructor is private, so instances come from
            /// FromOutput.
            /// </summary>
            private sealed class DestinationAttributes
            {
                private DestinationAttributes() {}

                public static ICloneDestinationAttributes FromOutput(ICloneImpl clone, IOutput output)
                {
                    return new ICloneDestinationAttributesImpl(clone, output);
                }

                /// <summary>
                /// Attributes of one destination of one clone. Setters only stage values in
                /// mSetAttribs and raise dirty flags, and nothing reaches the driver until Apply
                /// through IApplier.
                /// </summary>
                private class ICloneDestinationAttributesImpl : ICloneDestinationAttributes, IAttributesApplier, IAttributesUpdater
                {
                    public ICloneDestinationAttributesImpl(ICloneImpl clone, IOutput output)
                    {
                        mClone = clone;
                        mOutput = output;

                        // The staged request targets the clone's whole destination combination,
                        // not only mOutput, so values set here are sent for that combination.
                        mSetAttribs = new SetCloneDestinationsAttributes(mClone.mFeature.Adapter.SafeDisplay.Name,
                            (uint)mClone.mFeature.Handle, Feature.OutputCombination.FromOutputs(mClone.mFeature.Destinations));
                    }

                    CloneDestinationAttribute[] ICloneDestinationAttributes.Supported
                    {
                        get
                        {
                            // Supported queries the whole destination combination, whereas
                            // Adjustable below queries mOutput alone.
                            FindFeatureDestinationSupportedAttributes supported_attribs =
                                new FindFeatureDestinationSupportedAttributes(mClone.mFeature.Adapter.SafeDisplay.Name,
                                    (uint)mClone.mFeature.Handle, Feature.OutputCombination.FromOutputs(mClone.mFeature.Destinations));
                    
                            ArrayList supported = new ArrayList();

                            // Bit 2 maps to AllowPrescale and bit 1 to Method. For example, a
                            // value of 3 gives both, with AllowPrescale listed first, and 0 gives
                            // an empty array.
                            if ((supported_attribs.SupportedAttributes & 2) == 2)
                            {
                                supported.Add(CloneDestinationAttribute.AllowPrescale);
                            }
                            if ((supported_attribs.SupportedAttributes & 1) == 1)
                            {
                                supported.Add(CloneDestinationAttribute.Method);
                            }

                            return (CloneDestinationAttribute[])supported.ToArray(typeof(CloneDestinationAttribute));
                        }
                    }
                    
                    CloneDestinationAttribute[] ICloneDestinationAttributes.Adjustable
                    {
                        get
                        {
                            // Adjustability is asked for a combination made of this one output
                            // only.
                            FindFeatureDestinationsAdjustableAttributes adjustable_attribs =
                                new FindFeatureDestinationsAdjustableAttributes(mClone.mFeature.Adapter.SafeDisplay.Name,
                                    (uint)mClone.mFeature.Handle, Feature.OutputCombination.FromOutputs(new IOutput[]{mOutput}));

                            ArrayList adjustable = new ArrayList();

                            if ((adjustable_attribs.AdjustableAttributes & 2) == 2)
                            {
                                adjustable.Add(CloneDestinationAttribute.AllowPrescale);
                            }
                            if ((adjustable_attribs.AdjustableAttributes & 1) == 1)
                            {
                                adjustable.Add(CloneDestinationAttribute.Method);
                            }

                            return (CloneDestinationAttribute[])adjustable.ToArray(typeof(CloneDestinationAttribute));
                        }
                    }

                    /// <summary>
                    /// Each call re-runs the driver query through Supported, and so do the getters
                    /// that call it.
                    /// </summary>
                    bool ICloneDestinationAttributes.IsSupported(CloneDestinationAttribute attrib)
                    {
                        foreach (CloneDestinationAttribute supported_attrib in ThisICloneDestinationAttributes.Supported)
                        {
                            if (supported_attrib == attrib)
                            {
                                return true;
                            }
                        }
                        
                        return false;
                    }

                    bool ICloneDestinationAttributes.IsAdjustable(CloneDestinationAttribute attrib)
                    {
                        foreach (CloneDestinationAttribute adjustable_attrib in ThisICloneDestinationAttributes.Adjustable)
                        {
                            if (adjustable_attrib == attrib)
                            {
                                return true;
                            }
                        }
                        
                        return false;
                    }
                    
                    /// <summary>
                    /// The getter throws if Method is unsupported, then prefers the stored user
                    /// setting and falls back to the driver's current value for this output.
                    /// </summary>
                    CloneMethod ICloneDestinationAttributes.Method
                    {
                        get
                        {
                            if (!ThisICloneDestinationAttributes.IsSupported(CloneDestinationAttribute.Method))
                            {
                                throw new InvalidOperationException("CloneMethod not supported");
                            }

                            ISettingsEditor settings_editor = UserSettings.GetSettingsEditor();
                            object instance = new Feature.FeatureInstance(mClone.mFeature);

                            // A null result means no setting has been stored for this feature
                            // instance, so the driver is asked instead.
                            object current_method = settings_editor.GetSettingEx("Feature.Clone.Method", instance);

                            if (current_method != null)
                            {
                                return (CloneMethod)current_method;
                            }
                            else
                            {
                                // The driver read is by mOutput.Index, so it reports this
                                // destination's value even though setters stage values for the
                                // whole combination.
                                GetCloneDestinationAttributes actual_attribs = new GetCloneDestinationAttributes(
                                    mClone.mFeature.Adapter.SafeDisplay.Name, (uint)mClone.mFeature.Handle, mOutput.Index);

                                return (CloneMethod)actual_attribs.Method;
                            }
                        }
                        set
                        {
                            // Setting only stages the value; mNewMethod is kept so Apply can store
                            // it in user settings if the driver reports it applied.
                            if (!ThisICloneDestinationAttributes.IsAdjustable(CloneDestinationAttribute.Method))
                            {
                                throw new InvalidOperationException("CloneMethod not adjustable");
                            }

                            mSetAttribs.Method = (int)value;
                            mNewMethod = value;
                            mMethodDirty = true;
                        }
                    }

                    /// <summary>
                    /// Follows the same order as Method: the support check, then the user setting,
                    /// then the driver value for this output.
                    /// </summary>
                    bool ICloneDestinationAttributes.AllowPrescale
                    {
                        get
                        {
                            if (!ThisICloneDestinationAttributes.IsSupported(CloneDestinationAttribute.AllowPrescale))
                            {
                                throw new InvalidOperationException("AllowPreScale not supported");
                            }

                            ISettingsEditor settings_editor = UserSettings.GetSettingsEditor();
                            object instance = new Feature.FeatureInstance(mClone.mFeature);

                            object current_setting = settings_editor.GetSettingEx("Feature.Clone.AllowPrescale", instance);

                            if (current_setting != null)
                            {
                                return (bool)current_setting;
                            }
                            else
                            {
                                GetCloneDestinationAttributes actual_attribs = new GetCloneDestinationAttributes(
                                    mClone.mFeature.Adapter.SafeDisplay.Name, (uint)mClone.mFeature.Handle, mOutput.Index);

                                return actual_attribs.AllowPreScale;
                            }
                        }
                        set
                        {
                            // Staging works as for Method. The value goes into the request and
                            // into mNewAllowPrescale for storing after Apply.
                            if (!ThisICloneDestinationAttributes.IsAdjustable(CloneDestinationAttribute.AllowPrescale))
                            {
                                throw new InvalidOperationException("AllowPrescale not adjustable");
                            }

                            mSetAttribs.AllowPreScale = value;
                            mNewAllowPrescale = value;
                            mAllowPrescaleDirty = true;
                        }
                    }

                    bool ICloneDestinationAttributes.OnTop
                    {
                        get
                        {
                            // Reads the feature stack of this single output; the clone counts as
                            // on top only when its handle is at index 0.
                            GetFeatureDestinationStack dest_features = new GetFeatureDestinationStack(mClone.mFeature.Adapter.SafeDisplay.Name, mOutput.Index);

                            ArrayList features = dest_features.Features;

                            // If the handle is not in the stack, IndexOf gives -1, so the result
                            // is false.
                            return (features.IndexOf(mClone.mFeature.Handle) == 0);
                        }
                        // Only true is accepted. Unlike the other setters, the request is sent to
                        // the driver at once rather than staged for Apply.
                        set
                        {
                            if (!value)
                            {
                                throw new InvalidOperationException("Can't set thje OnTop property to false");
                            }

                            BringFeatureToTop dest_features = new BringFeatureToTop(mClone.mFeature.Adapter.SafeDisplay.Name,
                                    (uint)mClone.mFeature.Handle, Feature.OutputCombination.FromOutputs(mClone.mFeature.Destinations));
                            
                            // The driver reports which destinations it moved to the top; anything
                            // other than the full combination that was requested raises
                            // ApplicationException.
                            if (dest_features.DestinationsBroughtToTop != Feature.OutputCombination.FromOutputs(mClone.mFeature.Destinations))
                            {
                                throw new ApplicationException("Bringing feature to the top of the feature stack failed.");
                            }
                        }
                    }
                    
                    bool IApplier.IsDirty
                    {
                        get
                        {
                            // True when either attribute has been set or restaged since the last
                            // Apply or Reset.
                            return (mMethodDirty || mAllowPrescaleDirty);
                        }
                    }

                    /// <summary>
                    /// Test asks the driver about the staged request and returns its tasks, but
                    /// leaves the dirty flags and user settings unchanged.
                    /// </summary>
                    bool IApplier.Test(out ICompletionTask[] tasks)
                    {
                        bool complete = false;

                        complete = mSetAttribs.Test();

                        tasks = CompletionTask.FromDriverData(mClone.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);

                        return complete;
                    }
                    
                    /// <summary>
                    /// Sends the staged request, then clears both dirty flags whatever complete is.
                    /// User settings are stored only for attributes the driver reports as applied.
                    /// </summary>
                    bool IApplier.Apply(out ICompletionTask[] tasks)
                    {
                        bool complete = false;

                        complete = mSetAttribs.Apply();

                        tasks = CompletionTask.FromDriverData(mClone.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);
                        
                        mMethodDirty = false;
                        mAllowPrescaleDirty = false;

                        // Store new user settings
                        ISettingsEditor settings_editor = UserSettings.GetSettingsEditor();
                        object instance = new Feature.FeatureInstance(mClone.mFeature);

                        // AppliedAttributes uses the same bits as the queries. For example, a
                        // result of 1 stores only Method, and 3 stores both.
                        if ((mSetAttribs.AppliedAttributes & 1) == 1)
                        {
                            settings_editor.SetSettingEx("Feature.Clone.Method", instance, mNewMethod);
                        }
                        if ((mSetAttribs.AppliedAttributes & 2) == 2)
                        {
                            settings_editor.SetSettingEx("Feature.Clone.AllowPrescale", instance, mNewAllowPrescale);
                        }

                        return complete;
                    }
                    
                    /// <summary>
                    /// Discards staged values by building a new request for the whole combination;
                    /// mNewMethod and mNewAllowPrescale keep their last values.
                    /// </summary>
                    void IApplier.Reset()
                    {
                        mMethodDirty = false;
                        mAllowPrescaleDirty = false;

                        mSetAttribs = new SetCloneDestinationsAttributes(mClone.mFeature.Adapter.SafeDisplay.Name,
                            (uint)mClone.mFeature.Handle, Feature.OutputCombination.FromOutputs(mClone.mFeature.Destinations));
                    }

                    /// <summary>
                    /// For each adjustable attribute the caller has not changed, reads its current
                    /// value (user setting first, else driver) and sets it back. This stages it in
                    /// the request, so the next apply resends it.
                    /// </summary>
                    void IAttributesUpdater.UpdateAttributes()
                    {
                        if (ThisICloneDestinationAttributes.IsAdjustable(CloneDestinationAttribute.Method)
                                && !mMethodDirty)
                        {
                            // The self-assignment runs the setter, which checks adjustability
                            // again and sets mMethodDirty. For example, with Method clean and
                            // AllowPrescale dirty, only Method is restaged and the caller's
                            // prescale value stays.
                            ThisICloneDestinationAttributes.Method = ThisICloneDestinationAttributes.Method;
                        }
                        if (ThisICloneDestinationAttributes.IsAdjustable(CloneDestinationAttribute.AllowPrescale)
                                && !mAllowPrescaleDirty)
                        {
                            ThisICloneDestinationAttributes.AllowPrescale = ThisICloneDestinationAttributes.AllowPrescale;
                        }
                    }

                    /// <summary>
                    /// Lets the class call its own explicit interface members, which are not
                    /// reachable through this alone.
                    /// </summary>
                    private ICloneDestinationAttributes ThisICloneDestinationAttributes
                    {
                        get
                        {
                            return this;
                        }
                    }
                    
                    private ICloneImpl mClone;
                    private IOutput mOutput;
                    /// <summary>
                    /// Replaced by Reset; the constructor and Reset both build it for the clone's
                    /// full destination combination.
                    /// </summary>
                    private SetCloneDestinationsAttributes mSetAttribs;
                    
                    /// <summary>
                    /// The two flags together make up IApplier.IsDirty, and the update step uses
                    /// them to skip attributes the caller has set.
                    /// </summary>
                    private bool mMethodDirty = false;
                    /// <summary>
                    /// Holds the last value given to the setter and is written to user settings
                    /// when Apply reports the Method bit.
                    /// </summary>
                    private CloneMethod mNewMethod = CloneMethod.Performance;
                    private bool mAllowPrescaleDirty = false;
                    private bool mNewAllowPrescale = false;
                }
            }
            
            /// <summary>
            /// Same staging model as the single-destination class, but for an explicit set of
            /// outputs, with write-only Method and AllowPrescale and one shared dirty flag.
            /// </summary>
            private sealed class MultipleDestinationsAttributes
            {
                private MultipleDestinationsAttributes() {}

                public static ICloneMultipleDestinationsAttributes FromOutputs(ICloneImpl clone, IOutput[] outputs)
                {
                    return new ICloneMultipleDestinationsAttributesImpl(clone, outputs);
                }

                private class ICloneMultipleDestinationsAttributesImpl : ICloneMultipleDestinationsAttributes, IAttributesApplier
                {
                    public ICloneMultipleDestinationsAttributesImpl(ICloneImpl clone, IOutput[] outputs)
                    {
                        mClone = clone;
                        mOutputs = outputs;

                        // Unlike the single-destination class, the request targets exactly the
                        // outputs given, not the clone's whole destination combination.
                        mSetAttribs = new SetCloneDestinationsAttributes(mClone.mFeature.Adapter.SafeDisplay.Name,
                            (uint)mClone.mFeature.Handle, Feature.OutputCombination.FromOutputs(outputs));
                    }

                    CloneDestinationAttribute[] ICloneMultipleDestinationsAttributes.Supported
                    {
                        get
                        {
                            FindFeatureDestinationSupportedAttributes supported_attribs =
                                new FindFeatureDestinationSupportedAttributes(mClone.mFeature.Adapter.SafeDisplay.Name,
                                    (uint)mClone.mFeature.Handle, Feature.OutputCombination.FromOutputs(mOutputs));
                    
                            ArrayList supported = new ArrayList();

                            if ((supported_attribs.SupportedAttributes & 2) == 2)
                            {
                                supported.Add(CloneDestinationAttribute.AllowPrescale);
                            }
                            if ((supported_attribs.SupportedAttributes & 1) == 1)
                            {
                                supported.Add(CloneDestinationAttribute.Method);
                            }

                            return (CloneDestinationAttribute[])supported.ToArray(typeof(CloneDestinationAttribute));
                        }
                    }
                    
                    CloneDestinationAttribute[] ICloneMultipleDestinationsAttributes.Adjustable
                    {
                        get
                        {
                            // Both Supported and Adjustable query the same output set here, so
                            // they are asked about the same combination.
                            FindFeatureDestinationsAdjustableAttributes adjustable_attribs =
                                new FindFeatureDestinationsAdjustableAttributes(mClone.mFeature.Adapter.SafeDisplay.Name,
                                    (uint)mClone.mFeature.Handle, Feature.OutputCombination.FromOutputs(mOutputs));

                            ArrayList adjustable = new ArrayList();

                            if ((adjustable_attribs.AdjustableAttributes & 2) == 2)
                            {
                                adjustable.Add(CloneDestinationAttribute.AllowPrescale);
                            }
                            if ((adjustable_attribs.AdjustableAttributes & 1) == 1)
                            {
                                adjustable.Add(CloneDestinationAttribute.Method);
                            }

                            return (CloneDestinationAttribute[])adjustable.ToArray(typeof(CloneDestinationAttribute));
                        }
                    }

                    bool ICloneMultipleDestinationsAttributes.IsSupported(CloneDestinationAttribute attrib)
                    {
                        foreach (CloneDestinationAttribute supported_attrib in ThisICloneMultipleDestinationsAttributes.Supported)
                        {
                            if (supported_attrib == attrib)
                            {
                                return true;
                            }
                        }

                        return false;
                    }

                    bool ICloneMultipleDestinationsAttributes.IsAdjustable(CloneDestinationAttribute attrib)
                    {
                        foreach (CloneDestinationAttribute adjustable_attrib in ThisICloneMultipleDestinationsAttributes.Adjustable)
                        {
                            if (adjustable_attrib == attrib)
                            {
                                return true;
                            }
                        }

                        return false;
                    }

                    CloneMethod ICloneMultipleDestinationsAttributes.Method
                    {
                        set
                        {
                            if (!ThisICloneMultipleDestinationsAttributes.IsAdjustable(CloneDestinationAttribute.Method))
                            {
                                throw new InvalidOperationException("CloneMethod not adjustable");
                            }

                            // Method and AllowPrescale share mDirty, so one set makes the whole
                            // object dirty.
                            mSetAttribs.Method = (int)value;
                            mDirty = true;
                        }
                    }

                    bool ICloneMultipleDestinationsAttributes.AllowPrescale
                    {
                        set
                        {
                            if (!ThisICloneMultipleDestinationsAttributes.IsAdjustable(CloneDestinationAttribute.AllowPrescale))
                            {
                                throw new InvalidOperationException("AllowPrescale not adjustable");
                            }

                            mSetAttribs.AllowPreScale = value;
                            mDirty = true;
                        }
                    }

                    bool ICloneMultipleDestinationsAttributes.OnTop
                    {
                        get
                        {
                            bool ret_val = true;
                            // True only if the clone is at index 0 on every output; with an empty
                            // output array the result stays true.
                            foreach (IOutput output in mOutputs)
                            {
                                GetFeatureDestinationStack dest_features = new GetFeatureDestinationStack(mClone.mFeature.Adapter.SafeDisplay.Name, output.Index);

                                ArrayList features = dest_features.Features;
                                
                                // The loop still queries every output after a false result; the &&
                                // keeps the answer false.
                                ret_val = ret_val && (features.IndexOf(mClone.mFeature.Handle) == 0);
                            }
                            
                            return ret_val;
                        }
                        set
                        {
                            if (!value)
                            {
                                throw new InvalidOperationException("Can't set thje OnTop property to false");
                            }

                            BringFeatureToTop dest_features = new BringFeatureToTop(mClone.mFeature.Adapter.SafeDisplay.Name,
                                (uint)mClone.mFeature.Handle, Feature.OutputCombination.FromOutputs(mOutputs));
                            
                            // As in the single-destination setter, any difference between the
                            // requested and the reported combination raises ApplicationException.
                            if (dest_features.DestinationsBroughtToTop != Feature.OutputCombination.FromOutputs(mOutputs))
                            {
                                throw new ApplicationException("Bringing feature to the top of the feature stack failed.");
                            }
                        }
                    }

                    bool IApplier.IsDirty
                    {
                        get
                        {
                            return mDirty;
                        }
                    }

                    bool IApplier.Test(out ICompletionTask[] tasks)
                    {
                        bool complete = false;

                        complete = mSetAttribs.Test();

                        tasks = CompletionTask.FromDriverData(mClone.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);

                        return complete;
                    }

                    bool IApplier.Apply(out ICompletionTask[] tasks)
                    {
                        bool complete = false;

                        complete = mSetAttribs.Apply();

                        tasks = CompletionTask.FromDriverData(mClone.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);

                        // Clears the flag whatever complete is; unlike the single-destination
                        // Apply, this one stores nothing in user settings.
                        mDirty = false;
                        
                        return complete;
                    }

                    void IApplier.Reset()
                    {
                        mDirty = false;

                        // Reset builds the request for mOutputs again, as the constructor does.
                        mSetAttribs = new SetCloneDestinationsAttributes(mClone.mFeature.Adapter.SafeDisplay.Name,
                            (uint)mClone.mFeature.Handle, Feature.OutputCombination.FromOutputs(mOutputs));
                    }
                    
                    private ICloneMultipleDestinationsAttributes ThisICloneMultipleDestinationsAttributes
                    {
                        get
                        {
                            return this;
                        }
                    }
                    
                    private ICloneImpl mClone;
                    private IOutput[] mOutputs;
                    private SetCloneDestinationsAttributes mSetAttribs;
                    private bool mDirty = false;
                }
            }
        }
    }
}
