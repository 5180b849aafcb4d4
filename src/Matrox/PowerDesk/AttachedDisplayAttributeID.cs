namespace Matrox.PowerDesk
{
	/// <summary>
	/// Enumeration of attached display attribute IDs.
	/// </summary>
	public enum AttachedDisplayAttributeID
	{
		/// <summary>
		/// Large cursors supported attribute ID.
		/// </summary>
		LargeCursors = 1,

		/// <summary>
		/// Color cursors supported attribute ID.
		/// That means 32x32 2BPP cursors.
		/// </summary>
		ColorCursors = 2,

		/// <summary>
		/// Alpha transparency cursors supported attribute ID.
		/// </summary>
		AlphaCursors = 3,

		/// <summary>
		/// Device bitmap caching attribute ID.
		/// When set to on, GDI caches the surface to accelerate
		/// performance.
		/// </summary>
		DeviceBitmapCaching = 4,

		/// <summary>
		/// Alternate fill polygons attribute ID.
		/// Specifies whether to use an alternative fill method
		/// for polygons under GDI.
		/// </summary>
		AlternateFillPolygons = 5,

		/// <summary>
		/// Portrait mode.
		/// </summary>
		Portrait = 6
	}
}
