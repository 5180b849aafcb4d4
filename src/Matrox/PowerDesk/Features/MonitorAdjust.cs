/*
 * Exposes the driver's monitor-adjust feature for one adapter and output through an IMonitorAdjust
 * object. MonitorAdjustSingleton builds a string key from the adapter and output and hands
 * Singleton a creator that calls MonitorAdjust.FromOutput. The static MonitorAdjust methods ask
 * Feature about support, availability, usable outputs and active instances, and they wrap features
 * in the private IMonitorAdjustImpl class. Reads on that class query the driver directly. Writes
 * are only staged in a pending attribute set and flagged dirty; they reach the driver when the
 * IApplicable/IApplier machinery calls Test or Apply, and Reset discards them.
 */
using System;
using System.Runtime.Remoting;
using System.Collections;

using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.Features {

	/// <summary>
	/// This is the MonitorAdjust singleton facility
	/// </summary>

	public sealed class MonitorAdjustSingleton
	{
		/// <summary>
		/// Private so that we can't get an instance of Singleton
		/// </summary>

		private MonitorAdjustSingleton () { }

		/// <summary>
		/// Return an instance of IMonitorAdjust if possible
		/// </summary>

		public static IMonitorAdjust GetInstance (IPowerDeskCompatibleAdapter adapter, IOutput output)
		{
			if (adapter == null)
				throw new ArgumentNullException ("adapter");

			if (output == null)
				throw new ArgumentNullException ("output");

			// The key joins the interface type name with the adapter and output strings, so two
			// calls whose strings concatenate to the same text hand Singleton the same key.
			string id = typeof (IMonitorAdjust).ToString () + adapter.ToString () + output.ToString ();

			// CreateMonitorAdjust reads args[0] as the adapter and args[1] as the output, so the
			// inner array must keep that order.
			return (IMonitorAdjust) Singleton.GetInstance (id, new SingletonCreator (CreateMonitorAdjust), new object[] { new object[] { adapter, output } });
		}

		public static MarshalByRefObject CreateMonitorAdjust (object[] args)
		{
			// This builds the object through FromOutput, so the feature is created for the single
			// output given.
			return (MarshalByRefObject) MonitorAdjust.FromOutput ((IPowerDeskCompatibleAdapter) args[0], (IOutput) args[1]);
		}
	}

	/// <summary>
	/// PowerDesk MonitorAdjust class
	/// </summary>

	public sealed class MonitorAdjust
	{
		/// <summary>
		/// Private so that we can't instantiate objects of that type
		/// </summary>

		private MonitorAdjust ()
		{
		}
		
		/// <summary>
		/// Is the MonitorAdjust feature supported by the driver?
		/// </summary>
		
		public static bool IsSupported ()
		{
			return Feature.IsSupported (FeatureType.AdjustMonitor);
		}
		
		public static bool IsSupported (IPowerDeskCompatibleAdapter adapter)
		{
			return Feature.IsSupported (FeatureType.AdjustMonitor, adapter);
		}
		
		/// <summary>
		/// Is the MonitorAdjust feature available from the driver? Between
		/// a DRVESC_FIND_FEATURES call returning that the feature is supported
		/// and a DRVESC_CREATE_FEATURE call, the feature needs to remain
		/// available
		/// </summary>

		public static bool IsAvailable ()
		{
			return Feature.IsAvailable (FeatureType.AdjustMonitor);
		}

		public static bool IsAvailable (IPowerDeskCompatibleAdapter adapter)
		{
			return Feature.IsAvailable (FeatureType.AdjustMonitor, adapter);
		}

		/// <summary>
		/// Find an array of output that can be used to create a MonitorAdjust
		/// object
		/// </summary>
		
		public static IOutput[] GetAllSupportedOutputs ()
		{
			ArrayList outputs = new ArrayList ();
			
			// This concatenates the per-adapter results in the order of
			// PowerDeskCompatibleAdapter.All.
			foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All) {
				outputs.AddRange (GetAllSupportedOutputs (adapter));
			}
			
			// The elements are the plain IOutput items of the per-adapter overload.
			return (IOutput[]) outputs.ToArray (typeof (IOutput));
		}
		
		/// <summary>
		/// Find an array of output that can be used to create a MonitorAdjust
		/// object
		/// </summary>
		
		public static IOutput[] GetAllSupportedOutputs (IPowerDeskCompatibleAdapter adapter)
		{
			ArrayList outputs = new ArrayList ();
			
			// Only combinations with exactly one output are kept, because a MonitorAdjust instance
			// is bound to a single output; multi-output combinations are skipped.
			foreach (IOutput[] source in Feature.GetAllSupportedSourceCombinations (FeatureType.AdjustMonitor, adapter)) {
				if (source.Length == 1) {
					outputs.Add (source[0]);
				}
			}
			
			return (IOutput[]) outputs.ToArray (typeof (IOutput));
		}
		
		public static bool IsOutputValid (IPowerDeskCompatibleAdapter adapter, IOutput output)
		{
			// This re-queries the driver on every call and compares with Equals. An output counts
			// as valid only if it matches a single-output combination for this adapter.
			foreach (IOutput o in GetAllSupportedOutputs (adapter)) {
				if (o.Equals (output))
					return true;
				}
			return false;
		}

		internal static IMonitorAdjust[] GetAllActiveInstances ()
		{
			ArrayList monitorAdjusts = new ArrayList ();

			foreach (IFeature feature in Feature.GetAllActiveInstances (FeatureType.AdjustMonitor)) {
				// Each active feature gets a fresh wrapper that does not go through
				// MonitorAdjustSingleton, so these objects are distinct from those GetInstance
				// returns.
				monitorAdjusts.Add (new IMonitorAdjustImpl (feature));
			}
			
			return (IMonitorAdjust[]) monitorAdjusts.ToArray (typeof (IMonitorAdjust));
		}
		
		internal static IMonitorAdjust[] GetAllActiveInstances (IPowerDeskCompatibleAdapter adapter)
		{
			ArrayList monitorAdjusts = new ArrayList ();
			
			foreach (IFeature feature in Feature.GetAllActiveInstances (FeatureType.AdjustMonitor, adapter)) {
				monitorAdjusts.Add (new IMonitorAdjustImpl (feature));
			}
			
			return (IMonitorAdjust[]) monitorAdjusts.ToArray (typeof (IMonitorAdjust));
		}

		/// <summary>
		/// Creating the wrapper creates the underlying feature through Feature.FromOutputs.
		/// </summary>
		internal static IMonitorAdjust FromOutput (IPowerDeskCompatibleAdapter adapter, IOutput output)
		{
			return new IMonitorAdjustImpl (adapter, output);
		}

		/// <summary>
		/// This wraps one AdjustMonitor feature. Getters read current values from the driver, while
		/// setters stage values in mSetAttribs and mark the object dirty until Apply or Reset.
		/// </summary>
		private class IMonitorAdjustImpl : MarshalByRefObject, IMonitorAdjust, IApplicable, IAttributesApplier, IApplier
		{
			private IFeature mFeature;             // the feature we use to back this MonitorAdjust
			/// <summary>
			/// Each attribute setter sets this flag. Apply and Reset clear it, and IApplier.IsDirty
			/// reports it so callers know whether there is anything to apply.
			/// </summary>
			private bool mDirty = false;           // Used to know if Apply needs to be called
			/// <summary>
			/// These are the pending attribute values for the feature's destinations. Setters write
			/// into this object, Test and Apply send it, and Reset replaces it with a fresh one.
			/// </summary>
			private SetMonitorAdjustDestinationsAttributes mSetAttribs;

			/// <summary>
			/// Construct an instance from an IFeature
			/// </summary>

			public IMonitorAdjustImpl (IFeature feature)
			{
				if (feature == null)
					throw new ArgumentNullException ("feature");
					
				// Rejecting other feature types keeps every attribute escape below aimed at a
				// monitor-adjust feature.
				if (feature.Type != FeatureType.AdjustMonitor) {
					throw new ArgumentException ("Not a MonitorAdjust feature");
				}
				
				mFeature = feature;
				
				mSetAttribs = new SetMonitorAdjustDestinationsAttributes (feature.Adapter.SafeDisplay.Name, (uint) feature.Handle, Feature.OutputCombination.FromOutputs (feature.Destinations));
			}
			
			/// <summary>
			/// Construct an instance from an adapter and an output
			/// </summary>
			
			public IMonitorAdjustImpl (IPowerDeskCompatibleAdapter adapter, IOutput output)
			{
				// The one output serves as both source and destination, which is why the members
				// below can use Sources[0] as the output.
				mFeature = Feature.FromOutputs (FeatureType.AdjustMonitor, adapter, new IOutput[] { output }, new IOutput[] { output });

				mSetAttribs = new SetMonitorAdjustDestinationsAttributes (mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Destinations));
			}

			/// <summary>
			/// Activation is delegated to the underlying feature; it is not staged in mSetAttribs
			/// and does not touch mDirty.
			/// </summary>
			bool IMonitorAdjust.Active {
				get {
					return mFeature.Active;
				}
				set {
					mFeature.Active = value;
				}
			}
			
			IPowerDeskCompatibleAdapter IMonitorAdjust.Adapter {
				get {
					return mFeature.Adapter;
				}
			}
			
			IOutput IMonitorAdjust.Output {
				get {
					// We are binding as are shader with one output
					
					return mFeature.Sources[0];
				}
			}
			
			/// <summary>
			/// Each read issues a new driver query and maps its bit mask to attributes. For
			/// example, a mask of 6 has bits 2 and 4, giving CurrentModeCustomized then Refresh, in
			/// the order the tests run.
			/// </summary>
			MonitorAdjustAttribute[] IMonitorAdjust.Supported {
				get {
					ArrayList list = new ArrayList ();
					
					FindFeatureDestinationSupportedAttributes att = new FindFeatureDestinationSupportedAttributes (mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Destinations));
					
					if ((att.SupportedAttributes & 4) == 4)
						list.Add (MonitorAdjustAttribute.CurrentModeCustomized);
				
					if ((att.SupportedAttributes & 16) == 16)
						list.Add (MonitorAdjustAttribute.CustomizationCommand);
					
					if ((att.SupportedAttributes & 1) == 1)
						list.Add (MonitorAdjustAttribute.CustomizationsInUse);
					
					if ((att.SupportedAttributes & 32) == 32)
						list.Add (MonitorAdjustAttribute.ImageCommand);
					
					if ((att.SupportedAttributes & 8) == 8)
						list.Add (MonitorAdjustAttribute.OutsideWindowsPruning);
					
					if ((att.SupportedAttributes & 2) == 2)
						list.Add (MonitorAdjustAttribute.Refresh);
					
					return (MonitorAdjustAttribute[]) list.ToArray (typeof (MonitorAdjustAttribute));
				}
			}
			
			/// <summary>
			/// This uses the same bit-to-attribute mapping as Supported, but applied to the
			/// adjustable mask from a separate driver query.
			/// </summary>
			MonitorAdjustAttribute[] IMonitorAdjust.Adjustable {
				get {
					ArrayList list = new ArrayList ();
					
					FindFeatureDestinationsAdjustableAttributes att = new FindFeatureDestinationsAdjustableAttributes (mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Destinations));
					
					if ((att.AdjustableAttributes & 4) == 4)
						list.Add (MonitorAdjustAttribute.CurrentModeCustomized);
				
					if ((att.AdjustableAttributes & 16) == 16)
						list.Add (MonitorAdjustAttribute.CustomizationCommand);
					
					if ((att.AdjustableAttributes & 1) == 1)
						list.Add (MonitorAdjustAttribute.CustomizationsInUse);
					
					if ((att.AdjustableAttributes & 32) == 32)
						list.Add (MonitorAdjustAttribute.ImageCommand);
					
					if ((att.AdjustableAttributes & 8) == 8)
						list.Add (MonitorAdjustAttribute.OutsideWindowsPruning);
					
					if ((att.AdjustableAttributes & 2) == 2)
						list.Add (MonitorAdjustAttribute.Refresh);
					
					return (MonitorAdjustAttribute[]) list.ToArray (typeof (MonitorAdjustAttribute));
				}
			}

			bool IMonitorAdjust.IsSupported (MonitorAdjustAttribute attrib)
			{
				// Explicit interface members can only be reached through an interface reference,
				// hence ThisIMonitorAdjust. Every call re-reads Supported, so each check costs a
				// driver query.
				foreach (MonitorAdjustAttribute a in ThisIMonitorAdjust.Supported) {
					if (a == attrib)
						return true;
				}
				
				return false;
			}
			
			bool IMonitorAdjust.IsAdjustable (MonitorAdjustAttribute attrib)
			{
				foreach (MonitorAdjustAttribute a in ThisIMonitorAdjust.Adjustable) {
					if (a == attrib)
						return true;
				}
				
				return false;
			}
			
			bool IMonitorAdjust.OnTop {
				get {
					// The stack is read for the first source's index. OnTop is true only when this
					// feature's handle is at position 0; a handle missing from the stack gives
					// IndexOf -1 and so false.
					GetFeatureDestinationStack getDestStack = new GetFeatureDestinationStack (mFeature.Adapter.SafeDisplay.Name, mFeature.Sources[0].Index);
					
					ArrayList featureStack = getDestStack.Features;
					
					return (featureStack.IndexOf (mFeature.Handle) == 0);
				}
				
				set {
					// Only true can be set, because the escape used here can bring a feature to
					// the top but has no way to lower it.
					if (value == false)
						throw new InvalidOperationException ("Can't set thje OnTop property to false");
					
					// BringFeatureToTop expects an array of outputs even though all outputs
					// must be associated with the same feature
				
					BringFeatureToTop bringFeature = new BringFeatureToTop (mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Sources));
					
					// The driver reports which destinations it moved. Anything other than exactly
					// the requested combination is treated as failure.
					if (bringFeature.DestinationsBroughtToTop != Feature.OutputCombination.FromOutputs (mFeature.Sources)) {
						throw new ApplicationException ("Bringing feature to the top of the feature stack failed.");
					}
				}
			}
			
			bool IMonitorAdjust.CustomizationsInUse {
				get {
					// This getter makes two driver queries, one for the support check and one for
					// the attribute read. It returns the driver's current value, not a value
					// staged by the setter and not yet applied.
					if (!ThisIMonitorAdjust.IsSupported (MonitorAdjustAttribute.CustomizationsInUse))
						throw new InvalidOperationException ("CustomizationsInUse not supported");
					
					GetMonitorAdjustDestinationAttributes att = new GetMonitorAdjustDestinationAttributes (mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle, mFeature.Sources[0].Index);

					return att.CustomizationsInUse;
				}
				
				// We are binding as if all output have the same attributes.
				set {
					if (!ThisIMonitorAdjust.IsAdjustable (MonitorAdjustAttribute.CustomizationsInUse))
						throw new InvalidOperationException ("CustomizationsInUse not adjustable");
					
					// Nothing reaches the driver here. The value waits in mSetAttribs until
					// IApplier.Apply runs.
					mSetAttribs.CustomizationsInUse = value;
					mDirty = true;
				}
			}

			int IMonitorAdjust.RefreshRate {
				get {
					// This reads the live refresh value for the first source only. It throws if
					// the Refresh attribute is not in the supported mask.
					if (!ThisIMonitorAdjust.IsSupported (MonitorAdjustAttribute.Refresh))
						throw new InvalidOperationException ("RefreshRate not supported");
					
					GetMonitorAdjustDestinationAttributes att = new GetMonitorAdjustDestinationAttributes (mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle, mFeature.Sources[0].Index);
					
					return att.Refresh;
				}
				
				set {
					if (!ThisIMonitorAdjust.IsAdjustable (MonitorAdjustAttribute.Refresh))
						throw new InvalidOperationException ("RefreshRate not adjustable");
					
					// The new rate is only staged, so reading RefreshRate before Apply still
					// returns the old driver value.
					mSetAttribs.Refresh = value;
					mDirty = true;
				}
			}
			
			bool IMonitorAdjust.CurrentModeCustomized {
				get {
					if (!ThisIMonitorAdjust.IsSupported (MonitorAdjustAttribute.CurrentModeCustomized))
						throw new InvalidOperationException ("CurrentModeCustomized not supported");

					GetMonitorAdjustDestinationAttributes att = new GetMonitorAdjustDestinationAttributes (mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle, mFeature.Sources[0].Index);
					
					return att.CurrentModeCustomized;
				}
				
				set {
					if (!ThisIMonitorAdjust.IsAdjustable (MonitorAdjustAttribute.CurrentModeCustomized))
						throw new InvalidOperationException ("CurrentModeCustomized not adjustable");
					
					mSetAttribs.CurrentModeCustomized = value;
					mDirty = true;
				}
			}
			
			/// <summary>
			/// This property is read-only because the interface offers no setter for pruning. The
			/// value comes from the driver each time.
			/// </summary>
			bool IMonitorAdjust.OutsideWindowsPruning {
				get {
					if (!ThisIMonitorAdjust.IsSupported (MonitorAdjustAttribute.OutsideWindowsPruning))
						throw new InvalidOperationException ("OutsideWindowsPruning not supported");

					GetMonitorAdjustDestinationAttributes att = new GetMonitorAdjustDestinationAttributes (mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle, mFeature.Sources[0].Index);
					
					return att.OutsideWindowsPruning;
				}
			}
			
			CustomizationCommand IMonitorAdjust.CustomizationCommand {
				set {
					if (!ThisIMonitorAdjust.IsAdjustable (MonitorAdjustAttribute.CustomizationCommand))
						throw new InvalidOperationException ("CustomizationCommand not adjustable");
					
					// The enum is stored as its integer value in the pending attributes. Like the
					// other setters, it throws before staging if the attribute is not adjustable.
					mSetAttribs.CustomizationCommand = ((int) value);
					mDirty = true;
				}
			}
			
			ImageCommand IMonitorAdjust.ImageCommand {
				set {
					if (!ThisIMonitorAdjust.IsAdjustable (MonitorAdjustAttribute.ImageCommand))
						throw new InvalidOperationException ("ImageCommand not adjustable");
					
					// An image command is staged like an attribute, so a single Apply sends it
					// together with any other pending values.
					mSetAttribs.ImageCommand = ((int) value);
					mDirty = true;
				}
			}
			
			event FeatureChangeHandler IMonitorAdjust.MonitorAdjustChanged {
				add {
					// Subscriptions are registered with Feature against the underlying feature,
					// not stored on this wrapper.
					Feature.AttachFeatureChangeNotification (mFeature, value);
				}
				
				remove {
					Feature.DetachFeatureChangeNotification (mFeature, value);
				}
			}

			// Implementation of IApplicable
			
			IStateApplier IApplicable.StateApplier {
				get {
					// An empty updater array is passed, so the state applier comes purely from the
					// underlying feature.
					return mFeature.GetIApplicable (new IAttributesUpdater[0]).StateApplier;
				}
			}
			
			IAttributesApplier[] IApplicable.AttributesAppliers {
				get {
					ArrayList list = new ArrayList ();
					
					foreach (IAttributesApplier applier in mFeature.GetIApplicable (new IAttributesUpdater[0]).AttributesAppliers)
						list.Add (applier);
					
					// This object is appended after the feature's own appliers, so its staged
					// attributes appear last in the list.
					list.Add (this);
					
					return (IAttributesApplier[]) list.ToArray (typeof (IAttributesApplier));
				}
			}
			
			void IApplicable.OnCompletion (object sender, bool stateApplied, bool attributesApplied)
			{
				// The flags combine whatever was applied. For example, stateApplied false and
				// attributesApplied true yield FeatureChanges.Attributes alone, which is then
				// reported through Feature.OnFeatureChange.
				FeatureChanges changes = FeatureChanges.None;
				
				if (stateApplied)
					changes = changes | FeatureChanges.State;
					
				if (attributesApplied)
					changes = changes | FeatureChanges.Attributes;
					
				Feature.OnFeatureChange (mFeature, sender, changes);
			}
			
			// Implementation of IAttributesApplier
			
			bool IApplier.IsDirty {
				get {
					return mDirty;
				}
			}
			
			bool IApplier.Test (out ICompletionTask[] tasks)
			{
				bool retVal = false;
				
				// Test leaves mDirty and the staged values unchanged, so a later Apply still sends
				// them.
				retVal = mSetAttribs.Test ();

				tasks = CompletionTask.FromDriverData (mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);

				return retVal;
			}
			
			bool IApplier.Apply (out ICompletionTask[] tasks)
			{
				bool retVal = false;
				
				retVal = mSetAttribs.Apply ();

				// Completion tasks returned by the driver are converted against the adapter's
				// display so the caller can run them after applying.
				tasks = CompletionTask.FromDriverData (mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);

				// The dirty flag is cleared whatever Apply returned.
				mDirty =  false;

				return retVal;
			}
			
			void IApplier.Reset ()
			{
				mDirty = false;
				// Rebuilding the attribute set drops every staged value, and it is built for the
				// current destinations.
				mSetAttribs = new SetMonitorAdjustDestinationsAttributes (mFeature.Adapter.SafeDisplay.Name, (uint) mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Destinations));
			}
		
			private IMonitorAdjust ThisIMonitorAdjust {
				get {
					return this;
				}
			}
		}		
	}
}
