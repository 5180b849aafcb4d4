namespace Matrox.PowerDesk
{
	/// <summary>
	/// Enumeration of monitors types.
	/// </summary>
	public enum MonitorType{
		/// <summary>
		/// Unknown monitor type.
		/// </summary>
		Unknown= 1,
		/// <summary>
		/// CRT monitor type.
		/// </summary>
		CRT= 2,
		/// <summary>
		/// Flat panel monitor type.
		/// </summary>
		FlatPanel= 3,
		/// <summary>
		/// Television type.
		/// </summary>
		TV= 4
	}
}
