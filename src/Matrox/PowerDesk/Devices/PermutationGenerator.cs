/*
 * Produces permutations of a collection by stepping one index row to its next lexicographic order
 * in place. For an array or a list the row length is the element count; the enumerator constructor
 * starts the base with 1 and then resizes the row and result buffers to 1 + m_nKlass. NextIndeces
 * hands over to FirstIndeces while m_bFirst is false. Otherwise it steps m_recntIndeces and
 * returns an empty array once the row is fully descending.
 */
using System;
using System.Collections;

namespace Matrox.PowerDesk.Devices
{
	public class PermutationGenerator : IndexGeneratorBase
	{

		public PermutationGenerator( Array arrayObjects ) : base( arrayObjects, arrayObjects.Length )
		{
		}
		public PermutationGenerator( IList listObjects ) : base( listObjects, listObjects.Count )
		{
		}
		public PermutationGenerator( IEnumerator enumeratorObjects ) : base( enumeratorObjects, 1 )
		{
			m_nInternalRowIndex = 1 +  m_nKlass;
			m_recntFirstIndeces = new int[ m_nInternalRowIndex ];
			m_recntIndeces = new int[ m_nInternalRowIndex ];
			m_arrayObjectsResults = new object[ m_nInternalRowIndex ];
		}

		protected override int[] NextIndeces( bool bReturnDublicate )
		{
			if( m_bFirst == false )
			{
				return FirstIndeces( false );
			}

			int n8 = m_recntIndeces.Length-1;

			int n0 = m_nInternalRowIndex;
			int n1;
			for( n1 = n8-1; n1 >= 0; n1 -- )
			{
				if( m_recntIndeces[n1] < m_recntIndeces[n1+1] )
				{
					n0 = n1;
					break;
				}
			}

			int n2 = n8;

			int n4;
			for( n4 = n2; n4 > n0; n4 -- )
			{
				if( m_recntIndeces[n4] > m_recntIndeces[n0] )
				{
					n2 = n4;
					break;
				}
			}

			// No ascending pair was found, which means the row was the last ordering.
			if( n0 == m_nInternalRowIndex )
			{
				return new int[0];
			}

			int n;

			// Worked example with {1,2,0}: n0=0 and n2=1, the swap gives {2,1,0}, and reversing
			// the tail gives {2,0,1}.
			n = m_recntIndeces[n0];
			m_recntIndeces[n0] = m_recntIndeces[n2];
			m_recntIndeces[n2] = n;

			for( int n6 = n0+1, n7 = n8; n6 < n7; n6++, n7-- )
			{
				n = m_recntIndeces[n6];
				m_recntIndeces[n6] = m_recntIndeces[n7];
				m_recntIndeces[n7] = n;
			}

			if( bReturnDublicate )
			{
				Array.Copy( m_recntIndeces, m_recntFirstIndeces, m_nInternalRowIndex );
				return m_recntFirstIndeces;
			}

			return m_recntIndeces;
		}
	}
}
