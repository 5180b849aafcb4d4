/*
 * Defines no behaviour of its own: each constructor passes its source and nKlass straight to
 * IndexGeneratorBase.
 */
using System;
using System.Collections;

namespace Matrox.PowerDesk.Devices
{
	public class VariationGenerator : IndexGeneratorBase
	{
		public VariationGenerator( Array arrayObjects, int nKlass ) : base( arrayObjects, nKlass )
		{
		}
		public VariationGenerator( IList listObjects, int nKlass ) : base( listObjects, nKlass )
		{
		}
		public VariationGenerator( IEnumerator enumeratorObjects, int nKlass ) : base( enumeratorObjects, nKlass )
		{}
	}
}
