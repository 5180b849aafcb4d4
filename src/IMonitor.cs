/*
 * Read-only monitor identity and capability flags for one output, with SetMonitorRange as its only
 * action.
 */
using System;

public interface IMonitor
{
	bool Valid { get; }
	IOutput Output { get; }

	string Model { get; }
	string SerialNumber { get; }
	string Manufacturer { get; }

	Matrox.PowerDesk.Devices.MonitorType Type { get; }

	bool Adjustable { get; }
	bool DDCCompliant { get; }
	bool GTFCompliant { get; }

	void SetMonitorRange();
}
