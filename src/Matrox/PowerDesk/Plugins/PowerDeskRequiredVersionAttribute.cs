using System;

using Matrox.PowerDesk.Plugins;

// This library is itself a plug-in of the host: it carries the version it requires.
[assembly: PowerDeskRequiredVersion("8.0")]

namespace Matrox.PowerDesk.Plugins
{
	/// <summary>
	/// Marks an assembly as a PowerDesk plug-in that needs at least the given PowerDesk version.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class PowerDeskRequiredVersionAttribute : Attribute
	{
		private Version mVersion;

		public PowerDeskRequiredVersionAttribute(string version)
		{
			mVersion = new Version(version);
		}

		public Version Version
		{
			get { return mVersion; }
		}
	}
}
