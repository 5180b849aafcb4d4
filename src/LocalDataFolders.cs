/*
 * Finds or creates a named folder under the current user's local application data directory, then
 * nests the product and version subfolders under it; each call goes back to the file system.
 */
using System;
using System.IO;

public class LocalDataFolders
{
	public static DirectoryInfo GetMatroxFolder()
	{
		// Returns the "Local Application Data\Matrox" directory.

		DirectoryInfo localApplicationDataDirectory =
			new DirectoryInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData));	//  28

		DirectoryInfo targetDirectory = null;

		// The pattern can return a folder spelled in another case, which the exact Name check
		// skips, so CreateSubdirectory then supplies the result.
		foreach (DirectoryInfo dir in localApplicationDataDirectory.GetDirectories("Matrox"))
		{
			if (dir.Name == "Matrox")
			{
				targetDirectory = dir;

				break;
			}
		}

		if (targetDirectory == null)
		{
			targetDirectory = localApplicationDataDirectory.CreateSubdirectory("Matrox");
		}

		return targetDirectory;
	}

	public static DirectoryInfo GetPowerDeskFolder()
	{
		return LocalDataFolders.GetMatroxFolder().CreateSubdirectory("PowerDesk");
	}

	public static DirectoryInfo GetPowerDeskVersionFolder()
	{
		return GetPowerDeskFolder().CreateSubdirectory("8.0x");
	}
}
