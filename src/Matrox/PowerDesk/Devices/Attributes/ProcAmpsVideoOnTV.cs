namespace Matrox.PowerDesk.Devices.Attributes
{
	/// <summary>
	/// An object that groups ProcAmps in the VideoOnTV category.
	/// </summary>
	public class ProcAmpsVideoOnTV : ProcAmpCategoryBase
	{
		/// <summary>
		/// Initializes a new instance of ProcAmpsVideoOnTV.
		/// </summary>
		/// <param name="adapter">The attached adapter on wich operations are performed.</param>
		public ProcAmpsVideoOnTV ( AttachedAdapter adapter ) : base( adapter, ProcAmpCategory.VideoOnTV )
		{
		}
	}
}
