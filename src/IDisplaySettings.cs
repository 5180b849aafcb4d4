/// <summary>
/// Per-display driver settings: support and adjustability checks by id, cursor and rendering flags,
/// pivot, gray palette and edge overlap values, and a change event whose handler receives only the
/// sender.
/// </summary>
public delegate void DisplaySettingsChangedHandler(object sender);

public interface IDisplaySettings
{
	IDisplayInfo Display { get; }

	Matrox.PowerDesk.Devices.PowerDeskCompatibleDisplaySettingsId[] Supported { get; }
	Matrox.PowerDesk.Devices.PowerDeskCompatibleDisplaySettingsId[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Devices.PowerDeskCompatibleDisplaySettingsId id);
	bool IsAdjustable(Matrox.PowerDesk.Devices.PowerDeskCompatibleDisplaySettingsId id);

	bool LargeCursor { get; set; }
	bool ColorCursor { get; set; }
	bool AlphaCursor { get; set; }
	bool DeviceBitmapCaching { get; set; }
	bool AlternateFillPolygons { get; set; }

	Matrox.PowerDesk.Devices.PivotOrientation PivotOrientation { get; set; }
	/// <summary>
	/// Pivot orientation, pivot style and gray palette mode each pair a settable value with a
	/// read-only list of supported values.
	/// </summary>
	Matrox.PowerDesk.Devices.PivotOrientation[] SupportedPivotOrientations { get; }
	Matrox.PowerDesk.Devices.PivotStyle PivotStyle { get; set; }
	Matrox.PowerDesk.Devices.PivotStyle[] SupportedPivotStyles { get; }

	Matrox.PowerDesk.Devices.UseGrayPalette UseGrayPalette { get; set; }
	Matrox.PowerDesk.Devices.GrayPaletteMode GrayPaletteMode { get; set; }
	Matrox.PowerDesk.Devices.GrayPaletteMode[] SupportedGrayPaletteModes { get; }
	Matrox.PowerDesk.Devices.UseKiloGray UseKiloGray { get; set; }

	bool UseEdgeOverlapAdjustments { get; set; }
	/// <summary>
	/// The three overlap values share the em type and stand next to the UseEdgeOverlapAdjustments
	/// flag.
	/// </summary>
	em EdgeOverlapA { get; set; }
	em EdgeOverlapB { get; set; }
	em EdgeOverlapC { get; set; }

	/// <summary>
	/// ReorderingSupport is read-only, unlike the flags above it.
	/// </summary>
	bool ReorderingSupport { get; }

	event DisplaySettingsChangedHandler DisplaySettingsChanged;
}
