/*
 * Driver setting choices with explicit values; each On/Off enum uses 1 for On and 2 for Off and
 * leaves 0 unnamed.
 */
namespace Matrox.PowerDesk.Devices
{
	public enum AGPSpeed
	{
		/// <summary>
		/// Each value equals the multiplier in its name, so AGP_4x is 4 and 3 names no member.
		/// </summary>
		AGP_1x		= 1,
		AGP_2x		= 2,
		AGP_4x		= 4,
	}

	public enum AllowPortraitModes
	{
		On			= 1, 
		Off			= 2,
	}

	public enum DX10BitsFrameBuffer
	{
		On			= 1, 
		Off			= 2,
	}
	
	public enum DXFlipOnVBlank
	{
		AlwaysOn	= 1, 
		AlwaysOff	= 2, 
		OnByDefault	= 3 
	}

	public enum DXFullScreenAntiAliasing
	{
		Force16X	= 83, 
		Force4X		= 81, 
		Use16X		= 82, 
		Use4X		= 80,     
		Never		= 84
 	}

	public enum DXPolygonOffsetMethod
	{
		Quality		= 1,
		Performance	= 2
	}
	
	public enum DXTextureFiltering
	{
		/// <summary>
		/// These values are given as literals with no stated meaning, so keep each one exactly as
		/// written.
		/// </summary>
		Default						= 0xffffff,
		ForceBilinear				= -65022,
		ForceAnisotropic			= -64765,
		ForceMipMapLinear			= -16580609,
		ForceMipMapLinearAndBilinear	= -16645630,
		ForceMinMapLinearAndAnisotropic= -16645373
	}

	public enum Desktop10bits
	{
		On			= 1, 
		Off			= 2,
	}
}
