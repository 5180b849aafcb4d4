/*
 * Combinations and Permutations pass the source objects and a class size to the shared
 * CombinatorialBase. Permutations sets that size to the whole source. It overrides NextIndeces to
 * step an index array, in place, to its next lexicographic order.
 */
namespace Combinatorial
{
	using System;
	using System.Collections;

	public class Combinations : CombinatorialBase
	{
		public Combinations( Array arrayObjects, int nKlass ) 
			:base( arrayObjects, nKlass)
		{}
		public Combinations( IList listObjects, int nKlass ) 
			:base( listObjects, nKlass)
		{}
		public Combinations( IEnumerator enumeratorObjects, int nKlass ) 
			:base( enumeratorObjects, nKlass)
		{}
	}
	public class Permutations : CombinatorialBase
	{
		public Permutations( Array arrayObjects ) 
			:base( arrayObjects, arrayObjects.Length )
		{}
		public Permutations( IList listObjects ) 
			:base( listObjects, listObjects.Count)
		{}

		/// <summary>
		/// The base is built with size 1, then the size and all three working arrays are reset to
		/// m_nMaxIndex+1.
		/// </summary>
		public Permutations( IEnumerator enumeratorObjects )
			: base( enumeratorObjects, 1)
		{
			m_nKlass = m_nMaxIndex+1;
			m_arrayIndeces      = new int[m_nKlass];
			m_arrayIndecesDummy = new int[m_nKlass];
			m_arrayCurrentObj   = new object[m_nKlass];
		}
		
		protected override int[] NextIndeces(bool bReturnDublicate)
		{
			if( !m_bInitialized )
				return FirstIndeces(false);
			
			// следующая комбинация
			
			int nLastIndex = m_arrayIndeces.Length - 1;
			int j;
			int nMaxIndex = m_nKlass;
				
			// Finds the rightmost j where a[j] < a[j+1]. If there is none, nMaxIndex stays
			// m_nKlass and the empty array ends the sequence.
			for( j= nLastIndex-1; j >= 0; j-- )
			{
				if( m_arrayIndeces[j] < m_arrayIndeces[j+1] )
				{
					nMaxIndex = j;
					break;
				}
			}
			
			int nMinIndex = nLastIndex;
				
			// Swaps a[j] with the rightmost larger value, then reverses the tail: [0,2,1] becomes
			// [1,2,0], then [1,0,2].
			for( j = nMinIndex; j > nMaxIndex; j--)
			{
				if( m_arrayIndeces[j] > m_arrayIndeces[nMaxIndex] )
				{
					nMinIndex = j;
					break;
				}
			}

			if( nMaxIndex == m_nKlass ) // no more permutation here
				return new int[0];
				
			int nTemp = m_arrayIndeces[nMaxIndex];
			m_arrayIndeces[nMaxIndex] = m_arrayIndeces[nMinIndex];
			m_arrayIndeces[nMinIndex] = nTemp;
			
			for( int nFirst = nMaxIndex+1, nLast = nLastIndex; nFirst < nLast; nFirst++, nLast--)
			{
				nTemp = m_arrayIndeces[nFirst];
				m_arrayIndeces[nFirst] = m_arrayIndeces[nLast];
				m_arrayIndeces[nLast] = nTemp;
				
			}
			
			// Returns a copy, so caller edits leave the stepping state intact.
			if( bReturnDublicate )
			{
				Array.Copy( m_arrayIndeces, m_arrayIndecesDummy, m_nKlass);
				return m_arrayIndecesDummy;
			}
				
			return m_arrayIndeces;
		}
	}
}
