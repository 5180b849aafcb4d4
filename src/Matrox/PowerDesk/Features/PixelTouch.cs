/*
 * Exposes the PixelTouch display feature in two layers: static queries for support, availability,
 * supported outputs and active instances, and a private wrapper around one IFeature. Each wrapper
 * property read checks a per-instance user setting first and falls back to a driver attribute
 * request. Each property write is staged in one of two pending setters (source or destination) and
 * marked with a dirty flag. The apply framework then calls Test or Apply, which send both setters,
 * gather their completion tasks, clear the flags and persist to settings each attribute the driver
 * reports as applied. Reset discards staged values by rebuilding the setters.
 */
using System;
using System.Collections;
using System.Drawing;


using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Settings;
using Matrox.PowerDesk.Escapes;

//********************************
// Namespace Matrox.PowerDesk.Features
//********************************

namespace Matrox.PowerDesk.Features {

	//********************************
	// PixelTouch
	//********************************
	public sealed class PixelTouch {
		/// <summary>
		/// Private constructor, so the class is used only through its static members.
		/// </summary>
		private PixelTouch () {}
		
		public static bool IsSupported () {
			return Feature.IsSupported (FeatureType.PixelTouch);
		}
		public static bool IsSupported (IPowerDeskCompatibleAdapter adapter) {
			return Feature.IsSupported (FeatureType.PixelTouch, adapter);
		}
		
		public static bool IsAvailable () {
			return Feature.IsAvailable (FeatureType.PixelTouch);
		}
		public static bool IsAvailable (IPowerDeskCompatibleAdapter adapter) {
			return Feature.IsAvailable (FeatureType.PixelTouch, adapter);
		}
		
		/// <summary>
		/// Concatenates the per-adapter lists for every adapter in PowerDeskCompatibleAdapter.All,
		/// in enumeration order; an adapter with no supported combinations contributes nothing.
		/// </summary>
		public static IAttachedOutput[] GetAllSupportedOutputs () {
			ArrayList outputs = new ArrayList ();
			foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All) {
				outputs.AddRange (GetAllSupportedOutputs (adapter));
			}
			return (IAttachedOutput [])outputs.ToArray (typeof (IAttachedOutput));
		}
		
		/// <summary>
		/// Each supported PixelTouch source combination must hold exactly one output. A combination
		/// of any other length aborts the whole call with ApplicationException rather than being
		/// skipped.
		/// </summary>
		public static IAttachedOutput[] GetAllSupportedOutputs (IPowerDeskCompatibleAdapter adapter) {
			ArrayList outputs = new ArrayList ();
			foreach (IOutput[] combination in Feature.GetAllSupportedSourceCombinations (FeatureType.PixelTouch, adapter)) {
				if (combination.Length != 1) {
					throw new System.ApplicationException ("Invalid combination");
				}
				outputs.Add (AttachedOutput.FromOutput (combination[0]));
			}
			return (IAttachedOutput [])outputs.ToArray (typeof (IAttachedOutput));
		}
		
