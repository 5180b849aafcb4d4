// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// Adapter attributes (board-wide settings) and the display setup structure.
using System;
using System.Collections;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// How the board's outputs make up desktops. The default constructor allocates two layouts
	/// with four output-sequence slots each, all 255 (unused). Setups compare by value: the
	/// layout count, the reserved outputs and the used layouts.
	/// </summary>
	[Serializable]
	public class DisplaySetup
	{
		public int iNumLayouts;
		public int fOutputsReservedForFeatures;
		public Layout[] oLayouts;

		[Serializable]
		public struct Layout
		{
			public int iWidth;
			public int iHeight;
			public int[] aiOutputSequence;
		}

		public DisplaySetup()
		{
			oLayouts = new Layout[2];
			for (int i = 0; i < oLayouts.Length; i++)
			{
				oLayouts[i].aiOutputSequence = new int[4];
				for (int j = 0; j < 4; j++)
					oLayouts[i].aiOutputSequence[j] = 255;
			}
		}

		public override bool Equals(object src)
		{
			DisplaySetup other = src as DisplaySetup;
			if (other == null || other.iNumLayouts != iNumLayouts || other.fOutputsReservedForFeatures != fOutputsReservedForFeatures)
				return false;
			if (iNumLayouts < 0 || iNumLayouts > oLayouts.Length || iNumLayouts > other.oLayouts.Length)
				return false;
			for (int i = 0; i < iNumLayouts; i++)
			{
				Layout a = oLayouts[i];
				Layout b = other.oLayouts[i];
				if (a.iWidth != b.iWidth || a.iHeight != b.iHeight)
					return false;
				int length = a.aiOutputSequence == null ? 0 : a.aiOutputSequence.Length;
				if (length != (b.aiOutputSequence == null ? 0 : b.aiOutputSequence.Length))
					return false;
				for (int j = 0; j < length; j++)
				{
					if (a.aiOutputSequence[j] != b.aiOutputSequence[j])
						return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			int hash = iNumLayouts * 31 + fOutputsReservedForFeatures;
			for (int i = 0; i < iNumLayouts && i < oLayouts.Length; i++)
				hash = hash * 31 + oLayouts[i].iWidth * 7 + oLayouts[i].iHeight;
			return hash;
		}

		internal DisplaySetup Copy()
		{
			DisplaySetup copy = new DisplaySetup();
			copy.iNumLayouts = iNumLayouts;
			copy.fOutputsReservedForFeatures = fOutputsReservedForFeatures;
			copy.oLayouts = new Layout[oLayouts.Length];
			for (int i = 0; i < oLayouts.Length; i++)
			{
				copy.oLayouts[i] = oLayouts[i];
				if (oLayouts[i].aiOutputSequence != null)
					copy.oLayouts[i].aiOutputSequence = (int[])oLayouts[i].aiOutputSequence.Clone();
			}
			return copy;
		}

		/// <summary>
		/// A setup in the board's convention: every slot 255, the mode told by the layout count,
		/// the layout width and the outputs reserved for features (2 = output 1, 4 = output 2).
		/// </summary>
		internal static DisplaySetup Make(int layouts, int reserved, int width)
		{
			DisplaySetup setup = new DisplaySetup();
			setup.iNumLayouts = layouts;
			setup.fOutputsReservedForFeatures = reserved;
			for (int i = 0; i < layouts; i++)
			{
				setup.oLayouts[i].iWidth = width;
				setup.oLayouts[i].iHeight = 1;
			}
			return setup;
		}

		/// <summary>
		/// The setups the board offers: one desktop (alone, or with output 1 kept for features),
		/// two desktops (alone, or with output 2 kept for features), and one desktop merged over
		/// outputs 0 and 1 (alone, or with output 2 kept for features). A desktop merged over all
		/// three outputs is not offered, as output 2 is a TV output.
		/// </summary>
		internal static DisplaySetup[] Supported()
		{
			return new DisplaySetup[] {
				Make(1, 0, 1),
				Make(1, 2, 1),
				Make(2, 0, 1),
				Make(2, 4, 1),
				Make(1, 0, 2),
				Make(1, 4, 2) };
		}

		internal static bool IsSupported(DisplaySetup setup)
		{
			return setup != null && Array.IndexOf(Supported(), setup) != -1;
		}
	}

	/// <summary>
	/// Adapter attribute ids (the callers' adapter settings id values), what the board
	/// supports, what it lets change, the power-on values and the accepted values.
	/// </summary>
	internal static class AdapterIds
	{
		public const int BusMastering = 1;
		public const int AGPSpeed = 2;
		public const int DisplaySetup = 3;
		public const int Registration = 4;
		public const int DX10BitsFrameBuffer = 5;
		public const int DXFullScreenAntiAliasing = 6;
		public const int DXTextureFiltering = 7;
		public const int DXFlipOnVBlank = 8;
		public const int DXPolygonOffsetMethod = 9;
		public const int Desktop10bits = 10;
		public const int DesktopLineAntiAliasing = 11;
		public const int DesktopTextAntiAliasingGamma = 12;
		public const int MotionCompensation = 13;
		public const int OverlaySupport = 14;

		// The board registers itself and always compensates motion, so those two are read-only.
		public static readonly int[] Supported = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 };
		public static readonly int[] Adjustable = { 1, 2, 3, 5, 6, 7, 8, 9, 10, 11, 12, 14 };

		public static readonly int[] SupportedAGPSpeeds = { 2, 4 };
		private static readonly int[] sOnOff = { 1, 2 };
		private static readonly int[] sAntiAliasing = { 80, 81, 82, 83, 84 };
		private static readonly int[] sTextureFiltering = { 0xFFFFFF, -65022, -64765, -16580609, -16645630, -16645373 };
		private static readonly int[] sFlipOnVBlank = { 1, 2, 3 };
		private static readonly int[] sPolygonOffset = { 1, 2 };
		// Text anti-aliasing gamma, in tenths.
		public const int MinGamma = 10;
		public const int MaxGamma = 30;

		public static Hashtable Defaults()
		{
			Hashtable values = new Hashtable();
			values[BusMastering] = 1;
			values[AGPSpeed] = 4;
			// Two desktops, as \\.\DISPLAY1 and \\.\DISPLAY2 are both attached at power-on, and the
			// TV output kept for features.
			values[DisplaySetup] = Escapes.DisplaySetup.Make(2, 4, 1);
			values[Registration] = true;
			values[DX10BitsFrameBuffer] = 2;
			values[DXFullScreenAntiAliasing] = 80;
			values[DXTextureFiltering] = 0xFFFFFF;
			values[DXFlipOnVBlank] = 3;
			values[DXPolygonOffsetMethod] = 1;
			values[Desktop10bits] = 2;
			values[DesktopLineAntiAliasing] = 2;
			values[DesktopTextAntiAliasingGamma] = 22;
			values[MotionCompensation] = 1;
			values[OverlaySupport] = 1;
			return values;
		}

		public static bool IsValid(int id, object value)
		{
			if (Array.IndexOf(Adjustable, id) == -1)
				return false;
			switch (id)
			{
				case BusMastering:
					return (int)value == 0 || (int)value == 1;
				case AGPSpeed:
					return Array.IndexOf(SupportedAGPSpeeds, (int)value) != -1;
				case DisplaySetup:
					return Escapes.DisplaySetup.IsSupported((Escapes.DisplaySetup)value);
				case DXFullScreenAntiAliasing:
					return Array.IndexOf(sAntiAliasing, (int)value) != -1;
				case DXTextureFiltering:
					return Array.IndexOf(sTextureFiltering, (int)value) != -1;
				case DXFlipOnVBlank:
					return Array.IndexOf(sFlipOnVBlank, (int)value) != -1;
				case DXPolygonOffsetMethod:
					return Array.IndexOf(sPolygonOffset, (int)value) != -1;
				case DesktopTextAntiAliasingGamma:
					return (int)value >= MinGamma && (int)value <= MaxGamma;
				default:
					return Array.IndexOf(sOnOff, (int)value) != -1;
			}
		}
	}

	public class FindSupportedAdapterAttributes
	{
		private Array mSupported;

		public FindSupportedAdapterAttributes(string displayName)
		{
			Device.Require(displayName);
			mSupported = (int[])AdapterIds.Supported.Clone();
		}

		public Array SupportedAttributes
		{
			get { return mSupported; }
		}
	}

	public class FindAdjustableAdapterAttributes
	{
		private Array mAdjustable;

		public FindAdjustableAdapterAttributes(string displayName)
		{
			Device.Require(displayName);
			mAdjustable = (int[])AdapterIds.Adjustable.Clone();
		}

		public Array AdjustableAttributes
		{
			get { return mAdjustable; }
		}
	}

	/// <summary>
	/// Reads the committed adapter attributes. Every value is filled, whatever ids are asked.
	/// </summary>
	public class GetAdapterAttributes
	{
		private Hashtable mValues;
		private Hashtable mDefaults = AdapterIds.Defaults();

		public GetAdapterAttributes(string displayName, Array ids)
		{
			Device.Require(displayName);
			lock (Device.Sync)
			{
				mValues = (Hashtable)Device.AdapterValues.Clone();
			}
		}

		private int Value(int id)
		{
			return (int)mValues[id];
		}

		private int Default(int id)
		{
			return (int)mDefaults[id];
		}

		public int BusMastering { get { return Value(AdapterIds.BusMastering); } }
		public int AGPSpeed { get { return Value(AdapterIds.AGPSpeed); } }
		public Array SupportedAGPSpeeds { get { return (int[])AdapterIds.SupportedAGPSpeeds.Clone(); } }
		public DisplaySetup SelectedDisplaySetup { get { return ((DisplaySetup)mValues[AdapterIds.DisplaySetup]).Copy(); } }
		public DisplaySetup[] SupportedDisplaySetups { get { return DisplaySetup.Supported(); } }
		public bool Registered { get { return (bool)mValues[AdapterIds.Registration]; } }

		public int DX10BitsFrameBuffer { get { return Value(AdapterIds.DX10BitsFrameBuffer); } }
		public int DXFullScreenAntiAliasing { get { return Value(AdapterIds.DXFullScreenAntiAliasing); } }
		public int DXTextureFiltering { get { return Value(AdapterIds.DXTextureFiltering); } }
		public int DXFlipOnVBlank { get { return Value(AdapterIds.DXFlipOnVBlank); } }
		public int DXPolygonOffsetMethod { get { return Value(AdapterIds.DXPolygonOffsetMethod); } }
		public int Desktop10bits { get { return Value(AdapterIds.Desktop10bits); } }
		public int DesktopLineAntiAliasing { get { return Value(AdapterIds.DesktopLineAntiAliasing); } }
		public int DesktopTextAntiAliasingGamma { get { return Value(AdapterIds.DesktopTextAntiAliasingGamma); } }
		public int MotionComp { get { return Value(AdapterIds.MotionCompensation); } }
		public int OverlaySupport { get { return Value(AdapterIds.OverlaySupport); } }

		public int DX10BitsFrameBufferDefault { get { return Default(AdapterIds.DX10BitsFrameBuffer); } }
		public int DXFullScreenAntiAliasingDefault { get { return Default(AdapterIds.DXFullScreenAntiAliasing); } }
		public int DXTextureFilteringDefault { get { return Default(AdapterIds.DXTextureFiltering); } }
		public int DXFlipOnVBlankDefault { get { return Default(AdapterIds.DXFlipOnVBlank); } }
		public int DXPolygonOffsetMethodDefault { get { return Default(AdapterIds.DXPolygonOffsetMethod); } }
		public int Desktop10bitsDefault { get { return Default(AdapterIds.Desktop10bits); } }
		public int DesktopLineAntiAliasingDefault { get { return Default(AdapterIds.DesktopLineAntiAliasing); } }
		public int MotionCompDefault { get { return Default(AdapterIds.MotionCompensation); } }
		public int OverlaySupportDefault { get { return Default(AdapterIds.OverlaySupport); } }
	}

	/// <summary>
	/// Stages adapter attributes; Test checks them, Apply checks and commits them all or none.
	/// A value the board does not accept, or an attribute it does not let change, fails both.
	/// Staged values stay after Apply until Reset.
	/// </summary>
	public class SetAdapterAttributes
	{
		private Hashtable mStaged = new Hashtable();
		private gcDrvCompletionTask[] mTasks = new gcDrvCompletionTask[0];

		public SetAdapterAttributes(string displayName)
		{
			Device.Require(displayName);
		}

		public int BusMastering { set { mStaged[AdapterIds.BusMastering] = value; } }
		public int AGPSpeed { set { mStaged[AdapterIds.AGPSpeed] = value; } }
		public DisplaySetup SelectedDisplaySetup { set { mStaged[AdapterIds.DisplaySetup] = value == null ? null : value.Copy(); } }
		public bool Register { set { mStaged[AdapterIds.Registration] = value; } }
		public int DX10BitsFrameBuffer { set { mStaged[AdapterIds.DX10BitsFrameBuffer] = value; } }
		public int DXFullScreenAntiAliasing { set { mStaged[AdapterIds.DXFullScreenAntiAliasing] = value; } }
		public int DXTextureFiltering { set { mStaged[AdapterIds.DXTextureFiltering] = value; } }
		public int DXFlipOnVBlank { set { mStaged[AdapterIds.DXFlipOnVBlank] = value; } }
		public int DXPolygonOffsetMethod { set { mStaged[AdapterIds.DXPolygonOffsetMethod] = value; } }
		public int Desktop10bits { set { mStaged[AdapterIds.Desktop10bits] = value; } }
		public int DesktopLineAntiAliasing { set { mStaged[AdapterIds.DesktopLineAntiAliasing] = value; } }
		public int DesktopTextAntiAliasingGamma { set { mStaged[AdapterIds.DesktopTextAntiAliasingGamma] = value; } }
		public int MotionComp { set { mStaged[AdapterIds.MotionCompensation] = value; } }
		public int OverlaySupport { set { mStaged[AdapterIds.OverlaySupport] = value; } }

		public bool Test()
		{
			if (!Check())
				return false;
			AskForTasks();
			return true;
		}

		public bool Apply()
		{
			lock (Device.Sync)
			{
				if (!Check())
					return false;
				AskForTasks();
				foreach (DictionaryEntry entry in mStaged)
				{
					object value = entry.Value;
					if (value is DisplaySetup)
						value = ((DisplaySetup)value).Copy();
					Device.AdapterValues[entry.Key] = value;
				}
				return true;
			}
		}

		public bool Reset()
		{
			mStaged.Clear();
			return true;
		}

		public gcDrvCompletionTask[] CompletionTasks
		{
			get { return mTasks; }
		}

		private bool Check()
		{
			foreach (DictionaryEntry entry in mStaged)
			{
				if (entry.Value == null || !AdapterIds.IsValid((int)entry.Key, entry.Value))
					return false;
			}
			return true;
		}

		/// <summary>
		/// What the driver asks for once the staged values are in: a new desktop layout resets
		/// the display and rebuilds the first output's mode list; a new 10-bit setting needs a
		/// restart, after which the display is reset.
		/// </summary>
		private void AskForTasks()
		{
			ArrayList tasks = new ArrayList();
			if (Changes(AdapterIds.DisplaySetup))
			{
				tasks.Add(Board.CompletionTask((int)CompletionTaskId.ResetDisplay, 0, 0, 0, 0, 0, 0, 0));
				tasks.Add(Board.CompletionTask((int)CompletionTaskId.RebuildModeList, 0, 0, 0, 0, 0, 0, 0));
			}
			if (Changes(AdapterIds.DX10BitsFrameBuffer) || Changes(AdapterIds.Desktop10bits))
			{
				tasks.Add(Board.CompletionTask((int)CompletionTaskId.Reboot, 0, 0, 0, 0, 0, 0, 0));
				tasks.Add(Board.CompletionTask((int)CompletionTaskId.ResetDisplay, 0, 0, 0, 0, 0, 0, 0));
			}
			mTasks = (gcDrvCompletionTask[])tasks.ToArray(typeof(gcDrvCompletionTask));
		}

		private bool Changes(int id)
		{
			return mStaged.ContainsKey(id) && !mStaged[id].Equals(Device.AdapterValues[id]);
		}
	}
}
