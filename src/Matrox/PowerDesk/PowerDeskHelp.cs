/*
 * Finds the localized help file under the install folder named in the registry, and opens a topic
 * in that file.
 */
using System;
using System.Windows.Forms;

using Matrox.PowerDesk.Win32Wrapper;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Summary description for PowerDeskHelp.
	/// </summary>
	public class PowerDeskHelp
	{
		public static bool Present
		{
			get{
				// With no install path or no matching file the search returns null, so Present is
				// false.
				String res = LocalizationPaths.FindBestMatchedLocalizedFile( Paths.PowerDeskPath, Paths.HtmlHelpFile );
				return res != null;
			}
		}
		
		public static void ShowTopic( IWin32Window window, String topic )
		{
			// The file is searched again on every call and may be null here.
			String localizedHelpFileName = LocalizationPaths.FindBestMatchedLocalizedFile( Paths.PowerDeskPath, Paths.HtmlHelpFile );
			Win32Help.ShowTopic( window, localizedHelpFileName, topic );
		}
	}
}