		/// <summary>
		/// Rebuilds the supported list for the output's own adapter on every call and compares with
		/// Equals. A null output fails on the PowerDeskCompatibleAdapter access.
		/// </summary>
		public static bool IsOutputValid (IAttachedOutput output) {
			foreach (IAttachedOutput current in GetAllSupportedOutputs (output.PowerDeskCompatibleAdapter)) {
				if (current.Equals (output)) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Each call wraps every active feature in a new wrapper, so repeated calls return distinct
		/// objects, each with its own staged changes.
		/// </summary>
		public static IPixelTouch[] GetAllActiveInstances () {
			ArrayList pixelTouchInstances = new ArrayList ();
			foreach (IFeature feature in Feature.GetAllActiveInstances (FeatureType.PixelTouch)) {
				pixelTouchInstances.Add (new IPixelTouchImpl (feature));
			}
			return (IPixelTouch [])pixelTouchInstances.ToArray (typeof (IPixelTouch));
		}

		public static IPixelTouch[] GetAllActiveInstances (IPowerDeskCompatibleAdapter adapter) {
			ArrayList pixelTouchInstances = new ArrayList ();
			foreach (IFeature feature in Feature.GetAllActiveInstances (FeatureType.PixelTouch, adapter)) {
				pixelTouchInstances.Add (new IPixelTouchImpl (feature));
			}
			return (IPixelTouch [])pixelTouchInstances.ToArray (typeof (IPixelTouch));
		}

		/// <summary>
		/// Unlike GetAllActiveInstances, this wraps a feature obtained from Feature.FromOutputs for
		/// the given output rather than an already active feature.
		/// </summary>
		internal static IPixelTouch FromOutput(IAttachedOutput output) {
			return new IPixelTouchImpl(output);
		}
		
		//********************************
		// IPixelTouchImpl
		//********************************
		private class IPixelTouchImpl : MarshalByRefObject, IPixelTouch, IApplicable, IAttributesApplier, IApplier, IAttributesUpdater {
			/// <summary>
			/// Attribute bits tested against the source masks (Zoom, Origin) and destination masks
			/// (Type, PanningStyle). The same bits are checked in Supported, Adjustable and on
			/// AppliedAttributes in Apply.
			/// </summary>
			private const int SourceZoomAttribute = 0x2;
			private const int SourceOriginAttribute = 0x4;
			private const int DestinationTypeAttribute = 0x20000;
			private const int DestinationPanningStyleAttribute = 0x40000;
			/// <summary>
			/// These are bits of SupportedZoomFactors, separate from the attribute bits above even
			/// though their values match.
			/// </summary>
			private const int ZoomFactorX2Mask = 0x2;
			private const int ZoomFactorX4Mask = 0x4;
			/// <summary>
			/// The only bit of SupportedZoomTypes that is examined; it maps to
			/// PixelTouchZoomType.Hardware.
			/// </summary>
			private const int DriverScalingZoomTypeMask = 0x1;

			/// <summary>
			/// Every driver request is built from this feature's adapter display name, its handle
			/// cast to uint, and its source or destination outputs.
			/// </summary>
			private IFeature mFeature;

			/// <summary>
			/// Pending setters that the property setters write into and that Test and Apply send.
			/// Reset replaces them, which drops any staged values.
			/// </summary>
			private SetPixelTouchSourcesAttributes mSetSourceAttribs;
			private SetPixelTouchDestinationsAttributes mSetDestinationAttribs;
			
			/// <summary>
			/// Each dirty flag marks a property written since the last Apply or Reset. Its paired
			/// mNew value is what Apply stores in user settings once that attribute is reported
			/// applied.
			/// </summary>
			private bool mCurrentZoomDirty = false;
			private PixelTouchZoomFactor mNewCurrentZoom = PixelTouchZoomFactor.ZoomX2;
			private bool mOriginDirty = false;
			private Point mNewOrigin = Point.Empty;
			private bool mPanningStyleDirty = false;
			private PixelTouchPanningStyle mNewPanningStyle = PixelTouchPanningStyle.Center;
			private bool mZoomTypeDirty = false;
			private PixelTouchZoomType mNewZoomType = PixelTouchZoomType.Hardware;

			/// <summary>
			/// Null and non-PixelTouch features are rejected before the setters are built, because
			/// building them reads the feature's adapter, handle and outputs.
			/// </summary>
			public IPixelTouchImpl(IFeature feature) {
				if (feature == null) {
					throw new System.ArgumentNullException ("feature");
				}
				if (feature.Type != FeatureType.PixelTouch) {
					throw new System.ArgumentException ("Not a PixelTouch feature");
				}
				mFeature = feature;
				
				// Sources go to the source setter and destinations to the destination setter, each
				// as an OutputCombination.
				mSetSourceAttribs = new SetPixelTouchSourcesAttributes (mFeature.Adapter.SafeDisplay.Name, (uint)mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Sources));
				mSetDestinationAttribs = new SetPixelTouchDestinationsAttributes (mFeature.Adapter.SafeDisplay.Name, (uint)mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Destinations));
			}

			/// <summary>
			/// There is no null check here; a null output fails on the member access. The single
			/// output is passed in both output lists of Feature.FromOutputs.
			/// </summary>
			public IPixelTouchImpl(IAttachedOutput output) {
				mFeature = Feature.FromOutputs (FeatureType.PixelTouch, output.PowerDeskCompatibleAdapter, new IAttachedOutput[] {output}, new IOutput[] {output});
				
				mSetSourceAttribs = new SetPixelTouchSourcesAttributes (mFeature.Adapter.SafeDisplay.Name, (uint)mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Sources));
				mSetDestinationAttribs = new SetPixelTouchDestinationsAttributes (mFeature.Adapter.SafeDisplay.Name, (uint)mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Destinations));
			}

			bool IPixelTouch.Active {
				get {
					return mFeature.Active;
				}
				set {
					mFeature.Active = value;
				}
			}
			
			IPowerDeskCompatibleAdapter IPixelTouch.Adapter {
				get {
					return mFeature.Adapter;
				}
			}
			
			/// <summary>
			/// Relies on at least one source and builds a new attached output from the first source
			/// on every read.
			/// </summary>
			IAttachedOutput IPixelTouch.Output {
				get {
					return AttachedOutput.FromOutput (mFeature.Sources[0]);
				}
			}

			/// <summary>
			/// Issues fresh capability requests on each read and maps the four bits in the fixed
			/// order Zoom, Origin, Type, PanningStyle. For example, source mask 0x6 with
			/// destination mask 0x40000 yields Zoom, Origin, PanningStyle.
			/// </summary>
			PixelTouchAttribute[] IPixelTouch.Supported {
				get {
					ArrayList supportedAttributes = new ArrayList ();

					FindFeatureSourceSupportedAttributes sourceSupportedAttributes = new FindFeatureSourceSupportedAttributes(
						mFeature.Adapter.SafeDisplay.Name,
						(uint)mFeature.Handle, 
						Feature.OutputCombination.FromOutputs (mFeature.Sources)
					);
					
					FindFeatureDestinationSupportedAttributes destinationSupportedAttributes = new FindFeatureDestinationSupportedAttributes(
						mFeature.Adapter.SafeDisplay.Name,
						(uint)mFeature.Handle,
						Feature.OutputCombination.FromOutputs (mFeature.Destinations)
					);

					if ((sourceSupportedAttributes.SupportedAttributes & SourceZoomAttribute) == SourceZoomAttribute) {
						supportedAttributes.Add (PixelTouchAttribute.Zoom);
					}
					
					if ((sourceSupportedAttributes.SupportedAttributes & SourceOriginAttribute) == SourceOriginAttribute) {
						supportedAttributes.Add (PixelTouchAttribute.Origin);
					}
					
					if ((destinationSupportedAttributes.SupportedAttributes & DestinationTypeAttribute) == DestinationTypeAttribute) {
						supportedAttributes.Add (PixelTouchAttribute.Type);
					}
					
					if ((destinationSupportedAttributes.SupportedAttributes & DestinationPanningStyleAttribute) == DestinationPanningStyleAttribute) {
						supportedAttributes.Add (PixelTouchAttribute.PanningStyle);
					}

					return (PixelTouchAttribute[])supportedAttributes.ToArray (typeof (PixelTouchAttribute));
				}
			}
			
			/// <summary>
			/// Same mapping as Supported but over the adjustable masks. Setters check this list
			/// while getters check Supported, so an attribute can be readable but rejected on
			/// write.
			/// </summary>
			PixelTouchAttribute[] IPixelTouch.Adjustable {
				get {
					ArrayList adjustableAttributes = new ArrayList ();

					FindFeatureSourcesAdjustableAttributes sourcesAdjustableAttributes = new FindFeatureSourcesAdjustableAttributes (
						mFeature.Adapter.SafeDisplay.Name, 
						(uint)mFeature.Handle, 
						Feature.OutputCombination.FromOutputs (mFeature.Sources)
					);
					
					FindFeatureDestinationsAdjustableAttributes destinationsAdjustableAttributes = new FindFeatureDestinationsAdjustableAttributes (
						mFeature.Adapter.SafeDisplay.Name, 
						(uint)mFeature.Handle, 
						Feature.OutputCombination.FromOutputs (mFeature.Destinations)
					);
					
					if ((sourcesAdjustableAttributes.AdjustableAttributes & SourceZoomAttribute) == SourceZoomAttribute) {
						adjustableAttributes.Add (PixelTouchAttribute.Zoom);
					}
					
					if ((sourcesAdjustableAttributes.AdjustableAttributes & SourceOriginAttribute) == SourceOriginAttribute) {
						adjustableAttributes.Add (PixelTouchAttribute.Origin);
					}
					
					if ((destinationsAdjustableAttributes.AdjustableAttributes & DestinationTypeAttribute) == DestinationTypeAttribute) {
						adjustableAttributes.Add (PixelTouchAttribute.Type);
					}
					
					if ((destinationsAdjustableAttributes.AdjustableAttributes & DestinationPanningStyleAttribute) == DestinationPanningStyleAttribute) {
						adjustableAttributes.Add (PixelTouchAttribute.PanningStyle);
					}

					return (PixelTouchAttribute[])adjustableAttributes.ToArray (typeof (PixelTouchAttribute));
				}
			}
			
			/// <summary>
			/// Linear scan of a freshly built Supported array, so every call repeats both
			/// capability requests. Every guarded getter pays this cost.
			/// </summary>
			bool IPixelTouch.IsSupported (PixelTouchAttribute attrib) {
				foreach (PixelTouchAttribute supportedAttrib in this.ThisIPixelTouch.Supported) {
					if (supportedAttrib == attrib) {
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Same as IsSupported but over a freshly built Adjustable array; every property setter
			/// calls it.
			/// </summary>
			bool IPixelTouch.IsAdjustable (PixelTouchAttribute attrib) {
				foreach (PixelTouchAttribute adjustableAttrib in this.ThisIPixelTouch.Adjustable) {
					if (adjustableAttrib == attrib) {
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// True only when this feature's handle is at index 0 of the destination stack for the
			/// first source's index. If the handle is absent, IndexOf returns -1, so the result is
			/// false.
			/// </summary>
			bool IPixelTouch.OnTop {
				get {
					GetFeatureDestinationStack featureDestinationStack = new GetFeatureDestinationStack (mFeature.Adapter.SafeDisplay.Name, mFeature.Sources[0].Index);
					ArrayList features = featureDestinationStack.Features;
					return features.IndexOf (mFeature.Handle) == 0;
				}
				// Only true is accepted. The change takes effect immediately rather than being
				// staged, and the setter throws when the reported DestinationsBroughtToTop
				// compares unequal (!=) to the source combination.
				set {
					if (value == false) {
						throw new InvalidOperationException ("Can't set thje OnTop property to false");
					}
					BringFeatureToTop  bringFeatureToTop = new BringFeatureToTop (
						mFeature.Adapter.SafeDisplay.Name,
						(uint)mFeature.Handle,
						Feature.OutputCombination.FromOutputs (mFeature.Sources)
						);
					if (bringFeatureToTop.DestinationsBroughtToTop != Feature.OutputCombination.FromOutputs (mFeature.Sources)) {
						throw new System.ApplicationException ("Bringing feature to the top of the feature stack failed.");
					}					
				}
			}
			
			/// <summary>
			/// Reads the first source's attributes and maps the X2 and X4 bits. For example,
			/// SupportedZoomFactors 0x6 yields ZoomX2 and ZoomX4, while 0x4 yields only ZoomX4.
			/// </summary>
			PixelTouchZoomFactor[] IPixelTouch.SupportedZooms {
				get {
					if (!this.ThisIPixelTouch.IsSupported (PixelTouchAttribute.Zoom)) {
						throw new InvalidOperationException ("SupportedZooms not supported");
					}

					GetPixelTouchSourceAttributes sourceAttribs = new GetPixelTouchSourceAttributes(
						mFeature.Adapter.SafeDisplay.Name,
						(uint)mFeature.Handle,
						mFeature.Sources[0].Index
					);

					ArrayList supportedZooms = new ArrayList ();
					
					if ((sourceAttribs.SupportedZoomFactors & ZoomFactorX2Mask) == ZoomFactorX2Mask) {
						supportedZooms.Add (PixelTouchZoomFactor.ZoomX2);
					}
					if ((sourceAttribs.SupportedZoomFactors & ZoomFactorX4Mask) == ZoomFactorX4Mask) {
						supportedZooms.Add (PixelTouchZoomFactor.ZoomX4);
					}
					return (PixelTouchZoomFactor[])supportedZooms.ToArray (typeof (PixelTouchZoomFactor));
				}
			}
			
			/// <summary>
			/// A stored per-instance setting takes precedence over the driver's current value, and
			/// the driver is asked only when no setting exists. After a successful Apply, the
			/// getter therefore returns the persisted value.
			/// </summary>
			PixelTouchZoomFactor IPixelTouch.CurrentZoom {
				get {
					if (!this.ThisIPixelTouch.IsSupported (PixelTouchAttribute.Zoom)) {
						throw new InvalidOperationException ("CurrentZoom not supported");
					}
					
					ISettingsEditor editor = UserSettings.GetSettingsEditor ();
					object instance = new Feature.FeatureInstance (mFeature);
					object setting = editor.GetSettingEx ("Feature.PixelTouch.CurrentZoom", instance);
					if (setting != null) {
						return (PixelTouchZoomFactor)setting;
					} else {
						GetPixelTouchSourceAttributes sourceAttribs = new GetPixelTouchSourceAttributes(mFeature.Adapter.SafeDisplay.Name, (uint)mFeature.Handle, mFeature.Sources[0].Index);
						return (PixelTouchZoomFactor)sourceAttribs.ZoomFactor;
					}
				}
				// Only stages the value. Nothing is sent until Apply, and the getter keeps
				// returning the old setting or driver value until then.
				set {
					if (!this.ThisIPixelTouch.IsAdjustable (PixelTouchAttribute.Zoom)) {
						throw new InvalidOperationException ("CurrentZoom not adjustable");
					}
					mSetSourceAttribs.ZoomFactor = (int)value;
					mNewCurrentZoom = value;
					mCurrentZoomDirty = true;
				}
			}

			/// <summary>
			/// Same settings-first read as CurrentZoom, falling back to the source attributes'
			/// Origin.
			/// </summary>
			Point IPixelTouch.Origin {
				get {
					if (!this.ThisIPixelTouch.IsSupported (PixelTouchAttribute.Origin)) {
						throw new InvalidOperationException ("Origin not supported");
					}
					
					ISettingsEditor editor = UserSettings.GetSettingsEditor ();
					object instance = new Feature.FeatureInstance (mFeature);
					object setting = editor.GetSettingEx ("Feature.PixelTouch.Origin", instance);
					if (setting != null) {
						return (Point)setting;
					} else {
						GetPixelTouchSourceAttributes sourceAttribs = new GetPixelTouchSourceAttributes(mFeature.Adapter.SafeDisplay.Name, (uint)mFeature.Handle, mFeature.Sources[0].Index);
						return sourceAttribs.Origin;
					}
				}
				// Staged like CurrentZoom; Point values are passed through unchecked.
				set {
					if (!this.ThisIPixelTouch.IsAdjustable (PixelTouchAttribute.Origin)) {
						throw new InvalidOperationException ("Origin not adjustable");
					}
					mSetSourceAttribs.Origin = value;
					mNewOrigin = value;
					mOriginDirty = true;
				}
			}

			/// <summary>
			/// Panning style is read from the destination attributes request, which is still
			/// indexed by the first source's index.
			/// </summary>
			PixelTouchPanningStyle IPixelTouch.PanningStyle {
				get {
					if (!this.ThisIPixelTouch.IsSupported (PixelTouchAttribute.PanningStyle)) {
						throw new InvalidOperationException ("PanningStyle not supported");
					}
					
					ISettingsEditor editor = UserSettings.GetSettingsEditor ();
					object instance = new Feature.FeatureInstance (mFeature);
					object setting = editor.GetSettingEx ("Feature.PixelTouch.PanningStyle", instance);
					if (setting != null) {
						return (PixelTouchPanningStyle)setting;
					} else {
						GetPixelTouchDestinationAttributes destinationAttribs = new GetPixelTouchDestinationAttributes(mFeature.Adapter.SafeDisplay.Name, (uint)mFeature.Handle, mFeature.Sources[0].Index);
						return (PixelTouchPanningStyle)destinationAttribs.PanningStyle;
					}
				}
				set {
					if (!this.ThisIPixelTouch.IsAdjustable (PixelTouchAttribute.PanningStyle)) {
						throw new InvalidOperationException ("PanningStyle not adjustable");
					}
					mSetDestinationAttribs.PanningStyle = (int)value;
					mNewPanningStyle = value;
					mPanningStyleDirty = true;
				}
			}
			
			/// <summary>
			/// Because only bit 0x1 is checked, the result is either empty or holds just Hardware.
			/// </summary>
			PixelTouchZoomType[] IPixelTouch.SupportedZoomTypes {
				get {
					if (!this.ThisIPixelTouch.IsSupported (PixelTouchAttribute.Type)) {
						throw new InvalidOperationException ("SupportedZoomTypes not supported");
					}

					GetPixelTouchDestinationAttributes destinationAttribs = new GetPixelTouchDestinationAttributes(
						mFeature.Adapter.SafeDisplay.Name,
						(uint)mFeature.Handle,
						mFeature.Sources[0].Index
					);

					ArrayList supportedZoomTypes = new ArrayList ();
					
					if ((destinationAttribs.SupportedZoomTypes & DriverScalingZoomTypeMask) == DriverScalingZoomTypeMask) {
						supportedZoomTypes.Add (PixelTouchZoomType.Hardware);
					}
					return (PixelTouchZoomType[])supportedZoomTypes.ToArray (typeof (PixelTouchZoomType));
				}
			}

			/// <summary>
			/// Same settings-first read, falling back to the destination attributes' ZoomType.
			/// </summary>
			PixelTouchZoomType IPixelTouch.ZoomType {
				get {
					if (!this.ThisIPixelTouch.IsSupported (PixelTouchAttribute.Type)) {
						throw new InvalidOperationException ("ZoomType not supported");
					}
					
					ISettingsEditor editor = UserSettings.GetSettingsEditor ();
					object instance = new Feature.FeatureInstance (mFeature);
					object setting = editor.GetSettingEx ("Feature.PixelTouch.ZoomType", instance);
					if (setting != null) {
						return (PixelTouchZoomType)setting;
					} else {
						GetPixelTouchDestinationAttributes destinationAttribs = new GetPixelTouchDestinationAttributes(mFeature.Adapter.SafeDisplay.Name, (uint)mFeature.Handle, mFeature.Sources[0].Index);
						return (PixelTouchZoomType)destinationAttribs.ZoomType;
					}
				}
				// Stages into the destination setter, like PanningStyle.
				set {
					if (!this.ThisIPixelTouch.IsAdjustable (PixelTouchAttribute.Type)) {
						throw new InvalidOperationException ("ZoomType not adjustable");
					}
					mSetDestinationAttribs.ZoomType = (int)value;
					mNewZoomType = value;
					mZoomTypeDirty = true;
				}
			}

			//********************************
			// EVENTS
			event FeatureChangeHandler IPixelTouch.PixelTouchChanged {
				// Handlers are registered with Feature against the wrapped feature rather than
				// held by this wrapper; removal goes through the same registry.
				add {
					Feature.AttachFeatureChangeNotification(mFeature, value);
				}
				remove {
					Feature.DetachFeatureChangeNotification(mFeature, value);
				}
			}

			/// <summary>
			/// Passes this wrapper as the attributes updater, so the framework built from the
			/// feature can call UpdateAttributes on it.
			/// </summary>
			IStateApplier IApplicable.StateApplier {
				get {
					return mFeature.GetIApplicable (new IAttributesUpdater[] {this}).StateApplier;
				}
			}
			
			/// <summary>
			/// Appends this wrapper after the feature's own attribute appliers, so the PixelTouch
			/// setters are listed last.
			/// </summary>
			IAttributesApplier[] IApplicable.AttributesAppliers {
				get {
					ArrayList appliers = new ArrayList();
					foreach (IAttributesApplier applier in mFeature.GetIApplicable (new IAttributesUpdater[] {this}).AttributesAppliers) {
						appliers.Add (applier);
					}
					appliers.Add (this);
					
					return (IAttributesApplier[])appliers.ToArray (typeof (IAttributesApplier));
				}
			}
			
			/// <summary>
			/// Builds a FeatureChanges mask from the two flags; for example, both true gives
			/// State|Attributes. The notification is raised even when the mask is None.
			/// </summary>
			void IApplicable.OnCompletion (object sender, bool stateApplied, bool attributesApplied) {
				FeatureChanges change = FeatureChanges.None;
				if (stateApplied) {
					change |= FeatureChanges.State;
				}
				if (attributesApplied) {
					change |= FeatureChanges.Attributes;
				}
				Feature.OnFeatureChange (mFeature, sender, change);
			}

			/// <summary>
			/// True when any property setter ran since the last Apply or Reset, including writes
			/// made by UpdateAttributes.
			/// </summary>
			bool IApplier.IsDirty {
				get {
					return (mCurrentZoomDirty || mOriginDirty || mPanningStyleDirty || mZoomTypeDirty);
				}
			}
			
			/// <summary>
			/// Because &amp;&amp; short-circuits, the destination Test is skipped if the source
			/// Test fails. Completion tasks are still gathered from both setters either way.
			/// </summary>
			bool IApplier.Test (out ICompletionTask[] tasks) {
				bool retVal = false;
				
				retVal = (mSetSourceAttribs.Test () && mSetDestinationAttribs.Test ());

				//****************************
				// tasks
				ArrayList taskList = new ArrayList ();
				taskList.AddRange (CompletionTask.FromDriverData (mFeature.Adapter.SafeDisplay, (gcDrvCompletionTask [])mSetSourceAttribs.CompletionTasks));
				taskList.AddRange (CompletionTask.FromDriverData (mFeature.Adapter.SafeDisplay, (gcDrvCompletionTask [])mSetDestinationAttribs.CompletionTasks));

				tasks = (ICompletionTask [])taskList.ToArray (typeof (ICompletionTask));

				return retVal;
			}

			bool IApplier.Apply (out ICompletionTask[] tasks) {
				bool retVal = false;

				// Same short-circuit as Test, so a failed source Apply skips the destination
				// Apply. The dirty flags below are cleared whatever the result.
				retVal = (mSetSourceAttribs.Apply () && mSetDestinationAttribs.Apply ());

				//****************************
				// tasks
				ArrayList taskList = new ArrayList ();
				taskList.AddRange (CompletionTask.FromDriverData (mFeature.Adapter.SafeDisplay, (gcDrvCompletionTask [])mSetSourceAttribs.CompletionTasks));
				taskList.AddRange (CompletionTask.FromDriverData (mFeature.Adapter.SafeDisplay, (gcDrvCompletionTask [])mSetDestinationAttribs.CompletionTasks));

				tasks = (ICompletionTask [])taskList.ToArray (typeof (ICompletionTask));

				//****************************
				mCurrentZoomDirty = false;
				mOriginDirty = false;
				mPanningStyleDirty = false;
				mZoomTypeDirty = false;
				
				ISettingsEditor editor = UserSettings.GetSettingsEditor ();
				object instance = new Feature.FeatureInstance (mFeature);
				// Persists only what each setter reports in AppliedAttributes. An attribute that
				// was not applied keeps its previous stored value, which the getters keep
				// returning.
				if ((mSetSourceAttribs.AppliedAttributes & SourceZoomAttribute) == SourceZoomAttribute) {
					editor.SetSettingEx ("Feature.PixelTouch.CurrentZoom", instance, mNewCurrentZoom);
				}
				if ((mSetSourceAttribs.AppliedAttributes & SourceOriginAttribute) == SourceOriginAttribute) {
					editor.SetSettingEx ("Feature.PixelTouch.Origin", instance, mNewOrigin);
				}
				if ((mSetDestinationAttribs.AppliedAttributes & DestinationTypeAttribute) == DestinationTypeAttribute) {
					editor.SetSettingEx ("Feature.PixelTouch.ZoomType", instance, mNewZoomType);
				}
				if ((mSetDestinationAttribs.AppliedAttributes & DestinationPanningStyleAttribute) == DestinationPanningStyleAttribute) {
					editor.SetSettingEx ("Feature.PixelTouch.PanningStyle", instance, mNewPanningStyle);
				}

				return retVal;
			}
			
			/// <summary>
			/// Discards staged values by clearing the flags and building fresh setters. Persisted
			/// settings are left as they are.
			/// </summary>
			void IApplier.Reset () {
				mCurrentZoomDirty = false;
				mOriginDirty = false;
				mPanningStyleDirty = false;
				mZoomTypeDirty = false;

				mSetSourceAttribs = new SetPixelTouchSourcesAttributes (mFeature.Adapter.SafeDisplay.Name, (uint)mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Sources));
				mSetDestinationAttribs = new SetPixelTouchDestinationsAttributes (mFeature.Adapter.SafeDisplay.Name, (uint)mFeature.Handle, Feature.OutputCombination.FromOutputs (mFeature.Destinations));
			}
			
			/// <summary>
			/// For each adjustable attribute the caller has not staged, reads the current value
			/// (setting or driver) and writes it back through the setter, so Apply resends a
			/// complete set. For example, if only Origin was set, zoom, panning style and zoom type
			/// are filled from current values, and all four become dirty.
			/// </summary>
			void IAttributesUpdater.UpdateAttributes () {
				if (this.ThisIPixelTouch.IsAdjustable (PixelTouchAttribute.Zoom) && !mCurrentZoomDirty) {
					this.ThisIPixelTouch.CurrentZoom = this.ThisIPixelTouch.CurrentZoom;
				}
				if (this.ThisIPixelTouch.IsAdjustable (PixelTouchAttribute.Origin) && !mOriginDirty) {
					this.ThisIPixelTouch.Origin = this.ThisIPixelTouch.Origin;
				}
				if (this.ThisIPixelTouch.IsAdjustable (PixelTouchAttribute.PanningStyle) && !mPanningStyleDirty) {
					this.ThisIPixelTouch.PanningStyle = this.ThisIPixelTouch.PanningStyle;
				}
				if (this.ThisIPixelTouch.IsAdjustable (PixelTouchAttribute.Type) && !mZoomTypeDirty) {
					this.ThisIPixelTouch.ZoomType = this.ThisIPixelTouch.ZoomType;
				}
			}

			/// <summary>
			/// Casts to the interface so that the explicitly implemented members can be called from
			/// within the class.
			/// </summary>
			private IPixelTouch ThisIPixelTouch {
				get {
					return this;
				}
			}
			
		} // IPixelTouchImpl

	} // PixelTouch
}
