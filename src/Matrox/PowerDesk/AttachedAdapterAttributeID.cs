namespace Matrox.PowerDesk
{
	/// <summary>
	/// Enumeration of attached adapter attribute IDs.
	/// </summary>
	public enum AttachedAdapterAttributeID
	{
		/// <summary>
		/// Bus Master mode attribute ID.
		/// </summary>
		BusMastering = 1,

		/// <summary>
		/// AGP speed attribute ID.
		/// </summary>
		AGPSpeed = 2,

		/// <summary>
		/// Display setup attribute ID.
		/// </summary>
		DisplaySetup = 3,

		/// <summary>
		/// Registration attribute ID.
		/// </summary>
		Registration = 4,

		/// <summary>
		/// 10 bit off-screen rendering (OpenGL) attribute ID.
		/// </summary>
		DX10BitsFrameBuffer = 5,

		/// <summary>
		/// Full-screen anti-aliasing (OpenGL) attribute ID.
		/// </summary>
		DXFullScreenAntiAliasing = 6,

		/// <summary>
		/// Texture filtering (OpenGL) attribute ID.
		/// </summary>
		DXTextureFiltering = 7,

		/// <summary>
		/// Flip on VBLANK (OpenGL) attribute ID.
		/// </summary>
		DXFlipOnVBlank = 8,

		/// <summary>
		/// Polygon offset method (OpenGL) attribute ID.
		/// </summary>
		DXPolygonOffsetMethod = 9,

		/// <summary>
		/// Desktop 10 bits ID.
		/// </summary>
		Desktop10bits = 10,

		/// <summary>
		/// Line smoothing ID.
		/// </summary>
		DesktopLineAntiAliasing = 11,

		/// <summary>
		/// Text smoothing and gamma correction ID.
		/// </summary>
		DesktopTextAntiAliasingGamma = 12,

		/// <summary>
		/// Motion Compensation ID
		/// </summary>
		MotionCompensation = 13
	}

	/// <summary>
	/// Accelerator flip on VBLANK (OpenGL) values.
	/// </summary>
	public enum DXFlipOnVBlank
	{
		/// <summary>
		/// Flip always on VBLANK
		/// </summary>
		AlwaysOn = 1,

		/// <summary>
		/// Flip always without VBLANK
		/// </summary>
		AlwaysOff = 2,

		/// <summary>
		/// Use flags
		/// </summary>
		OnByDefault = 3
	}

	/// <summary>
	/// Accelerator full-screen anti-aliasing values.
	/// </summary>
	public enum DXFullScreenAntiAliasing
	{
		/// <summary>
		/// Use 4X
		/// </summary>
		use4X = 0,

		/// <summary>
		/// Force 4X
		/// </summary>
		Force4X = 1,

		/// <summary>
		/// Use 16X
		/// </summary>
		Use16X= 2,

		/// <summary>
		/// Force 16X.
		/// </summary>
		Force16X= 3
	}

	/// <summary>
	/// Accelerator polygon offset method.
	/// </summary>
	public enum DXPolygonOffsetMethod
	{
		/// <summary>
		/// Quality (good, slow).
		/// </summary>
		Quality = 1,

		/// <summary>
		/// Performance(fast, not so good).
		/// </summary>
		Performance = 2
	}

	/// <summary>
	/// Accelerator texture filtering options.
	/// </summary>
	public enum DXTextureFiltering
	{
		/// <summary>
		/// Default filtering mode.
		/// </summary>
		Default = -1,

		/// <summary>
		/// Texture filtering forced to bilinear.
		/// </summary>
		ForceBilinear = -65022,

		/// <summary>
		/// Texture filtering forced to anisotropic.
		/// </summary>
		ForceAnisotropic = -64765,

		/// <summary>
		/// Texture filtering forced to mip map+linear.
		/// </summary>
		ForceMipMapLinear = -16580609,

		/// <summary>
		/// Texture filtering forced to mip map+linear+bilinear.
		/// </summary>
		ForceMipMapLinearAndBilinear = -16645630,

		/// <summary>
		/// Texture filtering forced to mip map+linear+anisotropic.
		/// </summary>
		ForceMinMapLinearAndAnisotropic = -16645373

	}

	/// <summary>
	/// Accelerator off-screen rendering bits option.
	/// </summary>
	/// <remarks>
	/// This specifies whether the off-screen rendering (OpenGL and 2D direct) is
	/// using a 10 bit frame buffer in addition to 24 bits to increase color range.
	/// It should allow better quality for medical images on MGA-G400/G450 cards.
	/// </remarks>
	public enum DX10BitsFrameBuffer
	{
		/// <summary>
		/// Off-screen rendering accelerator option on.
		/// </summary>
		On = 1,

		/// <summary>
		/// Off-screen rendering accelerator option off.
		/// </summary>
		Off = 2
	};

	/// <summary>
	/// Desktop 10 bit option.
	/// </summary>
	/// <remarks>
	/// This specifies whether the desktop rendering is
	/// using a 10 bit frame buffer in addition to 24 bits to increase color range.
	/// It should allow better quality for medical images on MGA-G400/G450 cards.
	/// </remarks>
	public enum Desktop10bits
	{
		/// <summary>
		/// Desktop 10 bits on for the chip.
		/// </summary>
		On = 1,

		/// <summary>
		/// Desktop 10 bits off for the chip.
		/// </summary>
		Off = 2
	};
	
	/// <summary>
	/// Desktop line anti-aliasing option.
	/// </summary>
	/// <remarks>
	/// This specifies whether the desktop lines are being blended with the
	/// background to yield a lines without steps.
	/// </remarks>
	public enum DesktopLineAntiAliasing
	{
		/// <summary>
		/// Blend the desktop lines.
		/// </summary>
		On = 1,

		/// <summary>
		/// Normal desktop line drawing options.
		/// </summary>
		Off = 2
	};

	/// <summary>
	/// Desktop motion compensation.
	/// </summary>
	/// <remarks>
	/// The option determines whether to allow motion compensation to be performed
	/// by the initial device (ie. The chip the video source is plugged into).
	/// 
	/// When the device which acts as the motion compensation data provider (renderer)
	/// and the motion compensation adsorber(waiter) are in different desktops, motion
	/// compensation must be done outside of the hardware.
	/// 
	/// NOTE: This option should only work on DVD desktops.
	/// </remarks>
	public enum MotionCompensation
	{
		/// <summary>
		/// Motion compensation on.
		/// </summary>
		On = 1,

		/// <summary>
		/// Allow motion compensation to happen in software.
		/// </summary>
		Off = 2
	};
}
