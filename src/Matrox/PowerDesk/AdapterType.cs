namespace Matrox.PowerDesk
{
	/// <summary>
	/// Enumerations of graphics adapter types.
	/// </summary>
	public enum AdapterType{
		/// <summary>
		/// Unknown adapter type.
		/// </summary>
		Unknown=	0,
		/// <summary>
		/// Millennium I adapter.
		/// </summary>
		MillenniumI=	1,
		/// <summary>
		/// Mystique adapter.
		/// </summary>
		Mystique=	2,
		/// <summary>
		/// Millennium II adapter.
		/// </summary>
		MillenniumII=	3,
		/// <summary>
		/// 100 generic adapter.
		/// </summary>
		G100_Generic=	4,
		/// <summary>
		/// 100 Productiva adapter.
		/// </summary>
		G100_Productiva=	5,
		/// <summary>
		/// 100 Mystique adapter.
		/// </summary>
		G100_Mystique=	6,
		/// <summary>
		/// 100 Marvel adapter.
		/// </summary>
		G100_Marvel=	7,
		/// <summary>
		/// 100 MMS adapter.
		/// </summary>
		G100_MMS=	8,
		/// <summary>
		/// 200 Marvel-TV adapter.
		/// </summary>
		G200_Marvel_tv=	9,
		/// <summary>
		/// 200 Marvel generic adapter.
		/// </summary>
		G200_Marvel=	10,
		/// <summary>
		/// 200 Millennium adapter.
		/// </summary>
		G200_Millennium=	11,
		/// <summary>
		/// 200 generic adapter.
		/// </summary>
		G200_Generic=	12,
		/// <summary>
		/// 200 Mystique adapter.
		/// </summary>
		G200_Mystique=	13,
		/// <summary>
		/// MMS adapter.
		/// </summary>
		G200_MMS=	14,
		/// <summary>
		/// 200 Mystique VIDEO adapter.
		/// </summary>
		G200_MystiqueVideo=	15,
		/// <summary>
		/// 250 Millennium adapter.
		/// </summary>
		G250_Millennium=	16,
		/// <summary>
		/// 400 Corona II adapter.
		/// </summary>
		G400_CoronaII=	17,
		/// <summary>
		/// 400 Millennium adapter.
		/// </summary>
		G400_Millennium=	18,
		/// <summary>
		/// 400 Millennium Max adapter.
		/// </summary>
		G400_MillenniumMax=	19,
		/// <summary>
		/// 400 Marvel adapter.
		/// </summary>
		G400_Marvel=	20,
		/// <summary>
		/// 400 generic adapter.
		/// </summary>
		G400_Generic=	21,
		/// <summary>
		/// 450 adapter.
		/// </summary>
		G450=	22,
		/// <summary>
		/// 550 adapter.
		/// </summary>
		G550=	23,
		/// <summary>
		/// Parhelia adapter.
		/// </summary>
		Parhelia=	24

	}
}
