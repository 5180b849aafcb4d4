using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms;

using Matrox.PowerDesk.Plugins;
using Matrox.PowerDesk.Settings;
using Microsoft.Samples.Runtime.Remoting.Channels.Pipe;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// PowerDesk.exe: owns the singletons and runs the library's IStartable services until the
	/// message loop ends.
	/// </summary>
	public sealed class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			RegisterChannel();
			SingletonThread.Initialize();
			DiagnosticLog.WriteLog("SingletonThread initialized");
			UserSettings.ProcessSetupFlushRequest();
			UserSharedSettings.ProcessSetupFlushRequest();

			IStartable[] services = StartServices(args);
			Application.Run();
			foreach (IStartable service in services)
			{
				service.Stop();
				DiagnosticLog.WriteLog("Stopped " + service.GetType());
			}
		}

		/// <summary>
		/// The channel behind Singleton's "pipe://Matrox.PowerDesk.IPCPipe.&lt;user&gt;" URL, both
		/// ways, with delegates and object references allowed in the messages.
		/// </summary>
		public static void RegisterChannel()
		{
			BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
			serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
			PipeServerChannel server = new PipeServerChannel("Matrox.PowerDesk.IPCPipe." + Environment.UserName, serverProvider);

			ChannelServices.RegisterChannel(server, false);
			ChannelServices.RegisterChannel(new PipeClientChannel(new BinaryClientFormatterSinkProvider()), false);
			DiagnosticLog.WriteLog("Channel registered on pipe " + server.PipeName);
		}

		/// <summary>
		/// Finds the IStartable services among the plug-ins, creates them through PluginInstances
		/// (so that GetPlugin later returns the same objects), initializes them all, then starts
		/// them all.
		/// </summary>
		public static IStartable[] StartServices(string[] args)
		{
			Type[] types = PluginFinder.GetTypesByInterface(PowerDeskPlugins.Plugins, typeof(IStartable));
			ArrayList services = new ArrayList();

			foreach (object plugin in PluginInstances.GetPlugins(types))
			{
				if (plugin is ICommandLine)
				{
					((ICommandLine)plugin).ParseCommandLine(args);
				}
				services.Add(plugin);
			}
			foreach (IStartable service in services)
			{
				DiagnosticLog.WriteLog("Initialize " + service.GetType() + ": " + service.Initialize());
			}
			foreach (IStartable service in services)
			{
				DiagnosticLog.WriteLog("Start " + service.GetType() + ": " + service.Start());
			}
			return (IStartable[])services.ToArray(typeof(IStartable));
		}
	}
}
