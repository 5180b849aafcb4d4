namespace Matrox.PowerDesk.Devices.Attributes
{
	/// <summary>
	/// An object that groups ProcAmps in the VideoOnMonitor category.
	/// </summary>
	public class ProcAmpsVideoOnMonitor : ProcAmpCategoryBase
	{
		/// <summary>
		/// Initializes a new instance of ProcAmpsVideoOnMonitor.
		/// </summary>
		/// <param name="adapter">The attached adapter on wich operations are performed.</param>
		public ProcAmpsVideoOnMonitor ( AttachedAdapter adapter ) : base( adapter, ProcAmpCategory.VideoOnMonitor )
		{
		}
	}
}
