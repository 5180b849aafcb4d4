/*
 * Compares two object arrays element by element with each element's Equals; a null array never
 * equals anything.
 */
using System;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Summary description for ArrayAlgos.
	/// </summary>
	public sealed class ArrayAlgos
	{
		private ArrayAlgos() {}

		public static bool Equals( object[] first, object[] second )
		{
			if( first == null || second == null )
			{
				return false;
			}
			if( first.Length != second.Length )
			{
				return false;
			}

			bool arraysAreEqual = true;
			// The comparison runs in the increment clause, so the condition sees each result
			// before moving on and stops at the first mismatch; two empty arrays compare equal.
			for( int i=0; i<first.Length && arraysAreEqual!=false;
				arraysAreEqual=first[i].Equals(second[i]), ++i );

			return arraysAreEqual;
		}
	}
}
