/*
 * Wraps the shared feature layer for the zoom feature. Static queries say whether zoom is
 * supported or available, and which source and destination output combinations are valid.
 * Instances wrap an active feature, or one resolved from outputs, behind the zoom interface. Each
 * instance lazily creates and caches one attributes object per source or destination output.
 * Attribute setters stage values into a driver request and mark them dirty; the applier pipeline
 * later calls Test or Apply, and Apply sends the request and saves the applied values to user
 * settings. Getters prefer a saved user setting and fall back to the driver, and a dual-head
 * wrapper builds a zoom from output 0 to output 1 of one adapter and forwards everything to it.
 */
using System;
using System.Drawing;
using System.Collections;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Settings;

namespace Matrox.PowerDesk.Features
{
    /// <summary>
    /// Exposes information and methods to manage the zoom feature.
    /// </summary>
    public sealed class Zoom
    {

		// This class only has static methods. It can't be instantiated.
		private Zoom()
		{
		}

		/// <summary>
		/// Indicates if the zoom feature is supported.
		/// </summary>
		/// <returns>True if the zoom feature is supported, false otherwise.</returns>
		public static bool IsSupported()
		{
			// Each support and availability query delegates to the shared feature layer with the
			// zoom type; the overloads differ only in narrowing the check to an adapter or to a
			// display setup.
			return Feature.IsSupported(FeatureType.Zoom);
		}

		/// <summary>
		/// Indicates if the zoom feature is supported for the specified adapter.
		/// </summary>
		/// <param name="adapter">The target adapter.</param>
		/// <returns>True if the zoom feature is supported, false otherwise.</returns>
		public static bool IsSupported(IPowerDeskCompatibleAdapter adapter)
		{
			return Feature.IsSupported(FeatureType.Zoom, adapter);
		}

		/// <summary>
		/// Indicates if the zoom feature is supported for the specified display configuration.
		/// </summary>
		/// <param name="adapter">The target adapter.</param>
		/// <param name="setup">The display configuration.</param>
		/// <returns>True if the zoom feature is supported, false otherwise.</returns>
		public static bool IsSupported(IPowerDeskCompatibleAdapter adapter, DisplaySetup setup)
		{
			// The shared call takes the setup before the adapter, the reverse of this method's
			// parameter order.
			return Feature.IsSupported(FeatureType.Zoom, setup, adapter);
		}

		/// <summary>
		/// Indicates if the zoom feature is available.
		/// </summary>
		/// <returns>True if the zoom feature is available, false otherwise.</returns>
		public static bool IsAvailable()
		{
			return Feature.IsAvailable(FeatureType.Zoom);
		}

		/// <summary>
		/// Indicates if the zoom feature is available for the specified adapter.
		/// </summary>
		/// <param name="adapter">The target adapter.</param>
		/// <returns>True if the zoom feature is available, false otherwise.</returns>
		public static bool IsAvailable(IPowerDeskCompatibleAdapter adapter)
		{
			return Feature.IsAvailable(FeatureType.Zoom, adapter);
		}

		/// <summary>
		/// Gets all the combinations of valid sources on all adapters.
		/// </summary>
		/// <returns>An array of the valid combinations of sources.</returns>
		public static IAttachedOutput[][] GetAllSupportedSourceCombinations()
		{
			// Concatenates every adapter's combinations into one flat list, so the result does not
			// record which adapter a combination came from; with no adapters it is an empty array.
			ArrayList combinations = new ArrayList();
		    foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All)
			{
				combinations.AddRange(GetAllSupportedSourceCombinations(adapter));
			}
			// Passing IAttachedOutput[] as the element type makes ToArray build a jagged typed
			// array rather than object[], which the cast requires.
			return (IAttachedOutput[][])combinations.ToArray(typeof(IAttachedOutput[]));
		}

		/// <summary>
		/// Gets all the combinations of valid sources on the specified adapter.
		/// </summary>
		/// <param name="adapter">The target adapter.</param>
		/// <returns>An array of the valid combinations of sources.</returns>
		public static IAttachedOutput[][] GetAllSupportedSourceCombinations(IPowerDeskCompatibleAdapter adapter)
		{
			ArrayList combinations = new ArrayList();
			ArrayList combination;
            // The shared layer returns plain outputs; each one is wrapped as an attached output so
            // the result matches the source type used by validation and construction.
            foreach (IOutput[] outputs in Feature.GetAllSupportedSourceCombinations(FeatureType.Zoom, adapter))
			{
				combination = new ArrayList();
				foreach (IOutput output in outputs)
				{
					combination.Add(AttachedOutput.FromOutput(output));
				}
				// Each inner combination becomes its own typed array and keeps the order the
				// shared layer returned.
				combinations.Add((IAttachedOutput[])combination.ToArray(typeof(IAttachedOutput)));
			}
			return (IAttachedOutput[][])combinations.ToArray(typeof(IAttachedOutput[]));
		}

