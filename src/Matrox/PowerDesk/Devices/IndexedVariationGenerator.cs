/*
 * Keeps its own permutation state on top of the base index generator. Indices holds an ordering of
 * positions 0..nKlass-1, and Values maps each position to the value that is written out.
 * FirstIndeces resets both arrays to the identity before the base builds the first row.
 * NextPermutation steps Indices to its next lexicographic order and fills the first
 * m_nInternalRowIndex entries of m_recntIndeces from it through Values.
 */
using System;
using System.Collections;

namespace Matrox.PowerDesk.Devices
{
	public class IndexedVariationGenerator : IndexGeneratorBase
	{

		protected int[] Indices;
		protected int[] Values;

		private bool m_bInternalFirstIndeces = true;

		public IndexedVariationGenerator( Array arrayObjects, int nKlass ) : base( arrayObjects, nKlass )
		{
			// Both arrays are sized to nKlass; the other two constructors do the same.
			Indices = new int[ nKlass ];
			Values = new int[ nKlass ];
		}
		public IndexedVariationGenerator( IList listObjects, int nKlass ) : base( listObjects, nKlass )
		{
			Indices = new int[ nKlass ];
			Values = new int[ nKlass ];
		}
		public IndexedVariationGenerator( IEnumerator enumeratorObjects, int nKlass ) : base( enumeratorObjects, nKlass )
		{
			Indices = new int[ nKlass ];
			Values = new int[ nKlass ];
		}

		private void ResetIndices()
		{
			for( int n1 = 0; n1 < Indices.Length; n1 ++ )
			{
				Indices[ n1 ] = n1;
			}
		}
		protected override int[] FirstIndeces( bool bReturnDublicate )
		{
			ResetIndices();
			for( int n4 = 0; n4 < Values.Length; n4 ++ )
			{
				Values[ n4 ] = n4;
			}
			return base.FirstIndeces( bReturnDublicate );
		}
		protected int[] NextPermutation( bool bReturnDublicate )
		{
			int n3 = Indices.Length-1;

			int n0 = m_nInternalRowIndex;
			int n1;
			// Finds the rightmost position whose entry is smaller than the next one. If there is
			// none, Indices is fully descending and n0 keeps the value of m_nInternalRowIndex.
			for( n1 = n3-1; n1 >= 0; n1 -- )
			{
				if( Indices[n1] < Indices[n1+1] )
				{
					n0 = n1;
					break;
				}
			}

			int n2 = n3;

			int n4;
			for( n4 = n2; n4 > n0; n4 -- )
			{
				if( Indices[n4] > Indices[n0] )
				{
					n2 = n4;
					break;
				}
			}

			if( n0 == m_nInternalRowIndex )
			{
				// An empty array signals that the last ordering has been reached.
				return new int[0];
			}

			int n;

			// Worked example with Indices {0,2,1}: n0=0 and n2=2, the swap gives {1,2,0}, and
			// reversing the tail from position 1 gives {1,0,2}.
			n = Indices[n0];
			Indices[n0] = Indices[n2];
			Indices[n2] = n;

			for( int n6 = n0+1, n7 = n3; n6 < n7; n6++, n7-- )
			{
				n = Indices[n6];
				Indices[n6] = Indices[n7];
				Indices[n7] = n;
			}

			// Only the first m_nInternalRowIndex positions are copied, each mapped through Values.
			for( int i=0; i<m_nInternalRowIndex; i ++ )
			{
				int n9 = Indices[i];

				m_recntIndeces[i] = Values[n9];
			}

			if( bReturnDublicate )
			{
				// Returns m_recntFirstIndeces filled with the same values instead of
				// m_recntIndeces. Both are fields that the next call overwrites.
				Array.Copy( m_recntIndeces, m_recntFirstIndeces, m_nInternalRowIndex );
				return m_recntFirstIndeces;
			}

			return m_recntIndeces;
		}
	}
}
