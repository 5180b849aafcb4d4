/// <summary>
/// Builds three relative candidate paths for a resource in the current UI culture. They are a
/// culture folder, then a two-letter language folder, then the bare name, and any Chinese culture
/// maps to zh-CHS or zh-CHT. For fr-CA and "a.txt" that gives fr-CA\a.txt, fr\a.txt and a.txt.
/// FindResourcePath appends a backslash to the parent if needed and returns the first candidate
/// that exists. It returns null when none exists or the parent is null.
/// </summary>
public class ResourceLocator
{
	public ResourceLocator()
	{
	}

	public static string[] GetResourceCandidates(string name)
	{
		string[] files = new string[3];
		System.Globalization.CultureInfo info = System.Globalization.CultureInfo.CurrentUICulture;
		string cultureName = info.Name;

		if (info.TwoLetterISOLanguageName == "zh")
		{
			if (info.Name == "zh-CN" || info.Name == "zh-CHS")
			{
				cultureName = "zh-CHS";
			}
			else
			{
				cultureName = "zh-CHT";
			}
		}
		// xx-XX\ResourceFile.xxx
		files[0] = cultureName + "\\" + name;
		// xx\ResourceFile.xxx
		files[1] = info.TwoLetterISOLanguageName + "\\" + name;
		files[2] = name;
		return files;
	}

	public static string FindResourcePath(string parent, string name)
	{
		string file = null;
		string[] files = GetResourceCandidates(name);

		if (parent != null && files != null)
		{
			string directory = parent;

			if (!directory.EndsWith("\\"))
			{
				directory += "\\";
			}

			foreach (string item in files)
			{
				System.IO.FileInfo info = new System.IO.FileInfo(directory + item);

				if (info.Exists)
				{
					file = directory + item;
					break;
				}
			}
		}
		return file;
	}
}
