/*
 * Declares the device contracts the rest of the program works against. An adapter exposes identity
 * strings, a family and its displays. The attached variants link adapters, displays and monitors
 * in both directions, and add desktop areas and the current mode. The two change-handler delegates
 * pass only the sender, so a listener has to query that object for the new settings.
 */
namespace Matrox.PowerDesk.Devices
{
	using System.Drawing;
	using Microsoft.Win32;

	public interface IAdapter
	{
		bool			Valid { get; }
		string			UniqueId { get; }
		IDisplay[]		Displays { get; }

		string			Description { get; }
		string			PlugAndPlayId { get; }
		string			VendorId { get; }
		string			DeviceId { get; }
		string			SubSysId { get; }
		string			Rev { get; }

		AdapterFamily	AdapterFamily { get; }
	}

	public interface IAttachedAdapter: IAdapter
	{
		IAttachedDisplay[] AttachedDisplays { get; }
	}

	public delegate void AdapterSettingsChangeHandler(object sender);

	public delegate void DisplaySettingsChangeHandler(object sender);

	public interface IAttachedDisplay: IDisplay
	{
		IAttachedAdapter	AttachedAdapter { get; }
		IAttachedMonitor	AttachedMonitor { get; }

		bool				Primary { get; set; }
		Rectangle			Area { get; }
		Rectangle			WorkArea { get; }
		Mode				Mode { get; }

		bool TestMode(ModeChange mode);
		bool ChangeMode(ModeChange mode);
		bool ForceChangeMode(ModeChange mode);
	}

	public interface IAttachedMonitor
	{
		bool Valid { get; }
		IAttachedDisplay AttachedDisplay { get; }

		string Name { get; }
		string Description { get; }
		string DeviceId { get; }
		string DeviceKey { get; }
	}

	public interface IAttachedOutput: IOutput
	{
		IPowerDeskCompatibleDisplay PowerDeskCompatibleDisplay { get; }
		Rectangle Area { get; }
		Rectangle VisibleArea { get; }
		Rectangle WorkArea { get; }
	}
}
