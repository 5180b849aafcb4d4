/*
 * Display device contracts layered by inheritance: a base device with mode lists and attach calls,
 * an attached display adding areas, a primary flag and mode changes, a monitor that links back to
 * its display, and two further interfaces adding adapter links.
 */
using System.Drawing;

public interface IDesktopDevice
{
	bool Valid { get; }

	IDeviceAdapter Adapter { get; }
	int AdapterDisplayIndex { get; }

	string Name { get; }
	string DeviceKey { get; }

	int DesktopIndex { get; }
	bool AttachedToDesktop { get; }

	bool AttachToDesktop();
	/// <summary>
	/// A mode of type ModeChange is taken in these overloads, while AvailableModes returns DisplayMode.
	/// </summary>
	bool AttachToDesktop(ModeChange mode);
	bool AttachToDesktop(ModeChange mode, System.Drawing.Point position);

	void RebuildModeList();

	DisplayMode[] AvailableModes { get; }
	DisplayMode[] AvailableRawModes { get; }
}

public interface IDesktopDisplay : IDesktopDevice
{
	IAttachedDisplayList AttachedAdapter { get; }
	IMonitorDevice AttachedMonitor { get; }

	bool Primary { get; set; }

	System.Drawing.Rectangle Area { get; }
	System.Drawing.Rectangle WorkArea { get; }

	DisplayMode Mode { get; }

	/// <summary>
	/// TestMode, ChangeMode and ChangeModeInRegistry all take the same ModeChange argument and
	/// return bool, while Mode reads back a DisplayMode.
	/// </summary>
	bool TestMode(ModeChange mode);
	bool ChangeMode(ModeChange mode);
	bool ChangeModeInRegistry(ModeChange mode);

	bool ReEnable();
	void Detach();
}

public interface IMonitorDevice
{
	bool Valid { get; }

	IDesktopDisplay AttachedDisplay { get; }

	string Name { get; }
	string Description { get; }
	string DeviceId { get; }
	string DeviceKey { get; }
}

public interface IMatroxDisplay : IDesktopDevice
{
	IMatroxAdapter MatroxAdapter { get; }
}

/// <summary>
/// Repeating IDesktopDevice here changes nothing, since both parents already derive from it; C#
/// allows redundant base interfaces.
/// </summary>
public interface IMatroxAttachedDisplay : IMatroxDisplay, IDesktopDisplay, IDesktopDevice
{
	IMatroxAttachedAdapter MatroxAttachedAdapter { get; }
}
