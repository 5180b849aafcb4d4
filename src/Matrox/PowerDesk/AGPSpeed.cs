namespace Matrox.PowerDesk
{
	/// <summary>
	/// Enumeration of AGP speeds.
	/// </summary>
	public enum AGPSpeed
	{
		/// <summary>
		/// 1x AGP speed.
		/// </summary>
		AGP_1x = 1,

		/// <summary>
		/// 2x AGP speed.
		/// </summary>
		AGP_2x = 2,

		/// <summary>
		/// 4x AGP speed.
		/// </summary>
		AGP_4x = 4
	}
}
