using System;

namespace Matrox.PowerDesk.Devices.Attributes
{
	/// <summary>
	/// Enumeration on desktop modes.
	/// </summary>
	public enum DesktopMode{
		/// <summary>
		/// Stand alone display.
		/// </summary>
		Single=1,
		/// <summary>
		/// Multiple independant desktops.
		/// </summary>
		MultiDisplay=2,
		/// <summary>
		/// 1+2 mode.
		/// </summary>
		Merge2=3,
		/// <summary>
		/// 1+2+3 mode.
		/// </summary>
		Merge3=4
	}
}
