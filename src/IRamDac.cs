/// <summary>
/// Read-only data for one output: validity and maximum analog and digital frequencies.
/// </summary>
public interface IRamDac
{
	bool Valid { get; }
	IOutput Output { get; }

	int MaxAnalogFrequency { get; }
	int MaxDigitalFrequency { get; }
}
