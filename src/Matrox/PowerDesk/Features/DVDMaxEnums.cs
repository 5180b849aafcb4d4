using System;

namespace Matrox.PowerDesk.Features
{
	#region DVDMax

	/// <summary>
	/// Defines the available DVDMax aspect ratios values.
	/// </summary>
	public enum DVDMaxAspectRatio
	{
		/// <summary>
		/// The values are ratios in 16.16 fixed point: 4/3 × 65536 = 87381.33, truncated to 87381;
		/// 16/9 × 65536 = 116508.44, truncated to 116508.
		/// </summary>
		Aspect4x3			= 87381,
		Aspect16x9			= 116508
	}


	/// <summary>
	/// Defines the available DVDMax attribute IDs.
	/// </summary>
	public enum DVDMaxDestinationAttribute
	{
		/// <summary>
		/// Ids are single bits (1, 2, 4), so value 3 is unused.
		/// </summary>
		AspectRatio			= 1,
		VideoRunning		= 2,
		ToggleStream		= 4
	}


	/// <summary>
	/// Defines the available DVDMax aspect ratio preservation methods.
	/// </summary>
	public enum DVDMaxPreserveAspectRatioMethod
	{
		DontPreserve		= 1,
		UseClipSize			= 2,
		UseWndSize			= 3
	}


	/// <summary>
	/// Defines the available DVDMax source attribute IDs.
	/// </summary>
	public enum DVDMaxSourceAttribute
	{
		/// <summary>
		/// The source attribute ids are also single bits: 1, 2, 4, 8.
		/// </summary>
		PreserveCropping		= 1,
		PreserveAspectRatio		= 2,
		SyncMethod				= 4,
		ChangeFieldOrder		= 8
	}


	/// <summary>
	/// Defines the available DVDMax synchronization methods.
	/// </summary>
	public enum DVDMaxSyncMethod
	{
		OnPageFlip = 1,
		OnLockUnlock = 2
	}

	#endregion
}

namespace Matrox.PowerDesk.Features
{
	#region MonitorAdjust

	/// <summary>
	/// The list of MonitorAdjust feature specific attribute IDs.
	/// </summary>
	public enum MonitorAdjustAttribute
	{
		/// <summary>
		/// Each id occupies its own bit, from 0x1 to 0x20.
		/// </summary>
		CustomizationsInUse		= 0x00000001,
		Refresh					= 0x00000002,
		CurrentModeCustomized	= 0x00000004,
		OutsideWindowsPruning	= 0x00000008,
		CustomizationCommand	= 0x00000010,
		ImageCommand			= 0x00000020
	}
	#endregion
}

namespace Matrox.PowerDesk.Features
{
	#region PixelTouch

	/// <summary>
	/// Defines the PixelTouch attribute Ids.
	/// </summary>
	public enum PixelTouchAttribute
	{
		/// <summary>
		/// The ids are single bits with gaps: 0x2, 0x4, 0x20000, 0x40000. Keep new ids off these
		/// bits.
		/// </summary>
		Zoom			= 0x2,
		Origin			= 0x4,
		Type			= 0x20000,
		PanningStyle	= 0x40000
	}

	/// <summary>
	/// The list of PixelTouch panning styles.
	/// </summary>
	public enum PixelTouchPanningStyle
	{
		None		= 1,
		Edge		= 2,
		Center		= 3
	}

	/// <summary>
	/// The list of PixelTouch available zoom factors.
	/// </summary>
	public enum PixelTouchZoomFactor
	{
		/// <summary>
		/// The member value equals the magnification factor, so casting to int gives the multiplier
		/// directly, for example ZoomX4 gives 4.
		/// </summary>
		ZoomX2		= 2,
		ZoomX4		= 4
	}

	/// <summary>
	/// The list of PixelTouch zoom types.
	/// </summary>
	public enum PixelTouchZoomType
	{
		Hardware	= 1
	}
	#endregion
}

namespace Matrox.PowerDesk.Features
{
	#region TVAdjust

	/// <summary>
	/// The list of TVAdjust feature specific attribute IDs.
	/// </summary>
	public enum TVAdjustAttribute
	{
		/// <summary>
		/// The attribute ids are single bits 0x1, 0x2 and 0x4.
		/// </summary>
		BoundingRect	= 0x00000001,
		DisplayRect		= 0x00000002,
		Overscan		= 0x00000004
	}
	#endregion
}

namespace Matrox.PowerDesk.Features
{
	#region Zoom

	/// <summary>
	/// Defines the Zoom attribute Ids.
	/// </summary>
	public enum ZoomDestinationAttribute
	{
		FilteringType		= 1
	}


	/// <summary>
	/// Defines the available Zoom filtering types.
	/// </summary>
	public enum ZoomFilteringType
	{
		None				= 1,
		Bilinear			= 2
	}


	/// <summary>
	/// The list of Zoom panning styles.
	/// </summary>
	public enum ZoomPanningStyle
	{
		None		= 1,
		Edge		= 2,
		Center		= 3
	}


	/// <summary>
	/// Defines the Zoom attribute Ids.
	/// </summary>
	public enum ZoomSourceAttribute
	{
		/// <summary>
		/// SourceRect is 1 and PanningStyle is 2, whatever the declaration order.
		/// </summary>
		PanningStyle		= 2,
		SourceRect			= 1
	}

	#endregion
}
