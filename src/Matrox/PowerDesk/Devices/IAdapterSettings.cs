namespace Matrox.PowerDesk.Devices
{
	/// <summary>
	/// Each value equals the speed multiplier, so 4 means 4x.
	/// </summary>
	public enum AGPSpeed
	{
		AGP_1x		= 1,
		AGP_2x		= 2,
		AGP_4x		= 4,
	}

	/// <summary>
	/// On and Off are 1 and 2, not boolean values; 0 is not a member.
	/// </summary>
	public enum AllowPortraitModes
	{
		On			= 1, 
		Off			= 2,
	}

	public enum DX10BitsFrameBuffer
	{
		On			= 1, 
		Off			= 2,
	}
	
	public enum DXFlipOnVBlank
	{
		AlwaysOn	= 1, 
		AlwaysOff	= 2, 
		OnByDefault	= 3 
	}

	/// <summary>
	/// These values are not ordinal; the order of the members does not match the numbers, so
	/// compare by name and never by size.
	/// </summary>
	public enum DXFullScreenAntiAliasing
	{
		Force16X	= 83, 
		Force4X		= 81, 
		Use16X		= 82, 
		Use4X		= 80,     
		Never		= 84
 	}

	public enum DXPolygonOffsetMethod
	{
		Quality		= 1,
		Performance	= 2
	}
	
	/// <summary>
	/// Default and the Force values are fixed bit patterns that are passed through as they are;
	/// never do arithmetic on them or renumber them.
	/// </summary>
	public enum DXTextureFiltering
	{
		Default						= 0xffffff,
		ForceBilinear				= -65022,
		ForceAnisotropic			= -64765,
		ForceMipMapLinear			= -16580609,
		ForceMipMapLinearAndBilinear	= -16645630,
		ForceMinMapLinearAndAnisotropic= -16645373
	}

	public enum Desktop10bits
	{
		On			= 1, 
		Off			= 2,
	}
}

public delegate void AdapterSettingsChangedHandler(object sender);

public interface IAdapterSettings
{
	IAdapter Adapter { get; }

	/// <summary>
	/// Check IsAdjustable before setting a property; Supported alone does not mean it can be
	/// changed.
	/// </summary>
	Matrox.PowerDesk.Devices.PowerDeskCompatibleAdapterSettingsId[] Supported { get; }
	Matrox.PowerDesk.Devices.PowerDeskCompatibleAdapterSettingsId[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Devices.PowerDeskCompatibleAdapterSettingsId id);
	bool IsAdjustable(Matrox.PowerDesk.Devices.PowerDeskCompatibleAdapterSettingsId id);

	bool BusMastering { get; set; }

	Matrox.PowerDesk.Devices.AGPSpeed[] SupportAGPSpeeds { get; }
	Matrox.PowerDesk.Devices.AGPSpeed AGPSpeed { get; set; }

	Matrox.PowerDesk.Devices.DesktopMode[] SupportedDesktopModes { get; }
	Matrox.PowerDesk.Devices.DesktopMode DesktopMode { get; set; }

	bool Registration { get; set; }

	/// <summary>
	/// Each Default property holds the value to restore when a setting is reset.
	/// </summary>
	Matrox.PowerDesk.Devices.DX10BitsFrameBuffer DX10BitsFrameBuffer { get; set; }
	Matrox.PowerDesk.Devices.DX10BitsFrameBuffer DefaultDX10BitsFrameBuffer { get; }

	Matrox.PowerDesk.Devices.DXFullScreenAntiAliasing DXFullScreenAntiAliasing { get; set; }
	Matrox.PowerDesk.Devices.DXFullScreenAntiAliasing DefaultDXFullScreenAntiAliasing { get; }

	Matrox.PowerDesk.Devices.DXTextureFiltering DXTextureFiltering { get; set; }
	Matrox.PowerDesk.Devices.DXTextureFiltering DefaultDXTextureFiltering { get; }

	Matrox.PowerDesk.Devices.DXFlipOnVBlank DXFlipOnVBlank { get; set; }
	Matrox.PowerDesk.Devices.DXFlipOnVBlank DefaultDXFlipOnVBlank { get; }

	Matrox.PowerDesk.Devices.DXPolygonOffsetMethod DXPolygonOffsetMethod { get; set; }
	Matrox.PowerDesk.Devices.DXPolygonOffsetMethod DefaultDXPolygonOffsetMethod { get; }

	Matrox.PowerDesk.Devices.Desktop10bits Desktop10bits { get; set; }
	Matrox.PowerDesk.Devices.Desktop10bits DefaultDesktop10bits { get; }

	Matrox.PowerDesk.Devices.DesktopLineAntiAliasing DesktopLineAntiAliasing { get; set; }
	Matrox.PowerDesk.Devices.DesktopLineAntiAliasing DefaultDesktopLineAntiAliasing { get; }

	/// <summary>
	/// This is a plain integer with no range enforced by the interface.
	/// </summary>
	int DesktopTextAntiAliasingGamma { get; set; }

	Matrox.PowerDesk.Devices.MotionCompensation MotionCompensation { get; set; }
	Matrox.PowerDesk.Devices.MotionCompensation DefaultMotionCompensation { get; }

	Matrox.PowerDesk.Devices.OverlaySupport OverlaySupport { get; set; }
	Matrox.PowerDesk.Devices.OverlaySupport DefaultOverlaySupport { get; }

	Matrox.PowerDesk.Devices.AllowPortraitModes AllowPortraitModes { get; set; }

	Matrox.PowerDesk.Devices.SetPitchToWidth SetPitchToWidth { get; set; }
	Matrox.PowerDesk.Devices.SetPitchToWidth DefaultSetPitchToWidth { get; }

	Matrox.PowerDesk.Devices.FlipOverlayOnVSync FlipOverlayOnVSync { get; set; }
	Matrox.PowerDesk.Devices.FlipOverlayOnVSync DefaultFlipOverlayOnVSync { get; }

	event AdapterSettingsChangedHandler AdapterSettingsChanged;
}
