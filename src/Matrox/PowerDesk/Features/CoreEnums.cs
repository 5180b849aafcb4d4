using System;

namespace Matrox.PowerDesk.Features
{
	#region ImageCommunication

	/// <summary>
	/// Customization Command type.
	/// </summary>
	public enum CustomizationCommand
	{
		/// <summary>
		/// Zero is the named None member here, so an unassigned CustomizationCommand field reads as
		/// no command rather than as Save.
		/// </summary>
		None			= 0,
		Save			= 1,
		Delete			= 2,
		Restore			= 3,
		Reset			= 4,
		SaveSnapshot	= 5,
		RestoreSnapshot	= 6
	}

	/// <summary>
	/// Image adjustment command type.
	/// </summary>
	public enum ImageCommand
	{
		/// <summary>
		/// NOOP is zero, so default(ImageCommand) is a no-op and does not move or resize the image.
		/// </summary>
		NOOP					= 0,
		MoveLeft				= 1,
		MoveRight				= 2,
		MoveUp					= 3,
		MoveDown				= 4,
		ShrinkHorizontal		= 5,
		ExpandHorizontal		= 6,
		ShrinkVertical			= 7,
		ExpandVertical			= 8,
	}

	#endregion
}

namespace Matrox.PowerDesk.Devices
{
	#region Hardware Enums

	/// <summary>
	/// Antialiasing modes.
	/// </summary>
	public enum DesktopLineAntiAliasing
	{
		/// <summary>
		/// On/Off pairs start at 1, so default(T), which is zero, matches no member; code switching
		/// on these needs a default branch.
		/// </summary>
		On				= 1,
		Off				= 2
	}

	/// <summary>
	/// Desktop mode.
	/// </summary>
	public enum DesktopMode
	{
		/// <summary>
		/// Values 1 to 7 are explicit, so inserting a mode anywhere would not shift existing
		/// numbers; keep them fixed.
		/// </summary>
		SingleNoFeature			= 1,
		SingleFeatureOnSecond	= 2,
		MultiDisplay			= 3,
		MultiDisplayFeatureOnThird	= 4,
		Merge2					= 5,
		Merge2FeatureOnThird	= 6,
		Merge3					= 7
	}

	/// <summary>
	/// The driver's package type.
	/// </summary>
	public enum DriverPackageType
	{
		Generic				= 1,
		Medical				= 2
	}

	/// <summary>
	/// Overlay flip on Vsync modes.
	/// </summary>
	public enum FlipOverlayOnVSync
	{
		On				= 1,
		Off				= 2
	}

	/// <summary>
	/// Gray palette modes.
	/// </summary>
	public enum GrayPaletteMode
	{
		FixedLinear		= 1,
		FixedNonLinear	= 2,
		Programmable	= 3
	}

	/// <summary>
	/// The numbering starts at Unknown = 1, leaving zero unnamed, so an uninitialised value is
	/// neither Unknown nor a real memory kind.
	/// </summary>
	public enum MemoryType
	{
		Unknown				= 1,
		WRAM				= 2,
		SDRAM				= 3,
		SGRAM_SSTL_8Mb		= 4,
		SGRAM_SSTL_16Mb		= 5,
		SGRAM_LVTTL_8Mb		= 6,
		SGRAM_LVTTL_16Mb	= 7,
		SGRAM_32Mb			= 8,
		SGRAM				= 9,
		SDRAM_DDR			= 10,
		SGRAM_DDR			= 11,
		FCRAM				= 12,
		FCRAM_DDR			= 13
	}

	/// <summary>
	/// Unknown is 1, not 0, so default(MonitorType) is not Unknown.
	/// </summary>
	public enum MonitorType
	{
		Unknown				= 1,
		CRT					= 2,
		FlatPanel			= 3,
		TV					= 4
	}

	/// <summary>
	/// Motion compensation capability modes.
	/// </summary>
	public enum MotionCompensation
	{
		On				= 1,
		Off				= 2
	}

	/// <summary>
	/// Output settings Ids.
	/// </summary>
	public enum OutputSettingsId
	{
		TVStandard		= 1
	}

	/// <summary>
	/// Overlay support capability modes.
	/// </summary>
	public enum OverlaySupport
	{
		On				= 1,
		Off				= 2
	}


	/// <summary>
	/// Pivot orientation.
	/// </summary>
	public enum PivotOrientation
	{
		Pivot_0				= 1,
		Pivot_90			= 2,
		Pivot_180			= 3,
		Pivot_270			= 4
	}

	/// <summary>
	/// Pivot style.
	/// </summary>
	public enum PivotStyle
	{
		MonitorsLinked		= 1,
		MonitorsNotLinked	= 2
	}

