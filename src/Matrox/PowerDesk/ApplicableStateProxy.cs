/*
 * Wraps one state applier as an IApplicable so it can be processed alone; it exposes the applier
 * as its state applier and no attributes appliers.
 */
using System;

namespace Matrox.PowerDesk
{
	
	public class ApplicableStateProxy : IApplicable
	{
		private IStateApplier mApplier;

		public ApplicableStateProxy (IStateApplier applier)
		{
			if (applier == null)
			{
				throw new ArgumentNullException ("applier");
			}
			mApplier = applier;
		}
		#region IApplicable implementation
		IStateApplier IApplicable.StateApplier 
		{ 
			get { return mApplier; }
		}
        
		IAttributesApplier[] IApplicable.AttributesAppliers
		{
			get
			{
				// A fresh empty array is returned, never null.
				IAttributesApplier[] appliers = new IAttributesApplier[0];
				return appliers;
			}
		}

		#endregion
	}
}
