using System;
using System.IO;
using System.Globalization;

namespace Matrox.PowerDesk
{
	public class LocalizationPaths
	{
		/// <summary>
		/// Return an array containing the possibles subpaths of the filename.
		/// The array doesn't contain the basename.
		/// </summary>
		/// <param name="nonLocalizedFileName"></param>
		/// <returns></returns>
		public static String[] GetSubPathCandidates( String nonLocalizedFileName )
		{
			// Candidates run from most to least specific: full culture, two-letter language, then
			// no culture folder. For fr-CA and "guide.chm" they are fr-CA\guide.chm, fr\guide.chm
			// and guide.chm.
			String[] results = new String[3];

			CultureInfo cultInfo = System.Globalization.CultureInfo.CurrentUICulture;
			
			String cultureName = cultInfo.Name;

			// backward compatiblity to take the special cases arising out of the 
			// fact that we used to ship with cultureName = ShortLanguageCountryCode
			if( cultInfo.TwoLetterISOLanguageName == "zh" )
			{
				if( cultInfo.Name == "zh-CN" || cultInfo.Name == "zh-SG" || cultInfo.Name == "zh-CHS" || cultInfo.Name.StartsWith( "zh-Hans" ) )
				{
					cultureName = "zh-CHS";
				}
				else
				{
					cultureName = "zh-CHT";
				}
			}

			results[0] = cultureName + @"\" + nonLocalizedFileName;
			results[1] = cultInfo.TwoLetterISOLanguageName + @"\" + nonLocalizedFileName;
			results[2] = nonLocalizedFileName;

			return results;
		}

		/// <summary>
		/// Return the path of the best matched localized file.
		/// Return null if the not localized file is not in a relative path of the basePath.
		/// </summary>
		/// <param name="basePath"></param>
		/// <param name="nonLocalizedFileName"></param>
		/// <returns></returns>
		public static String FindBestMatchedLocalizedFile( String basePath, String nonLocalizedFileName )
		{
			String found = null;

			String[] subpaths = GetSubPathCandidates( nonLocalizedFileName );

			// A null basePath returns null. The subpaths array is never null here.
			if( basePath != null && subpaths != null )
			{
				String bases = basePath;

				// A backslash is added only when missing, so "C:\App" and "C:\App\" both give
				// "C:\App\".
				if( !bases.EndsWith( @"\" ) )
				{
					bases += @"\";
				}

				// The first candidate that exists on disk wins.
				foreach( String subpath in subpaths )
				{
					FileInfo fi = new FileInfo( bases + subpath );
					if( fi.Exists )
					{
						found = bases + subpath;
						break;
					}
				}
			}

			return found;
		}
	}
}
