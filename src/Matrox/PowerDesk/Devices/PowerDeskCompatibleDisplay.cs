/*
 * Translates between the neutral DesktopMode values and the driver's DisplaySetup layout
 * structure, and wraps displays that pass a driver compatibility check so they expose extra driver
 * queries. PowerDeskCompatibleDisplay keeps a static table of compatibility answers keyed by
 * display, which is emptied whenever the first-chance display change event fires. Wrappers built
 * by FromDisplay are validated on construction and again before each driver-specific query.
 * PowerDeskCompatibleDisplaySettings reads attributes straight from the driver but buffers writes
 * in a pending set, which only reaches the driver when the apply framework calls Test or Apply
 * through the IApplier interface.
 */
using System;
using System.Collections;

namespace Matrox.PowerDesk.
Devices
{
	using Matrox.PowerDesk.Escapes;

	/// <summary>
	/// Utility functions for converting between device- and application-neutral descriptions of
	/// desktop modes and properties, and those used by Matrox PowerDesk drivers.
	/// </summary>
	public class DesktopModeConverter
	{
		/// <summary>
		/// Converts a driver-specific structure describing a display setup to an application-
		/// neutral value of type DesktopMode.
		/// </summary>
		/// <param name="displaySetup">Driver-specific display setup structure</param>
		/// <returns>Application-neutral desktop mode value</returns>
		public static DesktopMode FromDisplaySetup(DisplaySetup displaySetup)
		{
			// single display
			if (displaySetup.iNumLayouts == 1 &&
				displaySetup.fOutputsReservedForFeatures == 2 &&
				displaySetup.oLayouts[0].iWidth == 1 &&
				displaySetup.oLayouts[0].iHeight == 1)
				return DesktopMode.SingleFeatureOnSecond;
			// The checks run in order and the first match wins, so each pattern has to stay
			// distinct from the ones before it; together they recognise every DisplaySetup that
			// FromDesktopMode builds, so a round trip returns the starting mode.
			if (displaySetup.iNumLayouts == 1 &&
				displaySetup.fOutputsReservedForFeatures == 0 &&
				displaySetup.oLayouts[0].iWidth == 1 &&
				displaySetup.oLayouts[0].iHeight == 1)
				return DesktopMode.SingleNoFeature;
			// multi-display
			if (displaySetup.iNumLayouts == 2 &&
				displaySetup.fOutputsReservedForFeatures == 0 &&
				displaySetup.oLayouts[0].iWidth == 1 &&
				displaySetup.oLayouts[0].iHeight == 1 &&
				displaySetup.oLayouts[1].iWidth == 1 &&
				displaySetup.oLayouts[1].iHeight == 1 )
				return DesktopMode.MultiDisplay;
			// The second layout is only read once iNumLayouts is 2, because && stops at the first
			// false term.
			if (displaySetup.iNumLayouts == 2 &&
				displaySetup.fOutputsReservedForFeatures == 4 &&
				displaySetup.oLayouts[0].iWidth == 1 &&
				displaySetup.oLayouts[0].iHeight == 1 &&
				displaySetup.oLayouts[1].iWidth == 1 &&
				displaySetup.oLayouts[1].iHeight == 1 )
				return DesktopMode.MultiDisplayFeatureOnThird;
			// inter-display
			if (displaySetup.iNumLayouts == 1 &&
				displaySetup.fOutputsReservedForFeatures == 0 &&
				displaySetup.oLayouts[0].iWidth == 2 &&
				displaySetup.oLayouts[0].iHeight == 1)
				return DesktopMode.Merge2;
			if (displaySetup.iNumLayouts == 1 &&
				displaySetup.fOutputsReservedForFeatures == 4 &&
				displaySetup.oLayouts[0].iWidth == 2 &&
				displaySetup.oLayouts[0].iHeight == 1)
				return DesktopMode.Merge2FeatureOnThird;
			// Unlike the other patterns, Merge3 ignores fOutputsReservedForFeatures, so a 3x1
			// single layout matches whatever that field holds. A setup that matches nothing falls
			// through to SingleFeatureOnSecond: for example, one layout of 1x1 with the field set
			// to 4 fails every check and is reported as SingleFeatureOnSecond.
			if (displaySetup.iNumLayouts == 1 &&
				displaySetup.oLayouts[0].iWidth == 3 &&
				displaySetup.oLayouts[0].iHeight == 1)
				return DesktopMode.Merge3;
			// merge2/3 in other configurations not supported so default to single
			return DesktopMode.SingleFeatureOnSecond;
		}

		/// <summary>
		/// Converts an application value of type DesktopMode to a driver-specific structure
		/// representing a desktop mode.
		/// </summary>
		/// <param name="mode">Application-neutral desktop mode value</param>
		/// <returns>Driver-specific display setup structure</returns>
		public static DisplaySetup FromDesktopMode(DesktopMode mode)
		{
			// Builds a fresh structure for each call and fills only the fields that
			// FromDisplaySetup later inspects, plus the output sequence.
			DisplaySetup displaySetup = new DisplaySetup();

			// Each case sets the layout count, the reserved-output value and the width and height
			// that FromDisplaySetup tests, so feeding the result back returns the same mode for
			// all seven listed values.
			switch (mode)
			{
				case DesktopMode.SingleNoFeature:
					displaySetup.iNumLayouts = 1;
					displaySetup.fOutputsReservedForFeatures = 0;
					displaySetup.oLayouts[0].iWidth = 1;
					displaySetup.oLayouts[0].iHeight = 1;
					// Every used layout gets the same 255 value in all four output-sequence slots;
					// only the layout count, sizes and reserved value differ between modes.
					displaySetup.oLayouts[0].aiOutputSequence[0] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[1] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[2] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[3] = 255;
					break;
				case DesktopMode.SingleFeatureOnSecond:
					displaySetup.iNumLayouts = 1;
					displaySetup.fOutputsReservedForFeatures = 2;
					displaySetup.oLayouts[0].iWidth = 1;
					displaySetup.oLayouts[0].iHeight = 1;
					displaySetup.oLayouts[0].aiOutputSequence[0] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[1] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[2] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[3] = 255;
					break;
				case DesktopMode.Merge2:
					displaySetup.iNumLayouts = 1;
					displaySetup.fOutputsReservedForFeatures = 0;
					displaySetup.oLayouts[0].iWidth = 2;
					displaySetup.oLayouts[0].iHeight = 1;
					displaySetup.oLayouts[0].aiOutputSequence[0] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[1] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[2] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[3] = 255;
					break;
				case DesktopMode.Merge2FeatureOnThird:
					displaySetup.iNumLayouts = 1;
					displaySetup.fOutputsReservedForFeatures = 4;
					displaySetup.oLayouts[0].iWidth = 2;
					displaySetup.oLayouts[0].iHeight = 1;
					displaySetup.oLayouts[0].aiOutputSequence[0] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[1] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[2] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[3] = 255;
					break;
				case DesktopMode.Merge3:
					displaySetup.iNumLayouts = 1;
					displaySetup.fOutputsReservedForFeatures = 0;
					displaySetup.oLayouts[0].iWidth = 3;
					displaySetup.oLayouts[0].iHeight = 1;
					displaySetup.oLayouts[0].aiOutputSequence[0] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[1] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[2] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[3] = 255;
					break;
				// Both multi-display modes fill two layouts, matching the iNumLayouts == 2
				// patterns that FromDisplaySetup checks.
				case DesktopMode.MultiDisplay:
					displaySetup.iNumLayouts = 2;
					displaySetup.fOutputsReservedForFeatures = 0;
					displaySetup.oLayouts[0].iWidth = 1;
					displaySetup.oLayouts[0].iHeight = 1;
					displaySetup.oLayouts[0].aiOutputSequence[0] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[1] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[2] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[3] = 255;
					displaySetup.oLayouts[1].iWidth = 1;
					displaySetup.oLayouts[1].iHeight = 1;
					displaySetup.oLayouts[1].aiOutputSequence[0] = 255;
					displaySetup.oLayouts[1].aiOutputSequence[1] = 255;
					displaySetup.oLayouts[1].aiOutputSequence[2] = 255;
					displaySetup.oLayouts[1].aiOutputSequence[3] = 255;
					break;
				case DesktopMode.MultiDisplayFeatureOnThird:
					displaySetup.iNumLayouts = 2;
					displaySetup.fOutputsReservedForFeatures = 4;
					displaySetup.oLayouts[0].iWidth = 1;
					displaySetup.oLayouts[0].iHeight = 1;
					displaySetup.oLayouts[0].aiOutputSequence[0] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[1] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[2] = 255;
					displaySetup.oLayouts[0].aiOutputSequence[3] = 255;
					displaySetup.oLayouts[1].iWidth = 1;
					displaySetup.oLayouts[1].iHeight = 1;
					displaySetup.oLayouts[1].aiOutputSequence[0] = 255;
					displaySetup.oLayouts[1].aiOutputSequence[1] = 255;
					displaySetup.oLayouts[1].aiOutputSequence[2] = 255;
					displaySetup.oLayouts[1].aiOutputSequence[3] = 255;
					break;
				default:
					// Any DesktopMode value without a case, including a cast integer, is rejected
					// here rather than producing an empty structure.
					throw new ArgumentOutOfRangeException("mode", "Invalid desktop mode");
			}

			return displaySetup;
		}
	}

	/// <summary>
	/// Represents a Matrox virtual display compatible with the Matrox PowerDesk
	/// display driver architecture.
	/// </summary>
	public sealed class PowerDeskCompatibleDisplay
	{
		private PowerDeskCompatibleDisplay() {}

		/// <summary>
		/// Maps a display to the boxed bool from its version query. A missing key means "not asked
		/// yet", because Hashtable returns null for absent keys.
		/// </summary>
		private static Hashtable mAllPowerDeskCompatibleDisplay;

		static PowerDeskCompatibleDisplay()
		{
			mAllPowerDeskCompatibleDisplay = new Hashtable();
			// Subscribing here ties cache invalidation to the first use of the class, so cached
			// answers never survive a display change that the event reports.
			CustomSystemEvents.FirstChanceDisplayChanged += new EventHandler(DisplayChangedInternal);
		}

		/// <summary>
		/// Event handler for the CustomSystemEvents.FirstChanceDisplayChanged event.
		/// Clears the cached compatibility results.
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		public static void DisplayChangedInternal(object sender, EventArgs e)
		{
			// Clearing drops every cached answer, so the next IsCompatible call for each display
			// repeats the driver version query.
			if (mAllPowerDeskCompatibleDisplay != null)
				mAllPowerDeskCompatibleDisplay.Clear();
		}

		/// <summary>
		/// Gets all Matrox virtual displays that are compatible with the Matrox PowerDesk display device
		/// architecture.
		/// </summary>
		public static IPowerDeskCompatibleDisplay[] All
		{
			get
			{
				ArrayList ret = new ArrayList();

				// Every attached display is tested. Wrapping a compatible one calls IsCompatible
				// again inside the constructor, which is answered from the cache filled by the
				// test just made.
				foreach (IMatroxAttachedDisplay d in MatroxAttachedDisplay.All)
					if (IsCompatible(d))
						ret.Add(FromDisplay(d));

				// Returns an empty array rather than null when no display qualifies.
				return (IPowerDeskCompatibleDisplay[])ret.ToArray(typeof(IPowerDeskCompatibleDisplay));
			}
		}

		/// <summary>
		/// Determines if a device is a Matrox virtual display that is compatible with the Matrox
		/// PowerDesk display driver architecture.
		/// </summary>
		/// <param name="display">Device to be examined</param>
		/// <returns>True if device is a Matrox virtual display and it is compatible with the
		/// Matrox PowerDesk display driver architecture</returns>
		public static bool IsCompatible(IDisplay display)
		{
			// Looks in the cache first and only asks the driver on a miss.
			object b = mAllPowerDeskCompatibleDisplay[display];
			if (b == null)
			{
				// Only a positive escape check leads to a cached result. When escapes are
				// unsupported the answer false is returned without storing it, so that check runs
				// again on every call.
				if (Escape.IsSupported(display.Name))
				{
					QueryVersion version = new QueryVersion(display.Name);
					// Stores the version query's answer, true or false, so later calls for the
					// same key skip the driver.
					mAllPowerDeskCompatibleDisplay[display] = version.Supported;
					b = version.Supported;
				}
				else
					b = false;
			}
			// The unboxing cast is safe, because b is either a cached bool or one just assigned.
			return (bool)b;
		}

		/// <summary>
		/// Factory method for constructing an instance from a Matrox virtual display.
		/// </summary>
		/// <param name="display">Display device to be wrapped</param>
		/// <returns>Instance of IPowerDeskCompatibleDisplay interface</returns>
		public static IPowerDeskCompatibleDisplay FromDisplay(IDisplay display)
		{
			// Construction throws ApplicationException when the display fails IsValid, so callers
			// get either a validated wrapper or an exception.
			return new IPowerDeskCompatibleDisplayImpl(display);
		}

		/// <summary>
		/// Factory method for constructing an instance from serialized data.
		/// </summary>
		/// <param name="data">Data produced by IPowerDeskCompatibleDisplay.Serialize default method</param>
		/// <returns>Instance of IPowerDeskCompatibleDisplay interface</returns>
		public static IPowerDeskCompatibleDisplay FromSerializedObject(object data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			// Only an exact instance of the private wrapper type is accepted, and it is returned
			// unchanged. Any other object, including a bare display, raises ApplicationException.
			if (data.GetType().Equals(typeof(IPowerDeskCompatibleDisplayImpl)))
				return (IPowerDeskCompatibleDisplay)data;
			throw new ApplicationException("Unknown serialized type");
		}

		internal static bool IsValid(IPowerDeskCompatibleDisplay display)
		{
			// Because && short-circuits, the compatibility query runs only when the
			// attached-display check passes.
			return MatroxAttachedDisplay.IsValid(display) && IsCompatible(display);
		}

		internal static void Validate(IPowerDeskCompatibleDisplay display)
		{
			// Shared guard that the wrapper runs on construction and before every driver-specific
			// member; the message includes the display's ToString text.
			if (!IsValid(display))
				throw new ApplicationException("Invalid display: " + display);
		}

		/// <summary>
		/// The wrapper holds only the original display. Generic display members forward to it
		/// directly, attached-display members go through a lazily built attached wrapper, and
		/// driver members validate first.
		/// </summary>
		[Serializable()]
		private class IPowerDeskCompatibleDisplayImpl : IPowerDeskCompatibleDisplay
		{
			public IPowerDeskCompatibleDisplayImpl(IDisplay display)
			{
				if (display == null)
					throw new ArgumentNullException("display");

				mDisplay = display;
				// Validation runs after mDisplay is set, because IsValid reaches the display
				// through this wrapper's interface members.
				Validate(this);
			}

			// object overrides
			public override string ToString()
			{
				return mDisplay + " (PowerDesk compatible)";
			}
			/// <summary>
			/// Equality and hashing forward to the wrapped display, so a wrapper hashes like the
			/// display it wraps, for example in the static compatibility table.
			/// </summary>
			public override bool Equals(object src)
			{
				return mDisplay.Equals(src);
			}
			public override int GetHashCode()
			{
				return mDisplay.GetHashCode();
			}

			/* IDisplay members */
			string IDisplay.Name
			{
				get
				{
					return mDisplay.Name;
				}
			}
			string IDisplay.DeviceKey
			{
				get
				{
					return mDisplay.DeviceKey;
				}
			}
			IAdapter IDisplay.Adapter
			{
				get
				{
					return mDisplay.Adapter;
				}
			}
			int IDisplay.AdapterDisplayIndex
			{
				get
				{
					return mDisplay.AdapterDisplayIndex;
				}
			}
			int IDisplay.DesktopIndex
			{
				get
				{
					return mDisplay.DesktopIndex;
				}
			}
			bool IDisplay.AttachedToDesktop
			{
				get
				{
					return mDisplay.AttachedToDesktop;
				}
				set
				{
					mDisplay.AttachedToDesktop = value;
				}
			}
			bool IDisplay.AttachToDesktop(ModeChange mode)
			{
				return mDisplay.AttachToDesktop(mode);
			}
			bool IDisplay.AttachToDesktop(ModeChange mode, System.Drawing.Point point)
			{
				return mDisplay.AttachToDesktop(mode, point);
			}
			/// <summary>
			/// Mode lists come from the attached-display wrapper rather than mDisplay, so reading
			/// them builds that wrapper on first use.
			/// </summary>
			Mode[] IDisplay.AvailableModes
			{
				get
				{
					return InternalMatroxAttachedDisplay.AvailableModes;
				}
			}
			Mode[] IDisplay.AvailableRawModes
			{
				get
				{
					return InternalMatroxAttachedDisplay.AvailableRawModes;
				}
			}
			/// <summary>
			/// Unlike the cached wrapper, this re-runs both checks on each read, so it reflects the
			/// current state after display changes.
			/// </summary>
			bool IDisplay.Valid
			{
				get
				{
					return IsValid(this);
				}
			}

			/* IAttachedDisplay */
			IAttachedMonitor IAttachedDisplay.AttachedMonitor
			{
				get
				{
					return InternalMatroxAttachedDisplay.AttachedMonitor;
				}
			}
			IAttachedAdapter IAttachedDisplay.AttachedAdapter
			{
				get
				{
					return InternalMatroxAttachedDisplay.AttachedAdapter;
				}
			}
			bool IAttachedDisplay.Primary
			{
				get
				{
					return InternalMatroxAttachedDisplay.Primary;
				}
				set
				{	
					InternalMatroxAttachedDisplay.Primary = value;
				}
			}
			System.Drawing.Rectangle IAttachedDisplay.Area
			{
				get
				{
					return InternalMatroxAttachedDisplay.Area;
				}
			}
			System.Drawing.Rectangle IAttachedDisplay.WorkArea
			{
				get
				{
					return InternalMatroxAttachedDisplay.WorkArea;
				}
			}
			Mode IAttachedDisplay.Mode
			{
				get
				{
					return InternalMatroxAttachedDisplay.Mode;
				}
			}
			bool IAttachedDisplay.TestMode(ModeChange mode)
			{
				return InternalMatroxAttachedDisplay.TestMode(mode);
			}
			bool IAttachedDisplay.ChangeMode(ModeChange mode)
			{
				return InternalMatroxAttachedDisplay.ChangeMode(mode);
			}
			bool IAttachedDisplay.ForceChangeMode(ModeChange mode)
			{
				return InternalMatroxAttachedDisplay.ForceChangeMode(mode);
			}

			/* IMatroxDisplay */
			IMatroxAdapter IMatroxDisplay.MatroxAdapter
			{
				get
				{
					return InternalMatroxAttachedDisplay.MatroxAdapter;
				}
			}
			IMatroxAttachedAdapter IMatroxAttachedDisplay.MatroxAttachedAdapter
			{
				get
				{
					return InternalMatroxAttachedDisplay.MatroxAttachedAdapter;
				}
			}

			/* IPowerDeskCompatibleDisplay */
			IPowerDeskCompatibleAdapter IPowerDeskCompatibleDisplay.PowerDeskCompatibleAdapter
			{
				get
				{
					// The adapter wrapper is rebuilt on every read rather than stored in a field.
					Validate(this);
					return PowerDeskCompatibleAdapter.FromAdapter(mDisplay.Adapter);
				}
			}
			IAttachedOutput[] IPowerDeskCompatibleDisplay.AttachedOutputs
			{
				get
				{
					Validate(this);
                    ArrayList attachedOutputs = new ArrayList();
					// Walks the driver's output list by raising EnumIndex until IndexValid turns
					// false. Each OutputIndex becomes an output of this display's adapter.
					EnumDisplayOutputs enumOutputs = new EnumDisplayOutputs(mDisplay.Name);
					while (enumOutputs.IndexValid)
					{
						// Reading PowerDeskCompatibleAdapter inside the loop validates the display
						// and builds a new adapter wrapper on every pass.
						IOutput output = Output.FromAdapter(((IPowerDeskCompatibleDisplay)this).PowerDeskCompatibleAdapter, enumOutputs.OutputIndex);
						attachedOutputs.Add(AttachedOutput.FromOutput(output));
						enumOutputs.EnumIndex++;
					}
					return (IAttachedOutput[])attachedOutputs.ToArray(typeof(IAttachedOutput));
				}
			}
			bool IPowerDeskCompatibleDisplay.DirectXFullScreenInProgress
			{
				get
				{
					Validate(this);
					DriverInfo driverInfo = new DriverInfo(mDisplay.Name);
					// Queries the driver on each read and reports true if the FullScreen bit is
					// set in Properties, whatever other bits it holds.
					return ((driverInfo.Properties & DriverInfoProperties.FullScreen) != 0);
				}
			}

			/* internal */
			private IPowerDeskCompatibleDisplay ThisIPowerDeskCompatibleDisplay
			{
				get
				{
					return this;
				}
			}

			/// <summary>
			/// Excluded from serialization, so after deserialization the field is null and the
			/// property below rebuilds it from mDisplay on first use.
			/// </summary>
			[NonSerialized()]
			private IMatroxAttachedDisplay mMatroxAttachedDisplay;
			private IMatroxAttachedDisplay InternalMatroxAttachedDisplay
			{
				get
				{
					// Built lazily and then reused for the life of this instance.
					if (mMatroxAttachedDisplay == null)
						mMatroxAttachedDisplay = MatroxAttachedDisplay.FromDisplay(mDisplay);
					return mMatroxAttachedDisplay;
				}
			}

			/// <summary>
			/// The only serialized state of the wrapper.
			/// </summary>
			private IDisplay mDisplay;
		}
	}

	/// <summary>
	/// Represents settings for a virtual display compatible with the Matrox PowerDesk
	/// display driver architecture.
	/// </summary>
	public sealed class PowerDeskCompatibleDisplaySettings
	{
		/// <summary>
		/// A private constructor leaves FromDisplay as the only way to get a settings object.
		/// </summary>
		private PowerDeskCompatibleDisplaySettings() {}

		/// <summary>
		/// Factory method for constructing an instance from a Matrox virtual display.
		/// </summary>
		/// <param name="display">Display device to be wrapped</param>
		/// <returns>Instance of IPowerDeskCompatibleDisplaySettings interface</returns>
		public static IPowerDeskCompatibleDisplaySettings FromDisplay(IPowerDeskCompatibleDisplay display)
		{
			// The display is not validated here; the constructor only rejects null.
			return new IPowerDeskCompatibleDisplaySettingsImpl(display);
		}

		/// <summary>
		/// Getters read live values from the driver; setters buffer values in mSetAttribs and set
		/// mDirty. The object also acts as its own single attributes applier, so Test, Apply and
		/// Reset act on the buffered set.
		/// </summary>
		private class IPowerDeskCompatibleDisplaySettingsImpl : IPowerDeskCompatibleDisplaySettings, IApplicable, IAttributesApplier, IApplier
		{
			public IPowerDeskCompatibleDisplaySettingsImpl(IPowerDeskCompatibleDisplay display)
			{
				if (display == null)
					throw new ArgumentNullException("display");
				mDisplay = display;
				// The pending attribute set is tied to the display name known at construction and
				// is replaced only by Reset.
				mSetAttribs = new SetDisplayAttributes(display.Name);
			}

			// interfaces
			IPowerDeskCompatibleDisplay IPowerDeskCompatibleDisplaySettings.Display
			{
				get { return mDisplay; }
			}

			PowerDeskCompatibleDisplaySettingsId[] IPowerDeskCompatibleDisplaySettings.Supported
			{
				get
				{
					// Asks the driver each time; nothing is cached, so each getter's support check
					// issues its own query.
					FindSupportedDisplayAttributes attribs = new FindSupportedDisplayAttributes(mDisplay.Name);
					return (PowerDeskCompatibleDisplaySettingsId[])attribs.SupportedAttributes;
				}
			}
			PowerDeskCompatibleDisplaySettingsId[] IPowerDeskCompatibleDisplaySettings.Adjustable
			{
				get
				{
					FindAdjustableDisplayAttributes attribs = new FindAdjustableDisplayAttributes(mDisplay.Name);
					return (PowerDeskCompatibleDisplaySettingsId[])attribs.AdjustableAttributes;
				}
			}
			bool IPowerDeskCompatibleDisplaySettings.IsSupported(PowerDeskCompatibleDisplaySettingsId id)
			{
				// Linear scan of a freshly queried list; an empty list makes every id unsupported.
				foreach (PowerDeskCompatibleDisplaySettingsId i in ThisIPowerDeskCompatibleDisplaySettings.Supported)
					if (id == i)
						return true;
				return false;
			}
			bool IPowerDeskCompatibleDisplaySettings.IsAdjustable(PowerDeskCompatibleDisplaySettingsId id)
			{
				foreach (PowerDeskCompatibleDisplaySettingsId i in ThisIPowerDeskCompatibleDisplaySettings.Adjustable)
					if (id == i)
						return true;
				return false;
			}

			bool IPowerDeskCompatibleDisplaySettings.LargeCursor
			{
				get
				{
					// Each getter first checks support, then issues a separate driver read for
					// just that id. Pending values set but not yet applied are not seen here; the
					// getter reports the driver's current value.
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsSupported(PowerDeskCompatibleDisplaySettingsId.LargeCursors))
						throw new InvalidOperationException("Large cursors not supported");
					GetDisplayAttributes attribs = new GetDisplayAttributes(mDisplay.Name,
						new PowerDeskCompatibleDisplaySettingsId[]{PowerDeskCompatibleDisplaySettingsId.LargeCursors});
					return attribs.LargeCursors;
				}
				set
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsAdjustable(PowerDeskCompatibleDisplaySettingsId.LargeCursors))
						throw new InvalidOperationException("Large cursors not adjustable");
					// The setter needs the id to be adjustable, not only supported. The value
					// waits in the pending set until Apply.
					this.mSetAttribs.LargeCursors = value;
					this.mDirty = true;
				}
			}
			bool IPowerDeskCompatibleDisplaySettings.ColorCursor
			{
				get
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsSupported(PowerDeskCompatibleDisplaySettingsId.ColorCursors))
						throw new InvalidOperationException("Color cursors not supported");
					GetDisplayAttributes attribs = new GetDisplayAttributes(mDisplay.Name,
						new PowerDeskCompatibleDisplaySettingsId[]{PowerDeskCompatibleDisplaySettingsId.ColorCursors});
					return attribs.ColorCursors;
				}
				set
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsAdjustable(PowerDeskCompatibleDisplaySettingsId.ColorCursors))
						throw new InvalidOperationException("Color cursors not adjustable");
					this.mSetAttribs.ColorCursors = value;
					this.mDirty = true;
				}
			}
			bool IPowerDeskCompatibleDisplaySettings.AlphaCursor
			{
				get
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsSupported(PowerDeskCompatibleDisplaySettingsId.AlphaCursors))
						throw new InvalidOperationException("Alpha cursors not supported");
					GetDisplayAttributes attribs = new GetDisplayAttributes(mDisplay.Name,
						new PowerDeskCompatibleDisplaySettingsId[]{PowerDeskCompatibleDisplaySettingsId.AlphaCursors});
					return attribs.AlphaCursors;
				}
				set
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsAdjustable(PowerDeskCompatibleDisplaySettingsId.AlphaCursors))
						throw new InvalidOperationException("Alpha cursors not adjustable");
					this.mSetAttribs.AlphaCursors = value;
					this.mDirty = true;
				}
			}
			bool IPowerDeskCompatibleDisplaySettings.DeviceBitmapCaching
			{
				get
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsSupported(PowerDeskCompatibleDisplaySettingsId.DeviceBitmapCaching))
						throw new InvalidOperationException("Device bitmap caching not supported");
					GetDisplayAttributes attribs = new GetDisplayAttributes(mDisplay.Name,
						new PowerDeskCompatibleDisplaySettingsId[]{PowerDeskCompatibleDisplaySettingsId.DeviceBitmapCaching});
					return attribs.DeviceBitmapCaching;
				}
				set
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsAdjustable(PowerDeskCompatibleDisplaySettingsId.DeviceBitmapCaching))
						throw new InvalidOperationException("Device bitmap caching not adjustable");
					this.mSetAttribs.DeviceBitmapCaching = value;
					this.mDirty = true;
				}
			}
			bool IPowerDeskCompatibleDisplaySettings.AlternateFillPolygons
			{
				get
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsSupported(PowerDeskCompatibleDisplaySettingsId.AlternateFillPolygons))
						throw new InvalidOperationException("Alternate fill polygons not supported");
					GetDisplayAttributes attribs = new GetDisplayAttributes(mDisplay.Name,
						new PowerDeskCompatibleDisplaySettingsId[]{PowerDeskCompatibleDisplaySettingsId.AlternateFillPolygons});
					return attribs.AlternateFillPolygons;
				}
				set
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsAdjustable(PowerDeskCompatibleDisplaySettingsId.AlternateFillPolygons))
						throw new InvalidOperationException("Alternate fill polygons not adjustable");
					this.mSetAttribs.AlternateFillPolygons = value;
					this.mDirty = true;
				}
			}
			bool IPowerDeskCompatibleDisplaySettings.Portrait
			{
				get
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsSupported(PowerDeskCompatibleDisplaySettingsId.Portrait))
						throw new InvalidOperationException("Portrait not supported");
					GetDisplayAttributes attribs = new GetDisplayAttributes(mDisplay.Name,
						new PowerDeskCompatibleDisplaySettingsId[]{PowerDeskCompatibleDisplaySettingsId.Portrait});
					return attribs.Portrait;
				}
				set
				{
					if (!ThisIPowerDeskCompatibleDisplaySettings.IsAdjustable(PowerDeskCompatibleDisplaySettingsId.Portrait))
						throw new InvalidOperationException("portrait not adjustable");
					this.mSetAttribs.Portrait = value;
					this.mDirty = true;
				}
			}

			/// <summary>
			/// Listeners are keyed by this string and the display, so OnCompletion must use the
			/// same string for them to be called.
			/// </summary>
			event DisplaySettingsChangeHandler IPowerDeskCompatibleDisplaySettings.DisplaySettingsChanged
			{
				add { Notifications.Add("Notifications.DisplaySettings.Change", mDisplay, value); }
				remove { Notifications.Remove("Notifications.DisplaySettings.Change", mDisplay, value); }
			}

			IStateApplier IApplicable.StateApplier
			{
				// Returning null means this object applies no state and contributes only
				// attributes.
				get { return null; }
			}
			IAttributesApplier[] IApplicable.AttributesAppliers
			{
				// The single applier is this object, so the framework's Test, Apply and Reset
				// calls land on the IApplier members below.
				get { return new IAttributesApplier[]{this}; }
			}
			void IApplicable.OnCompletion(object sender, bool stateApplied, bool attributesApplied)
			{
				// Listeners fire only when something was applied, and they receive the original
				// sender as their argument.
				if (stateApplied || attributesApplied)
					Notifications.Notify("Notifications.DisplaySettings.Change", mDisplay, new object[]{sender});
			}

			bool IApplier.IsDirty
			{
				get { return this.mDirty; }
			}
			bool IApplier.Test(out ICompletionTask[] tasks)
			{
				bool ret = false;

				// Tests the pending set without applying it and leaves mDirty unchanged, so a
				// later Apply still sees the changes.
				ret = mSetAttribs.Test();
				tasks = CompletionTask.FromDriverData(mDisplay, (gcDrvCompletionTask[])mSetAttribs.CompletionTasks);

				return ret;
			}
			bool IApplier.Apply(out ICompletionTask[] tasks)
			{
				bool ret = false;

				// The completion tasks the driver reports are converted for this display and
				// handed back to the caller.
				ret = mSetAttribs.Apply();
				tasks = CompletionTask.FromDriverData(mDisplay, (gcDrvCompletionTask[])mSetAttribs.CompletionTasks);

				// mDirty is cleared even when Apply returns false, so a failed apply is no longer
				// reported as dirty.
				this.mDirty = false;
				return ret;
			}
			void IApplier.Reset()
			{
				this.mDirty = false;
				// Discards pending values by starting a new empty attribute set instead of
				// restoring old values.
				this.mSetAttribs = new SetDisplayAttributes(mDisplay.Name);
			}

			private IPowerDeskCompatibleDisplaySettings ThisIPowerDeskCompatibleDisplaySettings
			{
				get { return this; }
			}

			/// <summary>
			/// Set by any setter and cleared only by Apply or Reset.
			/// </summary>
			private bool mDirty;
			private IPowerDeskCompatibleDisplay mDisplay;
			/// <summary>
			/// Holds values written through the setters until Apply sends them to the driver.
			/// </summary>
			private SetDisplayAttributes mSetAttribs;
		}
	}
}
