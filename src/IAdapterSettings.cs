/// <summary>
/// Declares the contract for reading and changing one display adapter's settings. Callers check
/// which setting ids are supported or adjustable, then get or set typed properties, many of which
/// are paired with a read-only default, and can subscribe to a change event. The handler delegate
/// carries only the sender, so a subscriber is not told which setting changed and must re-read the
/// properties it cares about.
/// </summary>
public delegate void AdapterSettingsChangedHandler(object sender);

public interface IAdapterSettings
{
	/// <summary>
	/// The adapter these settings belong to.
	/// </summary>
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

	/// <summary>
	/// The interface does not tie the AGPSpeed setter to the values listed here; keeping within
	/// this list is left to the caller or the implementation.
	/// </summary>
	Matrox.PowerDesk.Devices.AGPSpeed[] SupportAGPSpeeds { get; }
	Matrox.PowerDesk.Devices.AGPSpeed AGPSpeed { get; set; }

	/// <summary>
	/// Same pattern as AGP speed: a list of supported values sits beside a setter that the
	/// interface does not limit to them.
	/// </summary>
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

	/// <summary>
	/// Like BusMastering, AGPSpeed, DesktopMode, Registration and DesktopTextAntiAliasingGamma,
	/// this setting has no Default counterpart, so the interface declares no value to reset it to.
	/// </summary>
	Matrox.PowerDesk.Devices.AllowPortraitModes AllowPortraitModes { get; set; }

	Matrox.PowerDesk.Devices.SetPitchToWidth SetPitchToWidth { get; set; }
	Matrox.PowerDesk.Devices.SetPitchToWidth DefaultSetPitchToWidth { get; }

	Matrox.PowerDesk.Devices.FlipOverlayOnVSync FlipOverlayOnVSync { get; set; }
	Matrox.PowerDesk.Devices.FlipOverlayOnVSync DefaultFlipOverlayOnVSync { get; }

	event AdapterSettingsChangedHandler AdapterSettingsChanged;
}
