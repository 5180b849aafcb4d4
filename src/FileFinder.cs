/// <summary>
/// Collects files that match a search pattern from each given directory, going depth-first into
/// subdirectories when recursive is set. All results land in one list, returned as a FileInfo array
/// in visit order.
/// </summary>
public class FileFinder
	{
		public static System.IO.FileInfo[] FindFiles(System.IO.DirectoryInfo[] parents, bool recursive, string filter)
		{
			System.Collections.ArrayList files = new System.Collections.ArrayList();
			foreach (System.IO.DirectoryInfo parent in parents)
			{
				InternalSearchFiles(parent, recursive, filter, files);
			}
			return ((System.IO.FileInfo[]) files.ToArray(typeof(System.IO.FileInfo)));
		}

		private static void InternalSearchFiles(System.IO.DirectoryInfo parent, bool recursive, string filter, System.Collections.ArrayList result)
		{
			result.AddRange(parent.GetFiles(filter));
			if (recursive)
			{
				foreach (System.IO.DirectoryInfo child in parent.GetDirectories())
				{
					InternalSearchFiles(child, recursive, filter, result);
				}
			}
		}
	}
