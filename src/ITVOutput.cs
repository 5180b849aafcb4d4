/// <summary>
/// Per-output settings with support checks by id, a TV standard chosen from a supported list, and a
/// change event whose handler receives only the sender.
/// </summary>
public delegate void OutputSettingsChangedHandler(object sender);

public interface IOutputSettings
{
	IOutput Output { get; }

	Matrox.PowerDesk.Devices.OutputSettingsId[] Supported { get; }
	Matrox.PowerDesk.Devices.OutputSettingsId[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Devices.OutputSettingsId id);
	bool IsAdjustable(Matrox.PowerDesk.Devices.OutputSettingsId id);

	Matrox.PowerDesk.Devices.TVStandard[] SupportedTVStandards { get; } 
	Matrox.PowerDesk.Devices.TVStandard TVStandard { get; set; }

	event OutputSettingsChangedHandler OutputSettingsChanged;
}
