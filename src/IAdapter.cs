/// <summary>
/// Interfaces that describe a display adapter, its BIOS and its memory. IAdapter reaches the other
/// two through Bios and Memory, and each of them points back to its adapter through
/// PowerDeskCompatibleAdapter, so callers can walk either way. Every member is a read-only
/// property, and the BIOS and memory objects expose a Valid flag alongside their data.
/// </summary>
public interface IAdapterBios
{
	bool Valid { get; }

	IAdapter PowerDeskCompatibleAdapter { get; }

	string Version { get; }

	bool SyncOnGreen { get; }
	Matrox.PowerDesk.Devices.BiosTVOutput BiosTVOutput { get; }
	Matrox.PowerDesk.Devices.BiosTVCableType BiosTVCableType { get; }
}

public interface IAdapterMemory
{
	bool Valid { get; }

	IAdapter PowerDeskCompatibleAdapter { get; }

	int Size { get; }
	Matrox.PowerDesk.Devices.MemoryType Type { get; }
}

/// <summary>
/// Gathers the display-list interfaces it inherits and adds outputs, driver files, identifiers,
/// features and the BIOS and memory objects.
/// </summary>
public interface IAdapter : IMatroxAttachedAdapter, IMatroxAdapter, IAttachedDisplayList, IDeviceAdapter
{
	IDisplayInfo[] PowerDeskCompatibleDisplays { get; }		
	IDisplayInfo SafeDisplay { get; }		
 
	int OutputCount { get; }
	IOutput[] Outputs { get; }
	IOutputDisplay[] AttachedOutputs { get; }
	
	int DeviceIdEx { get; }
	int SubSysIdEx { get; }
	int ProductId { get; }
	string DescriptionEx { get; }

	string DirectXDriverFileName { get; }
	string DisplayDriverFileName { get; }
	string KernelDriverFileName { get; }
	string PackageVersion { get; }

	int ReenableCountPatch { get; }

	Matrox.PowerDesk.Devices.AdapterType AdapterType { get; }
	Matrox.PowerDesk.Devices.DriverPackageType DriverPackageType { get; }

	IAdapterBios Bios { get; }
	IAdapterMemory Memory { get; }

	string SerialNumber { get; }

	Matrox.PowerDesk.Devices.AdapterFeature[] OnBoardFeatures { get; }
	Matrox.PowerDesk.Devices.AdapterFeature[] AddOnFeatures { get; }
}

public interface IMatroxAdapter : IDeviceAdapter
{
	IMatroxDisplay[] MatroxDisplays { get; }
}

/// <summary>
/// Extends IMatroxAdapter with the attached-display view of its displays.
/// </summary>
public interface IMatroxAttachedAdapter : IMatroxAdapter, IAttachedDisplayList, IDeviceAdapter
{
	IMatroxAttachedDisplay[] MatroxAttachedDisplays { get; }
}
