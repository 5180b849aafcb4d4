using System.Collections;
using System.IO;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Find file in a filter based on a list of directories.
	/// </summary>
	public class FindFiles
	{
		/// <summary>
		/// Find files in a list of directories and subdirectories.
		/// </summary>
		/// <param name="directories">List of directories to scan.</param>
		/// <param name="scanSubDirs">If true, it will scan all subdirectories also.</param>
		/// <param name="fileNameFilter">Filter of file to return as a matched result.</param>
		/// <returns>A list of paths to files that matched the filter.</returns>
		public static FileInfo[] Find(DirectoryInfo[] directories, bool scanSubDirs, string fileNameFilter)
		{
			// Create an arraylist 
			ArrayList files = new ArrayList();

			// For each directory, add the files
			foreach (DirectoryInfo directory in directories)
				GetFiles(directory, scanSubDirs, fileNameFilter, files);

			// Make a strongly typed array
			FileInfo[] fileArray = (FileInfo[]) files.ToArray(typeof(FileInfo));

			// Files come out depth-first, in the order the directories were given, with each
			// directory's own matches before its subdirectories'. Overlapping directories yield
			// duplicates.
			return fileArray;
		}

		/// <summary>
		/// The filter follows DirectoryInfo.GetFiles wildcard rules. Any exception, such as denied
		/// access to one subdirectory, propagates and abandons the whole search.
		/// </summary>
		private static void GetFiles(DirectoryInfo directory, bool scanSubDirs, string fileNameFilter, ArrayList files)
		{
			// Get the files
			files.AddRange(directory.GetFiles(fileNameFilter));

			// Do we care about subdirectories?
			if (scanSubDirs)
				foreach (DirectoryInfo dir in directory.GetDirectories())
				   GetFiles(dir, scanSubDirs, fileNameFilter, files);
		}
	}
}
