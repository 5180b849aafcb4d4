namespace Matrox.PowerDesk.Devices.Attributes
{
	/// <summary>
	/// An object that groups ProcAmps in the DesktopOnTV category.
	/// </summary>
	public class ProcAmpsDesktopOnTV : ProcAmpCategoryBase
	{
		/// <summary>
		/// Initializes a new instance of ProcAmpsDesktopOnTV.
		/// </summary>
		/// <param name="adapter">The attached adapter on wich operations are performed.</param>
		public ProcAmpsDesktopOnTV( AttachedAdapter adapter ) : base( adapter, ProcAmpCategory.DesktopOnTV )
		{
		}
	}
}
