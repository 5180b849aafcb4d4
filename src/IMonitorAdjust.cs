/// <summary>
/// Monitor adjustment feature on one adapter output: attribute support checks, customization and
/// refresh settings, and two set-only command properties.
/// </summary>
public interface IMonitorAdjust
{
	bool Active { get; set; }
	IAdapter Adapter { get; }
	IOutput Output { get; }

	Matrox.PowerDesk.Features.MonitorAdjustAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.MonitorAdjustAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.MonitorAdjustAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.MonitorAdjustAttribute attrib);

	bool OnTop { get; set; }
	bool CustomizationsInUse { get; set; }
	int RefreshRate { get; set; }
	bool CurrentModeCustomized { get; set; }
	bool OutsideWindowsPruning { get; }

	/// <summary>
	/// CustomizationCommand and ImageCommand are write-only, so their last value cannot be read
	/// back here.
	/// </summary>
	Matrox.PowerDesk.Features.CustomizationCommand CustomizationCommand { set; }
	Matrox.PowerDesk.Features.ImageCommand ImageCommand { set; }

	event FeatureChangedHandler MonitorAdjustChanged;
}