		/// <summary>
		/// Gets all the combinations of valid destinations for the specified source outputs on
		/// the specified adapter.
		/// </summary>
		/// <param name="adapter">The target adapter.</param>
		/// <param name="sources">The source outputs.</param>
		/// <returns>An array of the valid combinations of destinations.</returns>
		public static IOutput[][] GetAllSupportedDestinationCombinations(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources)
		{
			return Feature.GetAllSupportedDestinationCombinations(FeatureType.Zoom, adapter, sources);
		}

		/// <summary>
		/// Indicates if the specified source outputs combination is valid.
		/// </summary>
		/// <param name="adapter">The target adapter.</param>
		/// <param name="sources">The source outputs.</param>
		/// <returns>True if the combination of source outputs is valid, false otherwise.</returns>
		public static bool IsSourceCombinationValid(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources)
		{
			// Validity is membership: the sources must match one supported combination as compared
			// by ArrayAlgos.Equals. The list is recomputed from the adapter on every call, and if
			// nothing matches, including when no combination is supported, the result is false.
			foreach (IAttachedOutput[] goodCombination in GetAllSupportedSourceCombinations(adapter))
			{
				if (ArrayAlgos.Equals(goodCombination, sources))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Indicates if the specified destination outputs combination is valid for
		/// the specified source outputs combination on the specified adapter.
		/// </summary>
		/// <param name="adapter">The target adapter.</param>
		/// <param name="sources">The source outputs.</param>
		/// <param name="destinations">The destination outputs.</param>
		/// <returns>True if the combination of destination outputs is valid, false otherwise.</returns>
		public static bool IsDestinationCombinationValid(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources, IOutput[] destinations)
		{
			return Feature.IsDestinationCombinationValid(FeatureType.Zoom, adapter, sources, destinations);
		}

		/// <summary>
		/// Gets the IZoom instances for all active zoom features on all adapters.
		/// </summary>
		/// <returns>An array of the active zoom features or an empty array if none are active.</returns>
		internal static IZoom[] GetAllActiveInstances()
		{
			ArrayList zooms = new ArrayList();
			
			// Each active generic feature is wrapped; the wrapper constructor re-checks the type
			// and throws if anything other than a zoom feature comes back.
			foreach (IFeature feature in Feature.GetAllActiveInstances(FeatureType.Zoom))
			{
				// A fresh wrapper is created on every call, so attribute caches and staged changes
				// on wrappers from an earlier call are not carried over.
				zooms.Add(new IZoomImpl(feature));
			}

			return (IZoom[])zooms.ToArray(typeof(IZoom));
		}

		/// <summary>
		/// Gets the IZoom instances for all active zoom features on the specified adapter.
		/// </summary>
		/// <param name="adapter">The target adapter.</param>
		/// <returns>An array of the active zoom features or an empty array if none are active.</returns>
		internal static IZoom[] GetAllActiveInstances(IPowerDeskCompatibleAdapter adapter)
		{
			ArrayList zooms = new ArrayList();
			
			foreach (IFeature feature in Feature.GetAllActiveInstances(FeatureType.Zoom, adapter))
			{
				zooms.Add(new IZoomImpl(feature));
			}

			return (IZoom[])zooms.ToArray(typeof(IZoom));
		}

        /// <summary>
        /// Gets an IZoom instance for the zoom feature associated with the specified output combinations
        /// on the specified adapter.
        /// </summary>
        /// <param name="adapter">The target adapter.</param>
        /// <param name="sources">The source outputs.</param>
        /// <param name="destinations">The destination outputs.</param>
        /// <returns>An instance of the specified zoom feature wrapped in an IZoom interface.</returns>
        internal static IZoom FromOutputs(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources, IOutput[] destinations)
		{
            // The underlying feature is resolved from the outputs once, here, and is not looked up
            // again later.
            return new IZoomImpl(adapter, sources, destinations);
		}

		/// <summary>
		/// Adapts a generic feature to the zoom interface and takes part in the apply pipeline as
		/// an applicable object. The two tables cache one attributes object per source and per
		/// destination, which is how staged changes survive between a setter call and the later
		/// apply.
		/// </summary>
		private class IZoomImpl : IZoom, IApplicable
		{
		    /// <summary>
		    /// Keyed by the source object passed to GetSourceAttributes, so lookups depend on that
		    /// key's equality and hash code.
		    /// </summary>
		    private readonly Hashtable mSourceAttributes = new Hashtable();
		    private readonly Hashtable mDestinationAttributes = new Hashtable();
		    private IFeature mFeature;

			public IZoomImpl(IFeature feature)
			{
				// Rejects null and non-zoom features up front, so the attribute requests built
				// later from this feature's handle target a zoom feature.
				if (feature == null)
				{
					throw new ArgumentNullException("feature");
				}
				if (feature.Type != FeatureType.Zoom)
				{
					throw new ArgumentException("Not a Zoom feature");
				}
				mFeature = feature;
			}

			public IZoomImpl(IPowerDeskCompatibleAdapter adapter, IAttachedOutput[] sources, IOutput[] destinations)
			{
				// Unlike the other constructor, no checks run here; whatever the shared layer
				// returns for these outputs becomes the wrapped feature.
				mFeature = Feature.FromOutputs(FeatureType.Zoom, adapter, sources, destinations);
			}

			#region IZoom Members

			bool IZoom.Active
			{
				get
				{
					return mFeature.Active;
				}
				set
				{
					// Activation is forwarded straight to the feature, not staged like the
					// attribute setters.
					mFeature.Active = value;
				}
			}

			IPowerDeskCompatibleAdapter IZoom.Adapter
			{
				get
				{
					return mFeature.Adapter;
				}
			}

			IAttachedOutput[] IZoom.Sources
			{
				get
				{
					// Sources are rewrapped as attached outputs on every read, so each read builds
					// a new array.
					ArrayList attachedOutputs = new ArrayList();
		            foreach (IOutput output in mFeature.Sources)
					{
						attachedOutputs.Add(AttachedOutput.FromOutput(output));
					}
					return (IAttachedOutput[])attachedOutputs.ToArray(typeof(IAttachedOutput));
				}
			}

			IOutput[] IZoom.Destinations
			{
				get
				{
					return mFeature.Destinations;
				}
			}

			IZoomSourceAttributes IZoom.GetSourceAttributes(IAttachedOutput source)
			{
				if (source == null)
				{
					throw new ArgumentNullException("source");
				}
				// Creates the attributes object the first time a source is seen and returns the
				// cached one afterwards. Values set through it therefore stay staged until
				// StateApplier or AttributesAppliers collect the cached objects.
				if (mSourceAttributes[source] == null)
				{
					mSourceAttributes[source] = SourceAttributes.FromOutput(this, source);
				}
				return (IZoomSourceAttributes)mSourceAttributes[source];
			}

			IZoomDestinationAttributes IZoom.GetDestinationAttributes(IOutput destination)
			{
				if (destination == null)
				{
					throw new ArgumentNullException("destination");
				}
				// Same lazy caching as for sources, keyed by the destination output.
				if (mDestinationAttributes[destination] == null)
				{
					mDestinationAttributes[destination] = DestinationAttributes.FromOutput(this, destination);
				}
				return (IZoomDestinationAttributes)mDestinationAttributes[destination];
			}

			IZoomMultipleSourcesAttributes IZoom.GetMultipleSourcesAttributes(IAttachedOutput[] sources)
			{
				return null;
			}

			IZoomMultipleDestinationsAttributes IZoom.GetMultipleDestinationsAttributes(IOutput[] destinations)
			{
				return null;
			}

			event FeatureChangeHandler IZoom.ZoomChanged
			{
				add
				{
					// Handlers are registered with the shared layer against the wrapped feature
					// rather than stored here, so the change report sent in OnCompletion reaches
					// them.
					Feature.AttachFeatureChangeNotification(mFeature, value);
				}
				remove
				{
					Feature.DetachFeatureChangeNotification(mFeature, value);
				}
			}

			#endregion IZoom Members

			#region IApplicable Members

			IStateApplier IApplicable.StateApplier
			{
				get
				{
					// Only attributes objects already created through the getters are passed as
					// updaters; the shared layer builds the feature's applicable from them, and
					// its state applier is returned.
					ArrayList tempAttributesUpdaters = new ArrayList();
					tempAttributesUpdaters.AddRange(mSourceAttributes.Values);
					tempAttributesUpdaters.AddRange(mDestinationAttributes.Values);
					return mFeature.GetIApplicable((IAttributesUpdater[])tempAttributesUpdaters.ToArray(typeof(IAttributesUpdater))).StateApplier;
				}
			}

			IAttributesApplier[] IApplicable.AttributesAppliers
			{
				get
				{
				    ArrayList attributesAppliers = new ArrayList();
					ArrayList attributesUpdaters = new ArrayList();
					attributesUpdaters.AddRange(mSourceAttributes.Values);
					attributesUpdaters.AddRange(mDestinationAttributes.Values);
					// The result lists the feature's own appliers first, then every cached source
					// attributes object, then every cached destination one; each attributes object
					// is itself an applier.
					IApplicable applicable = mFeature.GetIApplicable((IAttributesUpdater[])attributesUpdaters.ToArray(typeof(IAttributesUpdater)));
					foreach (IAttributesApplier attributesApplier in applicable.AttributesAppliers)
					{
						attributesAppliers.Add(attributesApplier);
					}
					attributesAppliers.AddRange(mSourceAttributes.Values);
					attributesAppliers.AddRange(mDestinationAttributes.Values);
					return (IAttributesApplier[])attributesAppliers.ToArray(typeof(IAttributesApplier));
				}
			}

			void IApplicable.OnCompletion(object sender, bool stateApplied, bool attributesApplied)
			{
				// Builds the change flags from both outcomes: stateApplied true with
				// attributesApplied false gives State only, and both false gives None, which is
				// still reported to the shared layer.
				FeatureChanges changes = FeatureChanges.None;
				if (stateApplied)
				{
					changes |= FeatureChanges.State;
				}
				if (attributesApplied)
				{
					changes |= FeatureChanges.Attributes;
				}
				Feature.OnFeatureChange(mFeature, sender, changes);
			}

			#endregion IApplicable Members

			/// <summary>
			/// Holder for the source attributes factory; it cannot be instantiated and only exposes
			/// FromOutput.
			/// </summary>
			private sealed class SourceAttributes
			{
				private SourceAttributes()
				{
				}

				public static IZoomSourceAttributes FromOutput(IZoomImpl zoom, IAttachedOutput output)
				{
					return new IZoomSourceAttributesImpl(zoom, output);
				}

				/// <summary>
				/// Per-source attributes. Getters read a saved user setting or the driver, setters
				/// stage values into mSetAttribs and mark them dirty, and Apply sends the staged
				/// request and saves whatever the driver reports as applied.
				/// </summary>
				private class IZoomSourceAttributesImpl : IZoomSourceAttributes, IAttributesApplier, IAttributesUpdater
				{
					private IZoomImpl mZoom;
					private IAttachedOutput mOutput;
					/// <summary>
					/// Staged request built for the feature's whole source combination, not just
					/// this output; Reset replaces it with a fresh one.
					/// </summary>
					private SetZoomSourcesAttributes mSetAttribs;
					/// <summary>
					/// Each dirty flag pairs with a remembered new value so that Apply can save the
					/// value to settings once the driver reports it applied.
					/// </summary>
					private bool mPanningStyleDirty = false;
					private ZoomPanningStyle mNewPanningStyle = ZoomPanningStyle.None;
					private bool mSourceRectDirty = false;
					private Rectangle mNewSourceRect = Rectangle.Empty;

					public IZoomSourceAttributesImpl(IZoomImpl zoom, IAttachedOutput output)
					{
						mZoom = zoom;
						mOutput = output;
						mSetAttribs = new SetZoomSourcesAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, Feature.OutputCombination.FromOutputs(mZoom.mFeature.Sources));
					}

					#region IZoomSourceAttributes Members

					ZoomSourceAttribute[] IZoomSourceAttributes.Supported
					{
						get
						{
							// Queries the driver on every read. Bit 0x2 of the mask maps to
							// PanningStyle and bit 0x1 to SourceRect, so a mask of 0x3 yields
							// both, PanningStyle first, and 0x0 yields an empty array.
							FindFeatureSourceSupportedAttributes getSupportedAttribs = new FindFeatureSourceSupportedAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, Feature.OutputCombination.FromOutputs(mZoom.mFeature.Sources));
							ArrayList supportedAttributes = new ArrayList();
							if ((getSupportedAttribs.SupportedAttributes & 0x00000002) == 0x00000002)
							{
								supportedAttributes.Add(ZoomSourceAttribute.PanningStyle);
							}
							if ((getSupportedAttribs.SupportedAttributes & 0x00000001) == 0x00000001)
							{
								supportedAttributes.Add(ZoomSourceAttribute.SourceRect);
							}
							return (ZoomSourceAttribute[])supportedAttributes.ToArray(typeof(ZoomSourceAttribute));
						}
					}

					ZoomSourceAttribute[] IZoomSourceAttributes.Adjustable
					{
						get
						{
							// Same bit mapping as Supported but against the adjustable mask, so an
							// attribute can be supported yet not adjustable.
							FindFeatureSourcesAdjustableAttributes getAdjustableAttribs = new FindFeatureSourcesAdjustableAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, Feature.OutputCombination.FromOutputs(mZoom.mFeature.Sources));
							ArrayList adjustableAttributes = new ArrayList();
							if ((getAdjustableAttribs.AdjustableAttributes & 0x00000002) == 0x00000002)
							{
								adjustableAttributes.Add(ZoomSourceAttribute.PanningStyle);
							}
							if ((getAdjustableAttribs.AdjustableAttributes & 0x00000001) == 0x00000001)
							{
								adjustableAttributes.Add(ZoomSourceAttribute.SourceRect);
							}
							return (ZoomSourceAttribute[])adjustableAttributes.ToArray(typeof(ZoomSourceAttribute));
						}
					}

					bool IZoomSourceAttributes.IsSupported(ZoomSourceAttribute attrib)
					{
						// Goes through the interface property, so every check issues a fresh
						// driver query; nothing is cached.
						foreach (ZoomSourceAttribute supportedAttrib in ThisIZoomSourceAttributes.Supported)
						{
							if (supportedAttrib == attrib)
							{
								return true;
							}
						}
						return false;
					}

					bool IZoomSourceAttributes.IsAdjustable(ZoomSourceAttribute attrib)
					{
						foreach (ZoomSourceAttribute adjustableAttrib in ThisIZoomSourceAttributes.Adjustable)
						{
							if (adjustableAttrib == attrib)
							{
								return true;
							}
						}
						return false;
					}

					ZoomPanningStyle IZoomSourceAttributes.PanningStyle
					{
						get
						{
							// An unsupported attribute throws instead of returning a default.
							if (!ThisIZoomSourceAttributes.IsSupported(ZoomSourceAttribute.PanningStyle))
							{
								throw new InvalidOperationException("PanningStyle not supported");
							}
							ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
							object feature = new Feature.FeatureInstance(mZoom.mFeature);
							// A value saved by an earlier Apply wins over the driver's current
							// value; the setting is keyed by this feature instance.
							object setting = settingsEditor.GetSettingEx("Feature.Zoom.PanningStyle", feature);
							if (setting != null)
							{
								return (ZoomPanningStyle)setting;
							}
							else
							{
								// With no saved setting, the driver is asked for this output's
								// attributes by its index.
								GetZoomSourceAttributes getAttribs = new GetZoomSourceAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, mOutput.Index);
								return (ZoomPanningStyle)getAttribs.PanningStyle;
							}
						}
						set
						{
							// The setter only stages the value; nothing reaches the driver until
							// Apply sends mSetAttribs.
							if (!ThisIZoomSourceAttributes.IsAdjustable(ZoomSourceAttribute.PanningStyle))
							{
								throw new InvalidOperationException("PanningStyle not adjustable");
							}
							else
							{
								mSetAttribs.PanningStyle = (int)value;
								mNewPanningStyle = value;
								mPanningStyleDirty = true;
							}
						}
					}

					Rectangle IZoomSourceAttributes.SourceRect
					{
						get
						{
							if (!ThisIZoomSourceAttributes.IsSupported(ZoomSourceAttribute.SourceRect))
							{
								throw new InvalidOperationException("SourceRect not supported");
							}
							ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
							object feature = new Feature.FeatureInstance(mZoom.mFeature);
							object setting = settingsEditor.GetSettingEx("Feature.Zoom.SourceRect", feature);
							if (setting != null)
							{
								// Saved rectangles are already in desktop coordinates, so they are
								// returned unchanged.
								return (Rectangle)setting;
							}
							else
							{
								GetZoomSourceAttributes getAttribs = new GetZoomSourceAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, mOutput.Index);
								// The driver reports the rectangle relative to the output's
								// display, and adding that display's origin gives desktop
								// coordinates: a driver rectangle of (20,100,200,150) on a display
								// at (1280,0) becomes (1300,100,200,150).
								Rectangle absoluteSourceRect = getAttribs.SourceRect;
								absoluteSourceRect.Offset(mOutput.PowerDeskCompatibleDisplay.Area.Location);
								return absoluteSourceRect;
							}
						}
						set
						{
							if (!ThisIZoomSourceAttributes.IsAdjustable(ZoomSourceAttribute.SourceRect))
							{
								throw new InvalidOperationException("SourceRect not adjustable");
							}
							else
							{
								// Make the rect relative to the display nearest to it.
								Rectangle relativeSourceRect = value;
								// The setter reverses this: a value of (1300,100,200,150) whose
								// nearest display starts at (1280,0) is staged as
								// (20,100,200,150).
								IAttachedDisplay display = AttachedDisplay.FromRectNearest(relativeSourceRect);
								Point displayOrigin = display.Area.Location;
								relativeSourceRect.Offset(-displayOrigin.X, -displayOrigin.Y);
								mSetAttribs.SourceRect = relativeSourceRect;
								// The desktop rectangle is what gets saved in settings, the form
								// the getter returns a saved value in.
								mNewSourceRect = value;
								mSourceRectDirty = true;
							}
						}
					}

