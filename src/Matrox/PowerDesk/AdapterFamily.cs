namespace Matrox.PowerDesk
{
	/// <summary>
	/// Enumeration of graphics adapter families.
	/// </summary>
	public enum AdapterFamily{
		/// <summary>
		/// Unknown adapter family type.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Millennium family.
		/// </summary>
		Millennium = 1,
		/// <summary>
		/// Mystique family.
		/// </summary>
		Mystique = 2,
		/// <summary>
		/// Millennium II family.
		/// </summary>
		MillenniumII = 3,
		/// <summary>
		/// 100 family.
		/// </summary>
		G100 = 4,
		/// <summary>
		/// 200 family.
		/// </summary>
		G200 = 5,
		/// <summary>
		/// 400 family.
		/// </summary>
		G400 = 6,
		/// <summary>
		/// Parhelia family.
		/// </summary>
		Parhelia = 7
	}
}
