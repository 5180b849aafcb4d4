namespace Matrox.PowerDesk.Devices.Attributes
{
	/// <summary>
	/// Base class for an object that groups ProcAmps in the same category.
	/// </summary>
	public abstract class ProcAmpCategoryBase
	{
		/// <summary>
		/// The ProcAmpCategory of the object.
		/// </summary>
		private ProcAmpCategory mCategory;

		/// <summary>
		/// The attached adapter on wich operations are performed.
		/// </summary>
		private AttachedAdapter mAdapter;

		/// <summary>
		/// Initializes a new instance of ProcAmpCategoryBase.
		/// </summary>
		/// <param name="adapter">The attached adapter on wich operations are performed.</param>
		/// <param name="category">The ProcAmpCategory of the object.</param>
		public ProcAmpCategoryBase( AttachedAdapter adapter, ProcAmpCategory category )
		{
			// The category picks which group of adjustments every ProcAmp built by this object
			// refers to; it is fixed for the life of the object.
			mCategory = category;
			mAdapter = adapter;
		}

		/// <summary>
		/// Gets the support flag of each ProcAmps according to the specified
		/// ProcAmpCategory.
		/// </summary>
		public ProcAmp[] Supported
		{
			get
			{
				// The list is built in a fixed order (AntiFlicker, Brigthness, ColorEnable,
				// Contrast, Gamma, Hue, Saturation), so callers see supported entries in that
				// order; unsupported types are left out, and the result is empty rather than null
				// when none are supported.
				System.Collections.ArrayList procamps = new System.Collections.ArrayList();

				// A fresh ProcAmp is built for each type on every read, so each call queries the
				// adapter again and returns new instances.
				ProcAmp procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.AntiFlicker );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.Brigthness );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.ColorEnable );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.Contrast );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.Gamma );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.Hue );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.Saturation );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				return (ProcAmp[]) procamps.ToArray(typeof(ProcAmp));
			}
		}

		/// <summary>
		/// Gets the adjustability flag of each ProcAmps according to the specified
		/// ProcAmpCategory.
		/// </summary>
		public ProcAmp[] Adjustables
		{
			get
			{
				// This getter keeps only entries whose Supported flag is set, exactly as Supported
				// does, so both properties return the same set in the same order.
				System.Collections.ArrayList procamps = new System.Collections.ArrayList();

				ProcAmp procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.AntiFlicker );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.Brigthness );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.ColorEnable );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.Contrast );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.Gamma );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.Hue );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				procamp = new ProcAmp( mAdapter, mCategory, ProcAmpType.Saturation );
				if (procamp !=null && procamp.Supported)
				{
					procamps.Add(procamp);
				}

				return (ProcAmp[]) procamps.ToArray(typeof(ProcAmp));
			}
		}
	}
}
