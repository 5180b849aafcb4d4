/*
 * Writes lines to the Trace listeners, each preceded by a blank line and a timestamp; exceptions
 * are logged with their full text.
 */
using System;
using System.Diagnostics;

namespace Matrox.PowerDesk
{
	public class Log
	{
		public static void WriteLine( string s )
		{
			string line = String.Concat( new object[] { Environment.NewLine, "[", DateTime.Now, "] ", s } );
			Trace.WriteLine( line );
		}

		public static void WriteException( Exception e )
		{
			string text = String.Concat( new object[] { "[", DateTime.Now, "]", Environment.NewLine, e.ToString() } );
			WriteLine( text );
		}
	}
}
