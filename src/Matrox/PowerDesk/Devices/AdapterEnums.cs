/*
 * Adapter identity enums with explicit values: model, feature, family, TV cable type and BIOS TV
 * output. AdapterType and AdapterFamily put Unknown at 0, which is the default of an unset field.
 */
using System;
using System.Drawing;

namespace Matrox.PowerDesk.Devices
{
	public enum AdapterType
	{
		Unknown				 = 0,
		MillenniumI			 = 1,
		Mystique			 = 2,
		MillenniumII		 = 3,
		G100_Generic		 = 4,
		G100_Productiva		 = 5,
		G100_Mystique		 = 6,
		G100_Marvel			 = 7,
		G100_MMS			 = 8,
		G200_Marvel_tv		 = 9,
		G200_Marvel			 = 10,
		G200_Millennium		 = 11,
		G200_Generic		 = 12,
		G200_Mystique		 = 13,
		G200_MMS			 = 14,
		G200_MystiqueVideo	 = 15,
		G250_Millennium		 = 16,
		G400_CoronaII		 = 17,
		G400_Millennium		 = 18,
		G400_MillenniumMax	 = 19,
		G400_Marvel			 = 20,
		G400_Generic		 = 21,
		G450                 = 22,
		G550                 = 23,
		Parhelia             = 24
	}

	/// <summary>
	/// AdapterFeature, BiosTVCableType and BiosTVOutput start at 1, so default(T), which is 0,
	/// names no member of these three.
	/// </summary>
	public enum AdapterFeature
	{
		Maven				= 1,
		MediaXL				= 2,
		RainbowRunner1		= 3,
		RainbowRunner2		= 4,
		MotionJPEG			= 5,
		DVD					= 6,
		PanelLink			= 7,
		TVTuner             = 8,
		DualHead            = 9
	}

	/// <summary>
	/// Values differ from AdapterType for the same name, so casting one enum to the other is wrong:
	/// Mystique is 2 in AdapterType but 10 here.
	/// </summary>
	public enum AdapterFamily
	{
		Unknown             = 0,

		UnknownAti			= 1,
		UnknownNVidia		= 2,
		UnknownCirrus		= 3,
		UnknownDiamond		= 4,
		UnknownNumber9		= 5,
		UnknownS3			= 6,
		UnknownTseng		= 7,
		UnknownMatrox		= 8,
		Millennium			= 9,
		Mystique			= 10,
		MillenniumII		= 11,
		G100				= 12,
		G200				= 13,
		G4x0				= 14,
		G550                = 15,
        Parhelia            = 16
	}

	public enum BiosTVCableType
	{
		Unknown				= 1,
		CompositeSVHS		= 2,
		ScartRGB			= 3,
		ScartComposite		= 4
	}

	public enum BiosTVOutput
	{
		NoTV				= 1,
		NTSC				= 2,
		PAL					= 3
	}
}
