/*
 * Reads install paths from named string values under one fixed key in HKEY_LOCAL_MACHINE; every
 * property access reads the registry again.
 */
using System;
using Microsoft.Win32;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Summary description for Paths.
	/// </summary>
	public class Paths
	{
		private const String PowerDeskPathEntry  = "PowerDesk";
		private const String HtmlHelpEntry       = "PowerDeskGuide";
		private const String HardwareGuideEntry  = "HardwareGuide";
		private const String ReadMeEntry         = "ReadMe";

		public static String HtmlHelpFile
		{
			get { return GetRegValue(HtmlHelpEntry); }
		}

		public static String HardwareGuide
		{
			get { return GetRegValue(HardwareGuideEntry); }
		}

		public static String ReadMeFile
		{
			get { return GetRegValue(ReadMeEntry); }
		}

		public static String PowerDeskPath
		{
			get { return GetRegValue(PowerDeskPathEntry); }
		}

		private static String GetRegValue( String name )
		{
			String val = null;
			// OpenSubKey opens the key read-only and returns null when it is absent, so every
			// property then yields null.
			RegistryKey key = Registry.LocalMachine.OpenSubKey( @"Software\Matrox\PowerDesk\Version8\CurrentSettings\Paths" );
			if( key != null )
			{
				// A missing value gives null; a value of another type makes the cast throw.
				val = (String)key.GetValue(name);
				// The key is closed before returning.
				key.Close();
			}

			return val;
		}
	}
}
