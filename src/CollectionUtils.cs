/// <summary>
/// Sorts and de-duplicates ArrayLists, always building a new list and throwing
/// ArgumentNullException on null input. SortList is an insertion sort: each item is cast to
/// IComparable and placed before the first item it compares less than, so equal items keep their
/// input order. RemoveAdjacentDuplicates expects sorted input and keeps the first item of each run
/// that object.Equals treats as equal. Both Distinct overloads keep the first occurrence of each
/// value in input order by calling Equals against every kept item, so their cost grows
/// quadratically. For example, [3,1,3,2] sorts to [1,2,3,3] and then reduces to [1,2,3], while
/// Distinct gives [3,1,2].
/// </summary>
public class CollectionUtils
{
	public static System.Collections.ArrayList SortList(System.Collections.ArrayList list)
	{
		if (list == null)
		{
			throw new System.ArgumentNullException("list");
		}
		System.Collections.ArrayList sortedList = new System.Collections.ArrayList();
		int i;

		foreach (System.IComparable cp in list)
		{
			if (sortedList.Count == 0)
			{
				sortedList.Add(cp);
				continue;
			}
			for (i = 0; i < sortedList.Count; i ++)
			{
				if (cp.CompareTo(sortedList[i]) < 0)
				{
					sortedList.Insert(i, cp);
					break;
				}
			}
			if (i == sortedList.Count)
			{
				sortedList.Add(cp);
			}
		}
		return sortedList;
	}

	public static System.Collections.ArrayList RemoveAdjacentDuplicates(System.Collections.ArrayList sortedList)
	{
		if (sortedList == null)
		{
			throw new System.ArgumentNullException("sortedList");
		}
		System.Collections.ArrayList uniqueArrayList = new System.Collections.ArrayList();
		for (int j = 0; j < sortedList.Count; j ++)
		{
			if (uniqueArrayList.Count == 0 || !object.Equals(uniqueArrayList[uniqueArrayList.Count - 1], sortedList[j]))
			{
				uniqueArrayList.Add(sortedList[j]);
			}
		}
		return uniqueArrayList;
	}

	public static System.Collections.ArrayList Distinct(System.Collections.ArrayList list)
	{
		if (list == null)
		{
			throw new System.ArgumentNullException("list");
		}
		System.Collections.ArrayList uniqueList = new System.Collections.ArrayList();

		foreach (object e in list)
		{
			bool elementUnique = true;

			foreach (object element in uniqueList)
			{
				if (element.Equals(e))
				{
					elementUnique = false;
					break;
				}
			}
			if (elementUnique)
			{
				uniqueList.Add(e);
			}
		}
		return uniqueList;
	}

	public static System.Collections.ArrayList Distinct(object[] list)
	{
		if (list == null)
		{
			throw new System.ArgumentNullException("list");
		}
		if (list.Length == 0)
		{
			return new System.Collections.ArrayList();
		}
		System.Collections.ArrayList uniqueList = new System.Collections.ArrayList();

		foreach (object obj in list)
		{
			bool unique = true;

			foreach (object element in uniqueList)
			{
				if (element.Equals(obj))
				{
					unique = false;
					break;
				}
			}
			if (unique)
			{
				uniqueList.Add(obj);
			}
		}
		return uniqueList;
	}
}
