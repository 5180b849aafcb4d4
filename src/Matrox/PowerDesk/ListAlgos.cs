using System;
using System.Collections;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Summary description for ListAlgos.
	/// </summary>
	public class ListAlgos
	{
		/// <summary>
		/// Ascendent sort of a list of IComparable
		/// </summary>
		/// <param name="list"></param>
		/// <returns>Return a new list </returns>
		public static ArrayList Sort( ArrayList list )
		{
			if( list == null )
			{
				throw new ArgumentNullException( "list" );
			}

			ArrayList tmp = new ArrayList();

			// This is an insertion sort, O(n²). Each item goes before the first one strictly
			// greater, so equal items keep their input order. Items that do not implement
			// IComparable make the foreach cast throw.
			foreach( IComparable o in list )
			{
				if( tmp.Count == 0 )
				{
					tmp.Add( o );
					continue;
				}
				bool inserted = false;
				for( int i=0; i<tmp.Count; ++i )
				{
					if( o.CompareTo( tmp[i] ) < 0 )
					{
						tmp.Insert( i, o );
						inserted = true;
						break;
					}
				}
				if( !inserted )
				{
					tmp.Add( o );
				}
			}

			return tmp;
		}

		/// <summary>
		/// Return the sorted list without its duplicates. List is not modified
		/// This method is faster that Unique(); because we can skip several verifications
		/// </summary>
		/// <param name="sortedList"></param>
		/// <returns></returns>
		public static ArrayList UniqueFromSorted( ArrayList sortedList )
		{
			if( sortedList == null )
			{
				throw new ArgumentNullException( "sortedList" );
			}

			ArrayList tmp = new ArrayList();

			// Only the last kept item is compared, so duplicates are dropped only when adjacent.
			// Object.Equals allows null items.
			for(int i=0; i<sortedList.Count; ++i )
			{
				if(tmp.Count == 0 || 
					!Object.Equals( tmp[tmp.Count-1], sortedList[i] ) )
				{
					tmp.Add( sortedList[i] );
				}
			}

			return tmp;
		}

		/// <summary>
		/// Return an ArrayList without the duplicates in the supplied ArrayList
		/// </summary>
		/// <param name="list"></param>
		/// <returns>Return a new list </returns>
		public static ArrayList Unique( ArrayList list )
		{
			if( list == null )
			{
				throw new ArgumentNullException( "list" );
			}

			ArrayList tmp = new ArrayList();

			bool addIt = true;
			// O(n²) scan that keeps the first occurrence of each value, in input order. The input
			// list is not changed.
			foreach( Object o1 in list )
			{
				addIt = true;
				foreach( Object o2 in tmp )
				{
					if( Object.Equals( o2, o1 ) )
					{
						addIt = false;
						break;
					}
				}
				if( addIt )
				{
					tmp.Add( o1 );
				}
			}

			return tmp;
		}

		/// <summary>
		/// Return an ArrayList without the duplicates in the supplied Array
		/// </summary>
		/// <param name="list"></param>
		/// <returns>Return a new list </returns>
		public static ArrayList Unique( Object[] list )
		{
			if( list == null )
			{
				throw new ArgumentNullException( "list" );
			}

			// Same result the loop would give. The empty case just returns early.
			if( list.Length == 0 )
			{
				return new ArrayList();
			}

			ArrayList tmp = new ArrayList();

			bool addIt = true;
			foreach( Object o1 in list )
			{
				addIt = true;
				foreach( Object o2 in tmp )
				{
					if( Object.Equals( o2, o1 ) )
					{
						addIt = false;
						break;
					}
				}
				if( addIt )
				{
					tmp.Add( o1 );
				}
			}

			return tmp;
		}
	}
}
