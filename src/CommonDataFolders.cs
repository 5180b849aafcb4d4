/*
 * Finds or creates a named folder under the machine-wide application data directory, then nests
 * the product and version subfolders under it; each call goes back to the file system and nothing
 * is cached.
 */
using System;
using System.IO;

public class CommonDataFolders
{
	public static DirectoryInfo GetMatroxFolder()
	{
		// Returns the "All Users Application Data\Matrox" directory.

		DirectoryInfo commmonApplicationDataDirectory =
			new DirectoryInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData));	//  35

		DirectoryInfo targetDirectory = null;
		
		// The search pattern can return a folder spelled in another case, which the exact Name
		// check skips, so CreateSubdirectory then supplies the result.
		foreach (DirectoryInfo dir in commmonApplicationDataDirectory.GetDirectories("Matrox"))
		{
			if (dir.Name == "Matrox")
			{
				targetDirectory = dir;

				break;
			}
		}

		if (targetDirectory == null)
		{
			targetDirectory = commmonApplicationDataDirectory.CreateSubdirectory("Matrox");
		}

		return targetDirectory;
	}

	public static DirectoryInfo GetPowerDeskFolder()
	{
		return CommonDataFolders.GetMatroxFolder().CreateSubdirectory("PowerDesk");
	}

	public static DirectoryInfo GetPowerDeskVersionFolder()
	{
		return GetPowerDeskFolder().CreateSubdirectory("8.0x");
	}
}
