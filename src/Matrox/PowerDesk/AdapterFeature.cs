namespace Matrox.PowerDesk
{
	/// <summary>
	/// Enumeration of adapter features IDs.
	/// </summary>
	public enum AdapterFeature
	{
		/// <summary>
		/// Mavel graphics accelerator
		/// </summary>
		Maven = 1,
		/// <summary>
		/// MediaXL video in/out
		/// </summary>
		MediaXL = 2,
		/// <summary>
		/// Rainbow Runner
		/// </summary>
		RainbowRunner1 = 3,
		/// <summary>
		/// Rainbow Runner G series
		/// </summary>
		RainbowRunner2 = 4,
		/// <summary>
		/// Motion JPEG video compression
		/// </summary>
		MotionJPEG = 5,
		/// <summary>
		/// DVD Hardware decoding
		/// </summary>
		DVD = 6,
		/// <summary>
		/// Panel Link interface to digital flat panels
		/// </summary>
		PanelLink = 7,
		/// <summary>
		/// TV Tuner and capture device
		/// </summary>
		TVTuner = 8,
		/// <summary>
		/// Dual Head
		/// </summary>
		DualHead = 9
	}
}