					#endregion IZoomSourceAttributes Members

					#region IAttributesApplier Members

					bool IApplier.IsDirty
					{
						get
						{
							// Dirty when either attribute has been staged since the last Apply or
							// Reset.
							return mPanningStyleDirty || mSourceRectDirty;
						}
					}

					bool IApplier.Test(out ICompletionTask[] tasks)
					{
						bool restored = false;
						// Runs the request's Test and converts its completion data into tasks for
						// the adapter's display; unlike Apply, it leaves the dirty flags and
						// settings alone.
						restored = mSetAttribs.Test();
						tasks = CompletionTask.FromDriverData(mZoom.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);
						return restored;
					}

					bool IApplier.Apply(out ICompletionTask[] tasks)
					{
						bool restored = false;
						restored = mSetAttribs.Apply();
						tasks = CompletionTask.FromDriverData(mZoom.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);
						// The dirty flags clear once the request has run, whatever it reports. A
						// setting is saved only for attributes flagged in AppliedAttributes, using
						// the same bits as Supported: 0x2 for panning style and 0x1 for the
						// rectangle.
						mPanningStyleDirty = false;
						mSourceRectDirty = false;
						ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
						object feature = new Feature.FeatureInstance(mZoom.mFeature);
						if ((mSetAttribs.AppliedAttributes & 0x00000002) == 0x00000002)
						{
							settingsEditor.SetSettingEx("Feature.Zoom.PanningStyle", feature, mNewPanningStyle);
						}
						if ((mSetAttribs.AppliedAttributes & 0x00000001) == 0x00000001)
						{
							settingsEditor.SetSettingEx("Feature.Zoom.SourceRect", feature, mNewSourceRect);
						}
						return restored;
					}

