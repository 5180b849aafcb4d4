namespace Matrox.PowerDesk
{	
	/// <summary>
	/// Enumeration of ProcAmps types.
	/// </summary>
	public enum ProcAmpType
	{
		/// <summary>
		/// TVOut Antiflicker type.
		/// </summary>
		AntiFlicker = 1,

		/// <summary>
		/// Video ProcAmp ColorEnable type.
		/// </summary>
		ColorEnable = 3,

		/// <summary>
		/// Video ProcAmp Bright type.
		/// </summary>
		Brigthness = 2,

		/// <summary>
		/// Video ProcAmp Contrast type.
		/// </summary>
		Contrast = 4,

		/// <summary>
		/// Video ProcAmp Gamma type.
		/// </summary>
		Gamma = 5,

		/// <summary>
		/// Video ProcAmp Hue type.
		/// </summary>
		Hue = 6,

		/// <summary>
		/// Video ProcAmp Saturation type.
		/// </summary>
		Saturation = 7
	}

	/// <summary>
	/// Enumeration of ProcAmps Categories.
	/// </summary>
	public enum ProcAmpCategory
	{
		/// <summary>
		/// Desktop TV ProcAmp.
		/// </summary>
		DesktopOnTV = 2,

		/// <summary>
		/// Video on Monitor ProcAmp.
		/// </summary>
		VideoOnMonitor = 3,

		/// <summary>
		/// Video on TV ProcAmp.
		/// </summary>
		VideoOnTV = 4
	}
}
