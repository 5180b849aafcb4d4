/*
 * Wraps one attributes applier as an IApplicable so it can be processed alone; it exposes no state
 * applier and a single-element attributes array.
 */
using System;

namespace Matrox.PowerDesk
{
	
	public class ApplicableAttributesProxy : IApplicable
	{
		private IAttributesApplier mApplier;

		public ApplicableAttributesProxy (IAttributesApplier applier)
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
			// Null here tells consumers there is no state to apply.
			get { return null; }
		}
        
		IAttributesApplier[] IApplicable.AttributesAppliers
		{
			get
			{
				IAttributesApplier[] appliers = new IAttributesApplier[]
				{
        			mApplier
				};
				return appliers;
			}
		}

		#endregion
	}
}
