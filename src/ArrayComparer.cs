/// <summary>
/// Compares two object arrays element by element with Equals and stops at the first mismatch; a
/// null array or differing lengths give false.
/// </summary>
public sealed class ArrayComparer
{
	private ArrayComparer()
	{
	}
	public static bool ArraysEqual(object[] first, object[] second)
	{
		if (first == null || second == null)
		{
			return false;
		}
		if (first.Length != second.Length)
		{
			return false;
		}
		bool returnValue = true;
		for (int i = 0; i < first.Length && returnValue != false; returnValue = first[i].Equals(second[i]), i ++)
		{
		}
		return returnValue;
	}
}
