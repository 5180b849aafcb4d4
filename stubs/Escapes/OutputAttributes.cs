// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// Output attributes (the TV standard) and the ProcAmp controls.
using System;
using System.Collections;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// Output attribute ids (OutputSettingsId): 1 TV standard, supported and adjustable on the TV
	/// output only. The TV output takes NTSC and PAL, not PAL60.
	/// </summary>
	internal static class OutputIds
	{
		public const int TVStandard = 1;

		public static readonly int[] SupportedTVStandards = { TVStandards.NTSC, TVStandards.PAL };

		public static int[] Supported(int output)
		{
			Device.CheckOutput(output);
			return Device.IsTVOutput(output) ? new int[] { TVStandard } : new int[0];
		}
	}

	public class FindSupportedOutputAttributes
	{
		private Array mSupported;

		public FindSupportedOutputAttributes(string displayName, int outputIndex)
		{
			Device.Require(displayName);
			mSupported = OutputIds.Supported(outputIndex);
		}

		public Array SupportedAttributes
		{
			get { return mSupported; }
		}
	}

	public class FindAdjustableOutputAttributes
	{
		private Array mAdjustable;

		public FindAdjustableOutputAttributes(string displayName, int outputIndex)
		{
			Device.Require(displayName);
			mAdjustable = OutputIds.Supported(outputIndex);
		}

		public Array AdjustableAttributes
		{
			get { return mAdjustable; }
		}
	}

	/// <summary>
	/// Reads the committed TV standard and the standards the output takes; both are filled,
	/// whatever ids are asked, and are 0 and empty for an output that is not a TV output.
	/// </summary>
	public class GetOutputAttributes
	{
		private int mTVStandard;
		private Array mSupportedTVStandards;

		public GetOutputAttributes(string displayName, int outputIndex, Array ids)
		{
			Device.Require(displayName);
			mTVStandard = Device.TVStandard(outputIndex);
			mSupportedTVStandards = Device.IsTVOutput(outputIndex) ? (int[])OutputIds.SupportedTVStandards.Clone() : new int[0];
		}

		public Array SupportedTVStandards
		{
			get { return mSupportedTVStandards; }
		}

		public int TVStandard
		{
			get { return mTVStandard; }
		}
	}

	/// <summary>
	/// Stages the TV standard; a standard the output does not take, or any standard on an
	/// output that is not a TV output, fails Test and Apply.
	/// </summary>
	public class SetOutputAttributes
	{
		private int mOutput;
		private object mTVStandard;
		private gcDrvCompletionTask[] mTasks = new gcDrvCompletionTask[0];

		public SetOutputAttributes(string displayName, int outputIndex)
		{
			Device.Require(displayName);
			Device.CheckOutput(outputIndex);
			mOutput = outputIndex;
		}

		public int TVStandard
		{
			set { mTVStandard = value; }
		}

		public bool Test()
		{
			return Check();
		}

		public bool Apply()
		{
			if (!Check())
				return false;
			if (mTVStandard != null)
				Device.SetTVStandard(mOutput, (int)mTVStandard);
			return true;
		}

		public bool Reset()
		{
			mTVStandard = null;
			return true;
		}

		public gcDrvCompletionTask[] CompletionTasks
		{
			get { return mTasks; }
		}

		private bool Check()
		{
			if (mTVStandard == null)
				return true;
			return Device.IsTVOutput(mOutput) && Array.IndexOf(OutputIds.SupportedTVStandards, (int)mTVStandard) != -1;
		}
	}

	/// <summary>
	/// ProcAmp ranges by category (2 desktop on TV, 3 video on monitor, 4 video on TV) and type
	/// (1 anti-flicker, 2 brightness, 3 color enable, 4 contrast, 5 gamma, 6 hue, 7 saturation).
	/// The desktop on TV has no gamma; video on a monitor has no anti-flicker nor color enable;
	/// video on TV has neither of the three.
	/// </summary>
	internal static class ProcAmps
	{
		// Per type: minimum, maximum, increment, default; index 0 unused.
		private static readonly int[][] sRanges = {
			null,
			new int[] { 0, 3, 1, 2 },
			new int[] { -128, 127, 1, 0 },
			new int[] { 0, 1, 1, 1 },
			new int[] { 0, 255, 1, 128 },
			new int[] { 10, 30, 1, 22 },
			new int[] { -180, 180, 1, 0 },
			new int[] { 0, 255, 1, 128 } };

		public static bool Supported(int category, int type)
		{
			if (type < 1 || type > 7)
				return false;
			switch (category)
			{
				case 2:
					return type != 5;
				case 3:
					return type != 1 && type != 3;
				case 4:
					return type != 1 && type != 3 && type != 5;
				default:
					return false;
			}
		}

		public static int[] Range(int type)
		{
			return sRanges[type];
		}
	}

	public class GetProcAmp
	{
		private bool mSupported;
		private ProcAmpInfo mProcAmp;

		/// <summary>
		/// The five values of one ProcAmp control; all 0 for a control the board lacks.
		/// </summary>
		public class ProcAmpInfo
		{
			private int mCurrent;
			private int mDefault;
			private int mMinimum;
			private int mMaximum;
			private int mIncrement;

			internal ProcAmpInfo(int current, int[] range)
			{
				mCurrent = current;
				if (range != null)
				{
					mMinimum = range[0];
					mMaximum = range[1];
					mIncrement = range[2];
					mDefault = range[3];
				}
			}

			public int Current { get { return mCurrent; } }
			public int Default { get { return mDefault; } }
			public int Minimum { get { return mMinimum; } }
			public int Maximum { get { return mMaximum; } }
			public int Increment { get { return mIncrement; } }
		}

		public GetProcAmp(string displayName, int reserved, int category, int type)
		{
			DisplayState display = Device.Display(displayName);
			mSupported = ProcAmps.Supported(category, type);
			if (!mSupported)
			{
				mProcAmp = new ProcAmpInfo(0, null);
				return;
			}
			int[] range = ProcAmps.Range(type);
			lock (Device.Sync)
			{
				object current = display.ProcAmps[category * 100 + type];
				mProcAmp = new ProcAmpInfo(current == null ? range[3] : (int)current, range);
			}
		}

		public bool Supported
		{
			get { return mSupported; }
		}

		public ProcAmpInfo ProcAmp
		{
			get { return mProcAmp; }
		}
	}

	/// <summary>
	/// Sets one ProcAmp control on Apply. A value outside minimum..maximum, or a control the
	/// board lacks, is refused: Apply returns false and the value stays as it was.
	/// </summary>
	public class SetProcAmp
	{
		private string mDisplay;
		private int mCategory;
		private int mType;
		private object mValue;

		public SetProcAmp(string displayName, int reserved, int category, int type)
		{
			mDisplay = Device.Require(displayName);
			mCategory = category;
			mType = type;
		}

		public int ProcAmp
		{
			set { mValue = value; }
		}

		public bool Apply()
		{
			if (mValue == null || !ProcAmps.Supported(mCategory, mType))
				return false;
			int[] range = ProcAmps.Range(mType);
			int value = (int)mValue;
			if (value < range[0] || value > range[1])
				return false;
			DisplayState display = Device.Display(mDisplay);
			lock (Device.Sync)
			{
				display.ProcAmps[mCategory * 100 + mType] = value;
			}
			return true;
		}
	}
}
