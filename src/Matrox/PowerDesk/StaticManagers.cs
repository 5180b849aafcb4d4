using System.Reflection;
using System.Resources;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Contains static classes used throughout the assembly.
	/// </summary>
	internal class StaticManagers
	{
		/// <summary>
		/// The base name must match this assembly's embedded Strings resource, or lookups find
		/// nothing.
		/// </summary>
		public static ResourceManager StringManager = new ResourceManager("Matrox.PowerDesk.Strings", Assembly.GetExecutingAssembly());
	}
}
