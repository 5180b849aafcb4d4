using System;
using System.Diagnostics;
using System.IO;

using Microsoft.Win32;


namespace Matrox.PowerDesk
{
	/// <summary>
	/// Gather tools to manage document types.
	/// </summary>
	public class DocumentType
	{
		/// <summary>
		/// Looks to see if the document type is at least installed.
		/// </summary>
		/// <param name="document">The document and its application has to be known.</param>
		/// <returns>True if the extention can be associated with another application, false if no no program can open it.</returns>
		public static bool IsTypeRegistered(string document)
		{
			// Let's do basic returns first
			if (document == null)
				return false;

			// Assume it is not registered until proven otherwise
			bool result = false;

			try
			{
				string extension;

				if (document.ToLower().StartsWith("http://"))
					extension = ".htm";
				else
				{
					FileInfo fileInfo = new FileInfo(document);
					extension = fileInfo.Extension;
				}

				// The extension key's default value names the class whose shell\open\command
				// decides the result. A missing extension key leaves extensionKey null; the resulting
				// exception is logged below and false is returned.
				RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey(extension);
				string className = (string) extensionKey.GetValue(null);
				extensionKey.Close();

				RegistryKey commandKey = Registry.ClassesRoot.OpenSubKey(className + "\\shell\\open\\command");
				result = (commandKey != null);
				if (result)
					commandKey.Close();
			}
			catch (Exception ex)
			{
				DiagnosticLog.LogException(ex);
			}

			return result;
		}

		/// <summary>
		/// Try to open an "executable" file with the default program.
		/// </summary>
		/// <param name="document">The document and its application has to be known.</param>
		/// <returns>True if the extention can be associated with another application, false if no no program can open it.</returns>
		public static bool Open(string document)
		{
			// Let's do basic returns first
			bool result = false;

			// File is or probably is handled by another application
			if (IsTypeRegistered(document))
			{
				try
				{
					using (Process.Start(document)) {}
				}
				catch
				{
					// The fallback starts the document through cmd's start command. Quotes are
					// stripped from the path because they would end the quoted argument, and the
					// empty "" is start's window title. An exception here propagates.
					ProcessStartInfo si = new ProcessStartInfo("cmd.exe", "/c start \"\" \"" + document.Replace("\"", "") + "\"");
					si.WindowStyle = ProcessWindowStyle.Hidden;

					using (Process.Start(si)) {}
				}

				// True once either start call returns without throwing.
				result = true;
			}

			return result;
		}
	}
}