					void IApplier.Reset()
					{
						mPanningStyleDirty = false;
						mSourceRectDirty = false;
						// Discards staged values by clearing both flags and replacing the request
						// with a fresh one built from the feature's current sources.
						mSetAttribs = new SetZoomSourcesAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, Feature.OutputCombination.FromOutputs(mZoom.mFeature.Sources));
					}

					#endregion IAttributesApplier Members

					#region IAttributesUpdater Members

					/// <summary>
					/// Re-stages each adjustable attribute the caller has not changed by assigning
					/// its current value to itself. The getter returns the saved setting or the
					/// driver value and the setter marks it dirty, so the next apply sends a full
					/// set of values alongside any explicit changes.
					/// </summary>
					void IAttributesUpdater.UpdateAttributes()
					{
						if (ThisIZoomSourceAttributes.IsAdjustable(ZoomSourceAttribute.PanningStyle) && !mPanningStyleDirty)
						{
							ThisIZoomSourceAttributes.PanningStyle = ThisIZoomSourceAttributes.PanningStyle;
						}
						if (ThisIZoomSourceAttributes.IsAdjustable(ZoomSourceAttribute.SourceRect) && !mSourceRectDirty)
						{
							ThisIZoomSourceAttributes.SourceRect = ThisIZoomSourceAttributes.SourceRect;
						}
					}

					#endregion IAttributesUpdater Members

					/// <summary>
					/// Gives code inside the class access to the explicitly implemented interface
					/// members.
					/// </summary>
					private IZoomSourceAttributes ThisIZoomSourceAttributes
					{
						get
						{
							return this;
						}
					}

				}
			}

			/// <summary>
			/// Holder for the destination attributes factory; it cannot be instantiated and only
			/// exposes FromOutput.
			/// </summary>
			private sealed class DestinationAttributes
			{
				private DestinationAttributes()
				{
				}

				public static IZoomDestinationAttributes FromOutput(IZoomImpl zoom, IOutput output)
				{
					return new IZoomDestinationAttributesImpl(zoom, output);
				}

				/// <summary>
				/// Per-destination attributes, following the same read, stage and apply pattern as
				/// the source attributes, but with filtering as the only staged value.
				/// </summary>
				private class IZoomDestinationAttributesImpl : IZoomDestinationAttributes, IAttributesApplier, IAttributesUpdater
				{
					private IZoomImpl mZoom;
					private IOutput mOutput;
					/// <summary>
					/// Staged request built for the feature's whole destination combination.
					/// </summary>
					private SetZoomDestinationsAttributes mSetAttribs;
					private bool mFilteringDirty = false;
					private ZoomFilteringType mNewFiltering = ZoomFilteringType.None;

					public IZoomDestinationAttributesImpl(IZoomImpl zoom, IOutput output)
					{
						mZoom = zoom;
						mOutput = output;
						mSetAttribs = new SetZoomDestinationsAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, Feature.OutputCombination.FromOutputs(mZoom.mFeature.Destinations));
					}

					#region IZoomDestinationAttributes Members

					ZoomDestinationAttribute[] IZoomDestinationAttributes.Supported
					{
						get
						{
							FindFeatureDestinationSupportedAttributes getSupportedAttribs = new FindFeatureDestinationSupportedAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, Feature.OutputCombination.FromOutputs(mZoom.mFeature.Destinations));
							ArrayList supportedAttributes = new ArrayList();
							// Only bit 0x1 is mapped, to FilteringType; any other bits in the mask
							// are ignored.
							if ((getSupportedAttribs.SupportedAttributes & 0x00000001) == 0x00000001)
							{
								supportedAttributes.Add(ZoomDestinationAttribute.FilteringType);
							}
							return (ZoomDestinationAttribute[])supportedAttributes.ToArray(typeof(ZoomDestinationAttribute));
						}
					}

					ZoomDestinationAttribute[] IZoomDestinationAttributes.Adjustable
					{
						get
						{
							FindFeatureDestinationsAdjustableAttributes getAdjustableAttribs = new FindFeatureDestinationsAdjustableAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, Feature.OutputCombination.FromOutputs(mZoom.mFeature.Destinations));
							ArrayList adjustableAttributes = new ArrayList();
							if ((getAdjustableAttribs.AdjustableAttributes & 0x00000001) == 0x00000001)
							{
								adjustableAttributes.Add(ZoomDestinationAttribute.FilteringType);
							}
							return (ZoomDestinationAttribute[])adjustableAttributes.ToArray(typeof(ZoomDestinationAttribute));
						}
					}

					bool IZoomDestinationAttributes.IsSupported(ZoomDestinationAttribute attrib)
					{
						foreach (ZoomDestinationAttribute supportedAttrib in ThisIZoomDestinationAttributes.Supported)
						{
							if (supportedAttrib == attrib)
							{
								return true;
							}
						}
						return false;
					}

					bool IZoomDestinationAttributes.IsAdjustable(ZoomDestinationAttribute attrib)
					{
						foreach (ZoomDestinationAttribute adjustableAttrib in ThisIZoomDestinationAttributes.Adjustable)
						{
							if (adjustableAttrib == attrib)
							{
								return true;
							}
						}
						return false;
					}

					ZoomFilteringType IZoomDestinationAttributes.FilteringType
					{
						get
						{
							if (!ThisIZoomDestinationAttributes.IsSupported(ZoomDestinationAttribute.FilteringType))
							{
								throw new InvalidOperationException("FilteringType not supported");
							}
							ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
							object feature = new Feature.FeatureInstance(mZoom.mFeature);
							// As with sources, a saved setting takes precedence over the driver
							// value; no coordinate conversion applies here.
							object setting = settingsEditor.GetSettingEx("Feature.Zoom.Filtering", feature);
							if (setting != null)
							{
								return (ZoomFilteringType)setting;
							}
							else
							{
								GetZoomDestinationAttributes getAttribs = new GetZoomDestinationAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, mOutput.Index);
								return (ZoomFilteringType)getAttribs.Filtering;
							}
						}
						set
						{
							if (!ThisIZoomDestinationAttributes.IsAdjustable(ZoomDestinationAttribute.FilteringType))
							{
								throw new InvalidOperationException("FilteringType not adjustable");
							}
							else
							{
								// Staged only, so the driver sees it at the next Apply.
								mSetAttribs.Filtering = (int)value;
								mNewFiltering = value;
								mFilteringDirty = true;
							}
						}
					}

					bool IZoomDestinationAttributes.OnTop
					{
						get
						{
							// Reads this destination output's feature stack. The zoom is on top
							// only when its handle is the first entry; a handle missing from the
							// stack gives IndexOf -1 and so false.
							GetFeatureDestinationStack getStack = new GetFeatureDestinationStack(mZoom.mFeature.Adapter.SafeDisplay.Name, mOutput.Index);
							ArrayList handles = getStack.Features;
							return (handles.IndexOf(mZoom.mFeature.Handle) == 0);
						}
						set
						{
							if (!value)
							{
								// Only true is accepted; false throws instead of being ignored.
								throw new InvalidOperationException("Can't set the OnTop property to false");
							}
							else
							{
								// Unlike the attribute setters, this acts without staging: the
								// result is read straight from the request object, with no Apply
								// step. If it does not report the full destination combination as
								// brought to the top, an ApplicationException is thrown.
								BringFeatureToTop bringToTop = new BringFeatureToTop(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, Feature.OutputCombination.FromOutputs(mZoom.mFeature.Destinations));
								if (bringToTop.DestinationsBroughtToTop != Feature.OutputCombination.FromOutputs(mZoom.mFeature.Destinations))
								{
									throw new ApplicationException("Bringing feature to the top of the feature stack failed.");
								}
							}
						}
					}

					#endregion IZoomDestinationAttributes Members

					#region IAttributesApplier Members

					bool IApplier.IsDirty
					{
						get
						{
							// Filtering is the only value staged for destinations, so it alone
							// decides dirtiness.
							return mFilteringDirty;
						}
					}

					bool IApplier.Test(out ICompletionTask[] tasks)
					{
						bool restored = false;
						restored = mSetAttribs.Test();
						// Tests the staged request and converts its completion data into tasks;
						// the dirty flag and settings are left alone.
						tasks = CompletionTask.FromDriverData(mZoom.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);
						return restored;
					}

					bool IApplier.Apply(out ICompletionTask[] tasks)
					{
						bool restored = false;
						restored = mSetAttribs.Apply();
						tasks = CompletionTask.FromDriverData(mZoom.mFeature.Adapter.SafeDisplay, mSetAttribs.CompletionTasks);
						// The flag clears once the request has run, whatever the result; the
						// filtering setting is saved only when AppliedAttributes has bit 0x1 set.
						mFilteringDirty = false;
						ISettingsEditor settingsEditor = UserSettings.GetSettingsEditor();
						object feature = new Feature.FeatureInstance(mZoom.mFeature);
						if ((mSetAttribs.AppliedAttributes & 0x00000001) == 0x00000001)
						{
							settingsEditor.SetSettingEx("Feature.Zoom.Filtering", feature, mNewFiltering);
						}
						return restored;
					}

					void IApplier.Reset()
					{
						mFilteringDirty = false;
						// Discards the staged value by clearing the flag and rebuilding the
						// request from the feature's current destinations.
						mSetAttribs = new SetZoomDestinationsAttributes(mZoom.mFeature.Adapter.SafeDisplay.Name, (uint)mZoom.mFeature.Handle, Feature.OutputCombination.FromOutputs(mZoom.mFeature.Destinations));
					}

					#endregion IAttributesApplier Members

					#region IAttributesUpdater Members

					void IAttributesUpdater.UpdateAttributes()
					{
						// Re-stages filtering with its current value when it is adjustable and not
						// already changed, so an apply carries it along.
						if (ThisIZoomDestinationAttributes.IsAdjustable(ZoomDestinationAttribute.FilteringType) && !mFilteringDirty)
						{
							ThisIZoomDestinationAttributes.FilteringType = ThisIZoomDestinationAttributes.FilteringType;
						}
					}

					#endregion IAttributesUpdater Members

					private IZoomDestinationAttributes ThisIZoomDestinationAttributes
					{
						get
						{
							return this;
						}
					}

				}
			}
		}
    }

    /// <summary>
    /// Exposes information and methods to manage a special zoom configuration for dual head.
    /// </summary>
    /// <remarks>This class only exposes a few attributes (the ones needed by the sizing controls).</remarks>
    internal sealed class ZoomDualHead
    {

		// This class only has static methods. It can't be instantiated.
		private ZoomDualHead()
		{
		}

		public static IZoomDualHead FromAdapter(IPowerDeskCompatibleAdapter adapter)
		{
			// Creates a new wrapper on each call, so separate calls do not share attribute caches.
			return new IZoomDualHeadImpl(adapter);
		}

		/// <summary>
		/// Deriving from MarshalByRefObject lets the wrapper be used by reference across
		/// application domain boundaries.
		/// </summary>
		private class IZoomDualHeadImpl: MarshalByRefObject, IZoomDualHead, IApplicable
		{

			private IZoom mZoom;

			public IZoomDualHeadImpl(IPowerDeskCompatibleAdapter adapter)
			{
                // Fixed layout: output 0 of the adapter is the only source and output 1 the only
                // destination, which is why every member below reads element 0 of the zoom's
                // arrays.
                mZoom = Zoom.FromOutputs(adapter, new[] {AttachedOutput.FromOutput(Output.FromAdapter(adapter, 0))},
                                         new[] {Output.FromAdapter(adapter, 1)});
			}

			#region IZoomDualHead Members

			bool IZoomDualHead.Active
			{
				get
				{
					return mZoom.Active;
				}
				set
				{
					mZoom.Active = value;
				}
			}

			IPowerDeskCompatibleAdapter IZoomDualHead.Adapter
			{
				get
				{
					return mZoom.Adapter;
				}
			}

			IAttachedOutput IZoomDualHead.Source
			{
				get
				{
					return mZoom.Sources[0];
				}
			}

			IOutput IZoomDualHead.Destination
			{
				get
				{
					return mZoom.Destinations[0];
				}
			}

			IZoomSourceAttributes IZoomDualHead.SourceAttributes
			{
				get
				{
					// The source is read again from the zoom before the lookup; the attributes
					// cache returns the same object only when that source matches an earlier key.
					return mZoom.GetSourceAttributes(mZoom.Sources[0]);
				}
			}

			IZoomDestinationAttributes IZoomDualHead.DestinationAttributes
			{
				get
				{
					return mZoom.GetDestinationAttributes(mZoom.Destinations[0]);
				}
			}

			event FeatureChangeHandler IZoomDualHead.ZoomChanged
			{
				add
				{
					// Forwarded to the wrapped zoom, which registers the handler with the shared
					// layer.
					mZoom.ZoomChanged += value;
				}
				remove
				{
					mZoom.ZoomChanged -= value;
				}
			}

			#endregion IZoomDualHead Members

			#region IApplicable Members

			IStateApplier IApplicable.StateApplier
			{
				get
				{
					// The applicable members forward to the wrapped zoom, so applying this object
					// includes the attributes objects cached there, and the completion report goes
					// out for the wrapped feature.
					return ((IApplicable)mZoom).StateApplier;
				}
			}

			IAttributesApplier[] IApplicable.AttributesAppliers
			{
				get
				{
					return ((IApplicable)mZoom).AttributesAppliers;
				}
			}

			void IApplicable.OnCompletion(object sender, bool stateApplied, bool attributesApplied)
			{
				((IApplicable)mZoom).OnCompletion(sender, stateApplied, attributesApplied);
			}

			#endregion IApplicable Members
		}
    }
}