	/// <summary>
	/// Adapter settings ids.
	/// </summary>
	public enum PowerDeskCompatibleAdapterSettingsId
	{
		/// <summary>
		/// Ids are not in declaration order: AllowPortraitModes is 18 but listed before 15 and 16,
		/// and 17 has no member. The number is the identity, so keep existing values when
		/// reordering or adding.
		/// </summary>
		BusMastering			= 1,
		AGPSpeed				= 2,
		DisplaySetup			= 3,
		Registration			= 4,
		DX10BitsFrameBuffer		= 5,
		DXFullScreenAntiAliasing= 6,
		DXTextureFiltering		= 7,
		DXFlipOnVBlank			= 8,
		DXPolygonOffsetMethod	= 9,
		Desktop10bits			= 10,
		DesktopLineAntiAliasing	= 11,
		DesktopTextAntiAliasingGamma	= 12,
		MotionCompensation		= 13,
		OverlaySupport			= 14,
		AllowPortraitModes		= 18,
		SetPitchToWidth			= 15,
		FlipOverlayOnVSync		= 16
	}


	/// <summary>
	/// Display settings ids.
	/// </summary>
	public enum PowerDeskCompatibleDisplaySettingsId
	{
		/// <summary>
		/// EdgeOverlapReferenceMode is 15 but sits before 12 to 14. The listing groups related
		/// settings, and the explicit numbers stay unchanged.
		/// </summary>
		LargeCursors				= 1,
		ColorCursors				= 2,
		AlphaCursors				= 3,
		DeviceBitmapCaching			= 4,
		AlternateFillPolygons		= 5,
		Portrait					= 6,
		PivotOrientation			= 6,
		PivotStyle					= 7,
		UseGrayPalette				= 8,
		GrayPaletteMode				= 9,
		UseKiloGray					= 10,
		UseEdgeOverlapAdjustments	= 11,
		EdgeOverlapReferenceMode	= 15,
		EdgeOverlapA				= 12,
		EdgeOverlapB				= 13,
		EdgeOverlapC				= 14,
		ReorderSupport				= 16
	}


	/// <summary>
	/// Driver ProcAmp adjustment category.
	/// </summary>
	public enum ProcAmpCategory
	{
		/// <summary>
		/// Numbering starts at 2; no member has the value 1.
		/// </summary>
		DesktopOnTV				= 2,
		VideoOnMonitor			= 3,
		VideoOnTV				= 4
	}

	/// <summary>
	/// Driver ProcAmp adjustment type.
	/// </summary>
	public enum ProcAmpType
	{
		/// <summary>
		/// Brightness is 2 and ColorEnable is 3 despite the listed order. Rely on the values, not
		/// on member position.
		/// </summary>
		AntiFlicker			= 1,
		ColorEnable			= 3,
		Brightness			= 2,
		Contrast			= 4,
		Gamma				= 5,
		Hue					= 6,
		Saturation			= 7
	}

	/// <summary>
	/// Pitch adjustment modes.
	/// </summary>
	public enum SetPitchToWidth
	{
		On				= 1,
		Off				= 2
	}

	/// <summary>
	/// TVStandard is the value kind behind OutputSettingsId.TVStandard.
	/// </summary>
	public enum TVStandard
	{
		NTSC				= 1,
		PAL					= 2,
		PAL60				= 3
	}

	/// <summary>
	/// Gray palette modes.
	/// </summary>
	public enum UseGrayPalette
	{
		On				= 1,
		Off				= 2
	}

	/// <summary>
	/// Kilo Gray palette modes.
	/// </summary>
	public enum UseKiloGray
	{
		On				= 1,
		Off				= 2
	}


	#endregion
}

namespace Matrox.PowerDesk.Features
{
	/// <summary>
	/// Enum defining feature types.
	/// </summary>
    public enum FeatureType
    {
        /// <summary>
        /// Numbering starts at 1, so default(FeatureType) is not Desktop.
        /// </summary>
        Desktop = 1,
        Clone = 2,
        DVDMax = 3,
        Zoom = 4,
        PixelTouch = 5,
        AdjustTv = 6,
        AdjustMonitor = 7
    }
}

namespace Matrox.PowerDesk.Features
{
	/// <summary>
	/// Defines feature changes types.
	/// </summary>
    [Flags]
    public enum FeatureChanges
    {
        /// <summary>
        /// Each member is a separate bit so that changes combine with |; for example, State |
        /// Attributes is 48. Unknown is 1 and differs from None, which is zero and means no change.
        /// </summary>
        None = 0,
        Unknown = 1,
        Support = 2,
        Availability = 4,
        Visibility = 8,
        State = 16,
        Attributes = 32,
        SupportedAttributes = 64,
        AdjustableAttributes = 128
    }
}

namespace Matrox.PowerDesk.Features
{
	/// <summary>
	/// The list of clone feature specific attribute IDs.
	/// </summary>
    public enum CloneDestinationAttribute
    {
        /// <summary>
        /// The values are distinct bits.
        /// </summary>
        Method = 0x1,
        AllowPrescale = 0x2
    }

	/// <summary>
	/// Defines the available clone methods.
	/// </summary>
    public enum CloneMethod
    {
        Performance = 1,
        Quality = 2
    }
}
