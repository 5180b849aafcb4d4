// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// Feature support, feature instances (handles), their state, outputs and stacking order.
using System;
using System.Collections;
using System.Drawing;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// One feature instance: its type, output masks (bit n = output n), state and attribute
	/// values per output.
	/// </summary>
	internal sealed class FeatureInstance
	{
		public readonly uint Handle;
		public readonly int Type;
		public int Sources;
		public int Destinations;
		public bool Enabled;
		private Hashtable[] mValues = new Hashtable[Device.OutputCount];

		public FeatureInstance(uint handle, int type, int sources, int destinations)
		{
			Handle = handle;
			Type = type;
			Sources = sources;
			Destinations = destinations;
		}

		public Hashtable Values(int output)
		{
			Device.CheckOutput(output);
			if (mValues[output] == null)
				mValues[output] = new Hashtable();
			return mValues[output];
		}
	}

	/// <summary>
	/// What each feature type (FeatureType values) may do on the board.
	/// </summary>
	/// <remarks>
	/// Source and destination combinations: the desktop (type 1) on any single output (itself
	/// as destination); clone, DVD video and zoom (types 2, 3, 4) from output 0 to output 1 or
	/// to output 2; the pixel zoom (type 5) on either monitor output (0 or 1); TV adjustment
	/// (type 6) on the TV output (2); monitor adjustment (type 7) on the adjustable monitor
	/// (output 0). Every type is supported on the board, unless the test panel withdraws it;
	/// under a given display setup, types 2, 3 and 4 need an output reserved for features.
	/// </remarks>
	internal static class FeatureTypes
	{
		public const int Desktop = 1;
		public const int Clone = 2;
		public const int DVDMax = 3;
		public const int Zoom = 4;
		public const int PixelTouch = 5;
		public const int AdjustTv = 6;
		public const int AdjustMonitor = 7;

		public const int ChangedState = 16;
		public const int ChangedAttributes = 32;

		private static readonly int[][] sSources = {
			null,
			new int[] { 1, 2, 4 },
			new int[] { 1 },
			new int[] { 1 },
			new int[] { 1 },
			new int[] { 1, 2 },
			new int[] { 4 },
			new int[] { 1 } };

		// Per type: source supported, source adjustable, destination supported, destination
		// adjustable attribute masks, in the callers' bit layouts. The DVD video sync method and
		// video-running flag, the pixel zoom type (there is one), the TV bounding
		// rectangle and the monitor's outside-pruning flag are read-only.
		private static readonly int[][] sMasks = {
			null,
			new int[] { 0, 0, 0, 0 },
			new int[] { 0, 0, 0x3, 0x3 },
			new int[] { 0x7, 0x3, 0x3, 0x1 },
			new int[] { 0x3, 0x3, 0x1, 0x1 },
			new int[] { 0x6, 0x6, 0x60000, 0x40000 },
			new int[] { 0, 0, 0x7, 0x6 },
			new int[] { 0, 0, 0x3F, 0x37 } };

		public static bool IsType(int type)
		{
			return type >= Desktop && type <= AdjustMonitor;
		}

		private static bool IsDualHead(int type)
		{
			return type == Clone || type == DVDMax || type == Zoom;
		}

		public static ArrayList Sources(int type)
		{
			return IsType(type) ? new ArrayList(sSources[type]) : new ArrayList();
		}

		public static ArrayList Destinations(int type, int sources)
		{
			ArrayList destinations = new ArrayList();
			if (!IsType(type) || Array.IndexOf(sSources[type], sources) == -1)
				return destinations;
			if (IsDualHead(type))
			{
				destinations.Add(2);
				destinations.Add(4);
			}
			else
				destinations.Add(sources);
			return destinations;
		}

		public static bool IsValidCombination(int type, int sources, int destinations)
		{
			return Destinations(type, sources).Contains(destinations);
		}

		public static bool IsSupported(int type, DisplaySetup setup)
		{
			if (!IsType(type) || !DisplaySetup.IsSupported(setup) || Device.FeatureWithdrawn(type))
				return false;
			return !IsDualHead(type) || setup.fOutputsReservedForFeatures != 0;
		}

		public static int SupportedMask(int type, bool source)
		{
			return IsType(type) ? sMasks[type][source ? 0 : 2] : 0;
		}

		public static int AdjustableMask(int type, bool source)
		{
			return IsType(type) ? sMasks[type][source ? 1 : 3] : 0;
		}

		/// <summary>
		/// The name an attribute bit is kept under, for a feature type and side.
		/// </summary>
		public static string Key(int type, bool source, int bit)
		{
			switch (type)
			{
				case Clone:
					return source ? null : bit == 1 ? "Method" : bit == 2 ? "AllowPreScale" : null;
				case DVDMax:
					if (source)
						return bit == 1 ? "PreserveCropping" : bit == 2 ? "PreserveAspectRatio" : bit == 4 ? "SyncMethod" : null;
					return bit == 1 ? "AspectRatio" : null;
				case Zoom:
					if (source)
						return bit == 1 ? "SourceRect" : bit == 2 ? "PanningStyle" : null;
					return bit == 1 ? "Filtering" : null;
				case PixelTouch:
					if (source)
						return bit == 2 ? "ZoomFactor" : bit == 4 ? "Origin" : null;
					return bit == 0x20000 ? "ZoomType" : bit == 0x40000 ? "PanningStyle" : null;
				case AdjustTv:
					return source ? null : bit == 2 ? "DisplayRect" : bit == 4 ? "Overscan" : null;
				case AdjustMonitor:
					if (source)
						return null;
					switch (bit)
					{
						case 1: return "CustomizationsInUse";
						case 2: return "Refresh";
						case 4: return "CurrentModeCustomized";
						case 16: return "CustomizationCommand";
						case 32: return "ImageCommand";
					}
					return null;
			}
			return null;
		}

		/// <summary>
		/// The committed value of an attribute on an output, or its power-on value.
		/// </summary>
		public static object Value(FeatureInstance feature, int output, string key)
		{
			lock (Device.Sync)
			{
				object value = feature.Values(output)[key];
				if (value != null)
					return value;
			}
			switch (key)
			{
				case "Method": return 1;
				case "AllowPreScale": return true;
				case "PreserveCropping": return true;
				case "PreserveAspectRatio": return 2;
				case "SyncMethod": return 2;
				case "AspectRatio": return 87381;
				case "SourceRect": return new Rectangle(0, 0, 640, 480);
				case "PanningStyle": return 3;
				case "Filtering": return 2;
				case "ZoomFactor": return 2;
				case "Origin": return Point.Empty;
				case "ZoomType": return 1;
				case "DisplayRect": return Device.TVFrame(output);
				case "Refresh": return 60;
			}
			// Flags start cleared.
			return false;
		}

		/// <summary>
		/// Whether the board takes a value for an attribute on an output.
		/// </summary>
		public static bool IsValid(int output, string key, object value)
		{
			switch (key)
			{
				case "Method":
					return (int)value == 1 || (int)value == 2;
				case "PreserveAspectRatio":
				case "PanningStyle":
					return (int)value >= 1 && (int)value <= 3;
				case "SyncMethod":
				case "Filtering":
					return (int)value == 1 || (int)value == 2;
				case "AspectRatio":
					return (int)value == 87381 || (int)value == 116508;
				case "SourceRect":
					Rectangle rect = (Rectangle)value;
					return rect.X >= 0 && rect.Y >= 0 && rect.Width > 0 && rect.Height > 0;
				case "ZoomFactor":
					return (int)value == 2 || (int)value == 4;
				case "Origin":
					Point origin = (Point)value;
					return origin.X >= 0 && origin.Y >= 0;
				case "ZoomType":
					return (int)value == 1;
				case "DisplayRect":
					Rectangle display = (Rectangle)value;
					return !display.IsEmpty && Device.TVFrame(output).Contains(display);
				case "Refresh":
					return (int)value >= Device.MinRefresh(output) && (int)value <= Device.MaxRefresh(output);
				case "CustomizationCommand":
					return (int)value >= 0 && (int)value <= 6;
				case "ImageCommand":
					return (int)value >= 0 && (int)value <= 8;
			}
			// Flags take either value.
			return value is bool;
		}

		/// <summary>
		/// Commits an accepted value. The monitor commands act on the flags: save marks the
		/// current mode customized and customizations in use, delete clears the mode's mark,
		/// restore puts customizations back in use, reset clears both; any image command other
		/// than no-op customizes the current mode. Snapshots have no lasting effect.
		/// </summary>
		public static void Commit(FeatureInstance feature, int output, string key, object value)
		{
			Hashtable values = feature.Values(output);
			if (key == "CustomizationCommand")
			{
				switch ((int)value)
				{
					case 1:
						values["CurrentModeCustomized"] = true;
						values["CustomizationsInUse"] = true;
						break;
					case 2:
						values["CurrentModeCustomized"] = false;
						break;
					case 3:
						values["CustomizationsInUse"] = true;
						break;
					case 4:
						values["CurrentModeCustomized"] = false;
						values["CustomizationsInUse"] = false;
						break;
				}
			}
			else if (key == "ImageCommand")
			{
				if ((int)value != 0)
					values["CurrentModeCustomized"] = true;
			}
			else
				values[key] = value;
		}

		/// <summary>
		/// The instance behind a handle, for the attribute getters: throws for an unknown handle
		/// or one of another feature type.
		/// </summary>
		public static FeatureInstance Require(string displayName, uint handle, int type, int output)
		{
			Device.Require(displayName);
			Device.CheckOutput(output);
			FeatureInstance feature = Device.Feature(handle);
			if (feature == null || feature.Type != type)
				throw new ArgumentException("No such feature instance on the board", "handle");
			return feature;
		}
	}

	/// <summary>
	/// Whether the board offers a feature in its current display setup, or in the given one:
	/// the dual-head features need an output kept for features.
	/// </summary>
	public class GetFeatureSupport
	{
		private bool mSupported;

		public GetFeatureSupport(string displayName, int featureType)
		{
			Device.Require(displayName);
			lock (Device.Sync)
			{
				mSupported = FeatureTypes.IsSupported(featureType, (DisplaySetup)Device.AdapterValues[AdapterIds.DisplaySetup]);
			}
		}

		public GetFeatureSupport(string displayName, int featureType, DisplaySetup setup)
		{
			Device.Require(displayName);
			mSupported = FeatureTypes.IsSupported(featureType, setup);
		}

		public bool Supported
		{
			get { return mSupported; }
		}
	}

	public class GetFeatureSupportedSources
	{
		private ArrayList mSources;

		public GetFeatureSupportedSources(string displayName, int featureType)
		{
			Device.Require(displayName);
			mSources = FeatureTypes.Sources(featureType);
		}

		public ArrayList SourcesCombinations
		{
			get { return mSources; }
		}
	}

	public class GetFeatureSupportedDestinations
	{
		private ArrayList mDestinations;

		public GetFeatureSupportedDestinations(string displayName, int featureType, uint sourcesCombination)
		{
			Device.Require(displayName);
			mDestinations = FeatureTypes.Destinations(featureType, unchecked((int)sourcesCombination));
		}

		public ArrayList DestinationsCombinations
		{
			get { return mDestinations; }
		}
	}

	public class GetFeatureInstanceHandles
	{
		private uint[] mHandles;

		public GetFeatureInstanceHandles(string displayName)
		{
			Device.Require(displayName);
			mHandles = Device.FeatureHandles();
		}

		public uint[] FeatureHandles
		{
			get { return mHandles; }
		}
	}

	/// <summary>
	/// Describes an instance; HandleValid is false (and the rest 0) for an unknown handle.
	/// </summary>
	public class GetFeatureInfo
	{
		private bool mValid;
		private int mType;
		private int mSources;
		private int mDestinations;
		private bool mEnabled;

		public GetFeatureInfo(string displayName, uint handle)
		{
			Device.Require(displayName);
			lock (Device.Sync)
			{
				FeatureInstance feature = Device.Feature(handle);
				if (feature == null)
					return;
				mValid = true;
				mType = feature.Type;
				mSources = feature.Sources;
				mDestinations = feature.Destinations;
				mEnabled = feature.Enabled;
			}
		}

		public bool HandleValid { get { return mValid; } }
		public int FeatureType { get { return mType; } }
		public int Sources { get { return mSources; } }
		public int Destinations { get { return mDestinations; } }
		public bool FeatureEnabled { get { return mEnabled; } }
	}

	/// <summary>
	/// Creates a disabled instance on top of its destinations' stacks; HandleValid is false
	/// for a combination the feature type does not offer.
	/// </summary>
	public class CreateFeatureHandle
	{
		private uint mHandle;

		public CreateFeatureHandle(string displayName, int featureType, int sourcesCombination, int destinationsCombination)
		{
			Device.Require(displayName);
			mHandle = Device.CreateFeature(featureType, sourcesCombination, destinationsCombination);
		}

		public bool HandleValid { get { return mHandle != 0; } }
		public uint FeatureHandle { get { return mHandle; } }
	}

	/// <summary>
	/// Stages the enabled state of an instance; Apply commits it and, when it changed, queues a
	/// FeaturesChanged notification (State) for the display it was sent to.
	/// </summary>
	public class SetFeatureActivatedState
	{
		private string mDisplay;
		private uint mHandle;
		private object mState;
		private ArrayList mTasks = new ArrayList();

		public SetFeatureActivatedState(string displayName, uint handle)
		{
			mDisplay = Device.Require(displayName);
			mHandle = handle;
		}

		public bool FeatureState
		{
			set { mState = value; }
		}

		public bool Test()
		{
			return Device.Feature(mHandle) != null;
		}

		public bool Apply()
		{
			lock (Device.Sync)
			{
				FeatureInstance feature = Device.Feature(mHandle);
				if (feature == null)
					return false;
				if (mState != null && feature.Enabled != (bool)mState)
				{
					feature.Enabled = (bool)mState;
					Device.QueueFeatureChange(mDisplay, mHandle, FeatureTypes.ChangedState);
				}
				return true;
			}
		}

		public ArrayList CompletionTasks
		{
			get { return mTasks; }
		}
	}

	/// <summary>
	/// Moves an instance to other outputs; Test checks the combination, Apply commits it and
	/// queues a FeaturesChanged notification (Attributes) when the outputs changed.
	/// </summary>
	public class UpdateFeatureOutputs
	{
		private string mDisplay;
		private uint mHandle;
		private int mSources;
		private int mDestinations;
		private ArrayList mTasks = new ArrayList();

		public UpdateFeatureOutputs(string displayName, uint handle, int sourcesCombination, int destinationsCombination)
		{
			mDisplay = Device.Require(displayName);
			mHandle = handle;
			mSources = sourcesCombination;
			mDestinations = destinationsCombination;
		}

		public bool Test()
		{
			FeatureInstance feature = Device.Feature(mHandle);
			return feature != null && FeatureTypes.IsValidCombination(feature.Type, mSources, mDestinations);
		}

		public bool Apply()
		{
			lock (Device.Sync)
			{
				if (!Test())
					return false;
				FeatureInstance feature = Device.Feature(mHandle);
				if (feature.Sources != mSources || feature.Destinations != mDestinations)
				{
					Device.MoveFeature(feature, mSources, mDestinations);
					Device.QueueFeatureChange(mDisplay, mHandle, FeatureTypes.ChangedAttributes);
				}
				return true;
			}
		}

		public ArrayList CompletionTasks
		{
			get { return mTasks; }
		}
	}

	/// <summary>
	/// The instances shown on an output, top first, as boxed int handles.
	/// </summary>
	public class GetFeatureDestinationStack
	{
		private ArrayList mFeatures;

		public GetFeatureDestinationStack(string displayName, int outputIndex)
		{
			Device.Require(displayName);
			mFeatures = Device.Stack(outputIndex);
		}

		public ArrayList Features
		{
			get { return mFeatures; }
		}
	}

	/// <summary>
	/// Brings an instance on top of the stack of every output of the mask that is one of its
	/// destinations, in the constructor; Bring does it again.
	/// </summary>
	public class BringFeatureToTop
	{
		private uint mHandle;
		private int mCombination;
		private int mBrought;

		public BringFeatureToTop(string displayName, uint handle, int combination)
		{
			Device.Require(displayName);
			mHandle = handle;
			mCombination = combination;
			Bring();
		}

		public bool Bring()
		{
			mBrought = Device.BringToTop(mHandle, mCombination);
			return mBrought == mCombination;
		}

		public int DestinationsBroughtToTop
		{
			get { return mBrought; }
		}
	}

	/// <summary>
	/// The masks the Find escapes report: those of the instance's type, when the combination
	/// is a non-empty part of its sources (or destinations); 0 otherwise.
	/// </summary>
	internal static class FeatureMasks
	{
		public static int Of(string displayName, uint handle, int combination, bool source, bool adjustable)
		{
			Device.Require(displayName);
			lock (Device.Sync)
			{
				FeatureInstance feature = Device.Feature(handle);
				if (feature == null || combination == 0)
					return 0;
				int outputs = source ? feature.Sources : feature.Destinations;
				if ((combination & ~outputs) != 0)
					return 0;
				return adjustable ? FeatureTypes.AdjustableMask(feature.Type, source) : FeatureTypes.SupportedMask(feature.Type, source);
			}
		}
	}

	public class FindFeatureSourceSupportedAttributes
	{
		private int mMask;

		public FindFeatureSourceSupportedAttributes(string displayName, uint handle, int sourcesCombination)
		{
			mMask = FeatureMasks.Of(displayName, handle, sourcesCombination, true, false);
		}

		public int SupportedAttributes { get { return mMask; } }
	}

	public class FindFeatureSourcesAdjustableAttributes
	{
		private int mMask;

		public FindFeatureSourcesAdjustableAttributes(string displayName, uint handle, int sourcesCombination)
		{
			mMask = FeatureMasks.Of(displayName, handle, sourcesCombination, true, true);
		}

		public int AdjustableAttributes { get { return mMask; } }
	}

	public class FindFeatureDestinationSupportedAttributes
	{
		private int mMask;

		public FindFeatureDestinationSupportedAttributes(string displayName, uint handle, int destinationsCombination)
		{
			mMask = FeatureMasks.Of(displayName, handle, destinationsCombination, false, false);
		}

		public int SupportedAttributes { get { return mMask; } }
	}

	public class FindFeatureDestinationsAdjustableAttributes
	{
		private int mMask;

		public FindFeatureDestinationsAdjustableAttributes(string displayName, uint handle, int destinationsCombination)
		{
			mMask = FeatureMasks.Of(displayName, handle, destinationsCombination, false, true);
		}

		public int AdjustableAttributes { get { return mMask; } }
	}
}
