// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// Per-feature attribute escapes. Getters read the committed value of one output of an
// instance; setters stage values for a combination of its sources or destinations.
using System;
using System.Collections;
using System.Drawing;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// The staged values of a feature attribute setter. Test checks them; Apply checks them and
	/// commits them all on every output of the combination, or none. A check fails for an
	/// unknown handle, a handle of another feature type, a combination that is empty or not
	/// part of the instance's outputs, an attribute that cannot change, or a value the board
	/// does not take. After a successful Apply the applied mask holds the bits that were staged
	/// (0 after a failure), and a FeaturesChanged notification (Attributes) is queued for the
	/// display the escape was sent to.
	/// </summary>
	internal sealed class StagedAttributes
	{
		private string mDisplay;
		private uint mHandle;
		private int mCombination;
		private int mType;
		private bool mSource;
		private Hashtable mStaged = new Hashtable();
		private int mApplied;
		private gcDrvCompletionTask[] mTasks = new gcDrvCompletionTask[0];

		public StagedAttributes(string displayName, uint handle, int combination, int type, bool source)
		{
			mDisplay = Device.Require(displayName);
			mHandle = handle;
			mCombination = combination;
			mType = type;
			mSource = source;
		}

		public void Stage(int bit, object value)
		{
			mStaged[bit] = value;
		}

		public bool Test()
		{
			lock (Device.Sync)
			{
				return Check() != null;
			}
		}

		public bool Apply()
		{
			lock (Device.Sync)
			{
				mApplied = 0;
				FeatureInstance feature = Check();
				if (feature == null)
					return false;
				// Bits in ascending order, so the monitor commands act after the plain values.
				ArrayList bits = new ArrayList(mStaged.Keys);
				bits.Sort();
				foreach (int bit in bits)
				{
					string key = FeatureTypes.Key(mType, mSource, bit);
					for (int output = 0; output < Device.OutputCount; output++)
					{
						if ((mCombination & (1 << output)) != 0)
							FeatureTypes.Commit(feature, output, key, mStaged[bit]);
					}
					mApplied |= bit;
				}
				if (mApplied != 0)
					Device.QueueFeatureChange(mDisplay, mHandle, FeatureTypes.ChangedAttributes);
				return true;
			}
		}

		public int Applied
		{
			get { return mApplied; }
		}

		public gcDrvCompletionTask[] Tasks
		{
			get { return mTasks; }
		}

		private FeatureInstance Check()
		{
			FeatureInstance feature = Device.Feature(mHandle);
			if (feature == null || feature.Type != mType)
				return null;
			int outputs = mSource ? feature.Sources : feature.Destinations;
			if (mCombination == 0 || (mCombination & ~outputs) != 0)
				return null;
			int adjustable = FeatureTypes.AdjustableMask(mType, mSource);
			foreach (DictionaryEntry entry in mStaged)
			{
				int bit = (int)entry.Key;
				if ((adjustable & bit) == 0)
					return null;
				string key = FeatureTypes.Key(mType, mSource, bit);
				for (int output = 0; output < Device.OutputCount; output++)
				{
					if ((mCombination & (1 << output)) != 0 && !FeatureTypes.IsValid(output, key, entry.Value))
						return null;
				}
			}
			return feature;
		}
	}

	#region Type 2: clone

	public class GetCloneDestinationAttributes
	{
		private int mMethod;
		private bool mAllowPreScale;

		public GetCloneDestinationAttributes(string displayName, uint handle, int outputIndex)
		{
			FeatureInstance feature = FeatureTypes.Require(displayName, handle, FeatureTypes.Clone, outputIndex);
			mMethod = (int)FeatureTypes.Value(feature, outputIndex, "Method");
			mAllowPreScale = (bool)FeatureTypes.Value(feature, outputIndex, "AllowPreScale");
		}

		public int Method { get { return mMethod; } }
		public bool AllowPreScale { get { return mAllowPreScale; } }
	}

	public class SetCloneDestinationsAttributes
	{
		private StagedAttributes mStaged;

		public SetCloneDestinationsAttributes(string displayName, uint handle, int destinationsCombination)
		{
			mStaged = new StagedAttributes(displayName, handle, destinationsCombination, FeatureTypes.Clone, false);
		}

		public int Method { set { mStaged.Stage(1, value); } }
		public bool AllowPreScale { set { mStaged.Stage(2, value); } }

		public bool Test() { return mStaged.Test(); }
		public bool Apply() { return mStaged.Apply(); }
		public gcDrvCompletionTask[] CompletionTasks { get { return mStaged.Tasks; } }
		public int AppliedAttributes { get { return mStaged.Applied; } }
	}

	#endregion

	#region Type 3: DVD video

	public class GetDVDMaxSourceAttributes
	{
		private int mPreserveAspectRatio;
		private bool mPreserveCropping;
		private int mSyncMethod;

		public GetDVDMaxSourceAttributes(string displayName, uint handle, int outputIndex)
		{
			FeatureInstance feature = FeatureTypes.Require(displayName, handle, FeatureTypes.DVDMax, outputIndex);
			mPreserveAspectRatio = (int)FeatureTypes.Value(feature, outputIndex, "PreserveAspectRatio");
			mPreserveCropping = (bool)FeatureTypes.Value(feature, outputIndex, "PreserveCropping");
			mSyncMethod = (int)FeatureTypes.Value(feature, outputIndex, "SyncMethod");
		}

		public int PreserveAspectRatio { get { return mPreserveAspectRatio; } }
		public bool PreserveCropping { get { return mPreserveCropping; } }
		public int SyncMethod { get { return mSyncMethod; } }
	}

	public class SetDVDMaxSourcesAttributes
	{
		private StagedAttributes mStaged;

		public SetDVDMaxSourcesAttributes(string displayName, uint handle, int sourcesCombination)
		{
			mStaged = new StagedAttributes(displayName, handle, sourcesCombination, FeatureTypes.DVDMax, true);
		}

		public bool PreserveCropping { set { mStaged.Stage(1, value); } }
		public int PreserveAspectRatio { set { mStaged.Stage(2, value); } }
		public int SyncMethod { set { mStaged.Stage(4, value); } }

		public bool Test() { return mStaged.Test(); }
		public bool Apply() { return mStaged.Apply(); }
		public gcDrvCompletionTask[] CompletionTasks { get { return mStaged.Tasks; } }
		public int AppliedAttributes { get { return mStaged.Applied; } }
	}

	/// <summary>
	/// VideoRunning follows the output's video-running property (Board.SetVideoRunning).
	/// </summary>
	public class GetDVDMaxDestinationAttributes
	{
		private int mAspectRatio;
		private int mVideoRunning;

		public GetDVDMaxDestinationAttributes(string displayName, uint handle, int outputIndex)
		{
			FeatureInstance feature = FeatureTypes.Require(displayName, handle, FeatureTypes.DVDMax, outputIndex);
			mAspectRatio = (int)FeatureTypes.Value(feature, outputIndex, "AspectRatio");
			mVideoRunning = Device.OutputProperties(outputIndex) & 4;
		}

		public int AspectRatio { get { return mAspectRatio; } }
		public int VideoRunning { get { return mVideoRunning; } }
	}

	public class SetDVDMaxDestinationsAttributes
	{
		private StagedAttributes mStaged;

		public SetDVDMaxDestinationsAttributes(string displayName, uint handle, int destinationsCombination)
		{
			mStaged = new StagedAttributes(displayName, handle, destinationsCombination, FeatureTypes.DVDMax, false);
		}

		public int AspectRatio { set { mStaged.Stage(1, value); } }

		public bool Test() { return mStaged.Test(); }
		public bool Apply() { return mStaged.Apply(); }
		public gcDrvCompletionTask[] CompletionTasks { get { return mStaged.Tasks; } }
		public int AppliedAttributes { get { return mStaged.Applied; } }
	}

	#endregion

	#region Type 4: zoom

	public class GetZoomSourceAttributes
	{
		private int mPanningStyle;
		private Rectangle mSourceRect;

		public GetZoomSourceAttributes(string displayName, uint handle, int outputIndex)
		{
			FeatureInstance feature = FeatureTypes.Require(displayName, handle, FeatureTypes.Zoom, outputIndex);
			mPanningStyle = (int)FeatureTypes.Value(feature, outputIndex, "PanningStyle");
			mSourceRect = (Rectangle)FeatureTypes.Value(feature, outputIndex, "SourceRect");
		}

		public int PanningStyle { get { return mPanningStyle; } }
		public Rectangle SourceRect { get { return mSourceRect; } }
	}

	public class SetZoomSourcesAttributes
	{
		private StagedAttributes mStaged;

		public SetZoomSourcesAttributes(string displayName, uint handle, int sourcesCombination)
		{
			mStaged = new StagedAttributes(displayName, handle, sourcesCombination, FeatureTypes.Zoom, true);
		}

		public Rectangle SourceRect { set { mStaged.Stage(1, value); } }
		public int PanningStyle { set { mStaged.Stage(2, value); } }

		public bool Test() { return mStaged.Test(); }
		public bool Apply() { return mStaged.Apply(); }
		public gcDrvCompletionTask[] CompletionTasks { get { return mStaged.Tasks; } }
		public int AppliedAttributes { get { return mStaged.Applied; } }
	}

	public class GetZoomDestinationAttributes
	{
		private int mFiltering;

		public GetZoomDestinationAttributes(string displayName, uint handle, int outputIndex)
		{
			FeatureInstance feature = FeatureTypes.Require(displayName, handle, FeatureTypes.Zoom, outputIndex);
			mFiltering = (int)FeatureTypes.Value(feature, outputIndex, "Filtering");
		}

		public int Filtering { get { return mFiltering; } }
	}

	public class SetZoomDestinationsAttributes
	{
		private StagedAttributes mStaged;

		public SetZoomDestinationsAttributes(string displayName, uint handle, int destinationsCombination)
		{
			mStaged = new StagedAttributes(displayName, handle, destinationsCombination, FeatureTypes.Zoom, false);
		}

		public int Filtering { set { mStaged.Stage(1, value); } }

		public bool Test() { return mStaged.Test(); }
		public bool Apply() { return mStaged.Apply(); }
		public gcDrvCompletionTask[] CompletionTasks { get { return mStaged.Tasks; } }
		public int AppliedAttributes { get { return mStaged.Applied; } }
	}

	#endregion

	#region Type 5: pixel zoom

	/// <summary>
	/// SupportedZoomFactors: 2 = x2, 4 = x4.
	/// </summary>
	public class GetPixelTouchSourceAttributes
	{
		private int mZoomFactor;
		private Point mOrigin;

		public GetPixelTouchSourceAttributes(string displayName, uint handle, int outputIndex)
		{
			FeatureInstance feature = FeatureTypes.Require(displayName, handle, FeatureTypes.PixelTouch, outputIndex);
			mZoomFactor = (int)FeatureTypes.Value(feature, outputIndex, "ZoomFactor");
			mOrigin = (Point)FeatureTypes.Value(feature, outputIndex, "Origin");
		}

		public int ZoomFactor { get { return mZoomFactor; } }
		public int SupportedZoomFactors { get { return 2 | 4; } }
		public Point Origin { get { return mOrigin; } }
	}

	public class SetPixelTouchSourcesAttributes
	{
		private StagedAttributes mStaged;

		public SetPixelTouchSourcesAttributes(string displayName, uint handle, int sourcesCombination)
		{
			mStaged = new StagedAttributes(displayName, handle, sourcesCombination, FeatureTypes.PixelTouch, true);
		}

		public int ZoomFactor { set { mStaged.Stage(0x2, value); } }
		public Point Origin { set { mStaged.Stage(0x4, value); } }

		public bool Test() { return mStaged.Test(); }
		public bool Apply() { return mStaged.Apply(); }
		public gcDrvCompletionTask[] CompletionTasks { get { return mStaged.Tasks; } }
		public int AppliedAttributes { get { return mStaged.Applied; } }
	}

	/// <summary>
	/// SupportedZoomTypes: 1 = scaling by the hardware, the only type.
	/// </summary>
	public class GetPixelTouchDestinationAttributes
	{
		private int mPanningStyle;
		private int mZoomType;

		public GetPixelTouchDestinationAttributes(string displayName, uint handle, int outputIndex)
		{
			FeatureInstance feature = FeatureTypes.Require(displayName, handle, FeatureTypes.PixelTouch, outputIndex);
			mPanningStyle = (int)FeatureTypes.Value(feature, outputIndex, "PanningStyle");
			mZoomType = (int)FeatureTypes.Value(feature, outputIndex, "ZoomType");
		}

		public int PanningStyle { get { return mPanningStyle; } }
		public int ZoomType { get { return mZoomType; } }
		public int SupportedZoomTypes { get { return 1; } }
	}

	public class SetPixelTouchDestinationsAttributes
	{
		private StagedAttributes mStaged;

		public SetPixelTouchDestinationsAttributes(string displayName, uint handle, int destinationsCombination)
		{
			mStaged = new StagedAttributes(displayName, handle, destinationsCombination, FeatureTypes.PixelTouch, false);
		}

		public int ZoomType { set { mStaged.Stage(0x20000, value); } }
		public int PanningStyle { set { mStaged.Stage(0x40000, value); } }

		public bool Test() { return mStaged.Test(); }
		public bool Apply() { return mStaged.Apply(); }
		public gcDrvCompletionTask[] CompletionTasks { get { return mStaged.Tasks; } }
		public int AppliedAttributes { get { return mStaged.Applied; } }
	}

	#endregion

	#region Type 6: TV adjustment

	/// <summary>
	/// Bits of the TV adjustment attributes in the Find masks.
	/// </summary>
	public static class SupportedTVAdjustAttributes
	{
		public const int BoundingRect = 1;
		public const int DisplayRect = 2;
		public const int Overscan = 4;
	}

	/// <summary>
	/// BoundingRect is the TV frame of the output's current standard; DisplayRect, the part of
	/// it the desktop is shown in, starts as the whole frame.
	/// </summary>
	public class GetTVAdjustDestinationAttributes
	{
		private Rectangle mBoundingRect;
		private Rectangle mDisplayRect;
		private bool mOverscan;

		public GetTVAdjustDestinationAttributes(string displayName, uint handle, int outputIndex)
		{
			FeatureInstance feature = FeatureTypes.Require(displayName, handle, FeatureTypes.AdjustTv, outputIndex);
			mBoundingRect = Device.TVFrame(outputIndex);
			mDisplayRect = (Rectangle)FeatureTypes.Value(feature, outputIndex, "DisplayRect");
			mOverscan = (bool)FeatureTypes.Value(feature, outputIndex, "Overscan");
		}

		public Rectangle BoundingRect { get { return mBoundingRect; } }
		public Rectangle DisplayRect { get { return mDisplayRect; } }
		public bool Overscan { get { return mOverscan; } }
	}

	/// <summary>
	/// A display rectangle must be non-empty and inside the TV frame.
	/// </summary>
	public class SetTVAdjustDestinationsAttributes
	{
		private StagedAttributes mStaged;

		public SetTVAdjustDestinationsAttributes(string displayName, uint handle, int destinationsCombination)
		{
			mStaged = new StagedAttributes(displayName, handle, destinationsCombination, FeatureTypes.AdjustTv, false);
		}

		public Rectangle DisplayRect { set { mStaged.Stage(SupportedTVAdjustAttributes.DisplayRect, value); } }
		public bool Overscan { set { mStaged.Stage(SupportedTVAdjustAttributes.Overscan, value); } }

		public bool Test() { return mStaged.Test(); }
		public bool Apply() { return mStaged.Apply(); }
		public gcDrvCompletionTask[] CompletionTasks { get { return mStaged.Tasks; } }
	}

	#endregion

	#region Type 7: monitor adjustment

	public class GetMonitorAdjustDestinationAttributes
	{
		private bool mCustomizationsInUse;
		private int mRefresh;
		private bool mCurrentModeCustomized;
		private bool mOutsideWindowsPruning;

		public GetMonitorAdjustDestinationAttributes(string displayName, uint handle, int outputIndex)
		{
			FeatureInstance feature = FeatureTypes.Require(displayName, handle, FeatureTypes.AdjustMonitor, outputIndex);
			mCustomizationsInUse = (bool)FeatureTypes.Value(feature, outputIndex, "CustomizationsInUse");
			mRefresh = (int)FeatureTypes.Value(feature, outputIndex, "Refresh");
			mCurrentModeCustomized = (bool)FeatureTypes.Value(feature, outputIndex, "CurrentModeCustomized");
			mOutsideWindowsPruning = (bool)FeatureTypes.Value(feature, outputIndex, "OutsideWindowsPruning");
		}

		public bool CustomizationsInUse { get { return mCustomizationsInUse; } }
		public int Refresh { get { return mRefresh; } }
		public bool CurrentModeCustomized { get { return mCurrentModeCustomized; } }
		public bool OutsideWindowsPruning { get { return mOutsideWindowsPruning; } }
	}

	/// <summary>
	/// The refresh rate must lie in the monitor's vertical range; commands are 0 to 6
	/// (customization) and 0 to 8 (image).
	/// </summary>
	public class SetMonitorAdjustDestinationsAttributes
	{
		private StagedAttributes mStaged;

		public SetMonitorAdjustDestinationsAttributes(string displayName, uint handle, int destinationsCombination)
		{
			mStaged = new StagedAttributes(displayName, handle, destinationsCombination, FeatureTypes.AdjustMonitor, false);
		}

		public bool CustomizationsInUse { set { mStaged.Stage(1, value); } }
		public int Refresh { set { mStaged.Stage(2, value); } }
		public bool CurrentModeCustomized { set { mStaged.Stage(4, value); } }
		public int CustomizationCommand { set { mStaged.Stage(16, value); } }
		public int ImageCommand { set { mStaged.Stage(32, value); } }

		public bool Test() { return mStaged.Test(); }
		public bool Apply() { return mStaged.Apply(); }
		public gcDrvCompletionTask[] CompletionTasks { get { return mStaged.Tasks; } }
	}

	#endregion
}
