namespace Matrox.PowerDesk
{
	/// <summary>
	/// Enumeration of display output attribute IDs.
	/// </summary>
	public enum OutputAttributeID
	{
		/// <summary>
		/// TV Standard attribute ID.
		/// </summary>
		TVStandard = 1,

		/// <summary>
		/// Supported TV Standards ID.
		/// </summary>
		SupportedTVStandards = 2
	}

	/// <summary>
	/// Enumeration of TV Standards types.
	/// </summary>
	public enum TVStandard
	{
		/// <summary>
		/// NTSC TV standard.
		/// </summary>
		NTSC = 1,

		/// <summary>
		/// PAL TV standard.
		/// </summary>
		PAL = 2
	}
}
