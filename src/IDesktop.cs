/// <summary>
/// Desktop feature: one adapter, one display output, an on-top flag and a change event.
/// </summary>
public interface IDesktop
{
	IAdapter Adapter { get; }
	IOutputDisplay Output { get; }

	bool OnTop { get; set; }

	event FeatureChangedHandler DesktopChanged;
}
