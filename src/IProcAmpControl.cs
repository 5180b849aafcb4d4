using System;

/// <summary>
/// One adjustable control with a type, a category, a settable current value, and a read-only
/// default, bounds and step.
/// </summary>
public interface IProcAmpControl
{
	Matrox.PowerDesk.Devices.ProcAmpType Type { get; }
	Matrox.PowerDesk.Devices.ProcAmpCategory Category { get; }

	int Current { get; set; }
	int Default { get; }
	int Minimum { get; }
	int Maximum { get; }
	int Increment { get; }
}
