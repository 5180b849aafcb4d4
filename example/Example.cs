// The README's example: lists the compatible adapters with their outputs and monitors, then
// turns bus mastering over through the Applier and reads it back.
using System;
using Matrox.PowerDesk;
using Matrox.PowerDesk.Devices;

class Example
{
	[STAThread]
	static void Main()
	{
		// Standing alone, the caller sets up what PowerDesk.exe would: the channel and the thread.
		Program.RegisterChannel();
		SingletonThread.Initialize();

		foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All)
		{
			Console.WriteLine(adapter.DescriptionEx + ", " + adapter.AdapterType);
			foreach (IOutput output in adapter.Outputs)
			{
				Console.WriteLine("  output " + output.Index + ": " + output.PowerDeskCompatibleMonitor.Model
					+ (output.AttachedToDesktop ? ", on the desktop" : ""));
			}
			IPowerDeskCompatibleAdapterSettings settings = PowerDeskCompatibleAdapterSettings.FromAdapter(adapter);
			settings.BusMastering = !settings.BusMastering;
			Console.WriteLine("  bus mastering applied: " + Applier.Apply(settings)
				+ ", now " + PowerDeskCompatibleAdapterSettings.FromAdapter(adapter).BusMastering);
		}
	}
}
