/// <summary>
/// Writes time-stamped lines to System.Diagnostics.Trace, each preceded by a newline. LogException
/// formats the current time and the exception's text, then decides verbosity from a Log.Verbose
/// registry value. The value under the current user is checked first and decides alone when it is
/// present and readable as an int, with non-zero meaning verbose. Otherwise the local machine value
/// is used, defaulting to 0. Read or cast failures are swallowed and count as not verbose. Verbose
/// output appends the current call stack, not the exception's own stack.
/// </summary>
public class DiagnosticLog
{
	public static void WriteLog(string message)
	{
		object[] parts = new object[5];
		parts[0] = System.Environment.NewLine;
		parts[1] = "[";
		parts[2] = System.DateTime.Now;
		parts[3] = "] ";
		parts[4] = message;
		System.Diagnostics.Trace.WriteLine(string.Concat(parts));
		return;
	}

	public static void LogException(System.Exception e)
	{
		string msg;
		bool mode = false, verbose = false;
		Microsoft.Win32.RegistryKey userKey, computerKey;
		object data;

		object[] parts = new object[5];
		parts[0] = "[";
		parts[1] = System.DateTime.Now;
		parts[2] = "]";
		parts[3] = System.Environment.NewLine;
		parts[4] = e.ToString();
		msg = string.Concat(parts);
		userKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Matrox\\PowerDesk\\Version8\\CurrentSettings");
		if (userKey != null)
		{
			try
			{
				data = userKey.GetValue("Log.Verbose");
				if (data != null)
				{
					verbose = !((int) data == 0);
					mode = true;
				}
			}
			catch
			{
			}
			userKey.Close();
		}
		if (!mode)
		{
			computerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Matrox\\PowerDesk\\Version8\\CurrentSettings");
			if (computerKey != null)
			{
				try
				{
					verbose = !((int) computerKey.GetValue("Log.Verbose", 0) == 0);
				}
				catch
				{
				}
				computerKey.Close();
			}
		}
		if (verbose)
		{
			msg = msg + System.Environment.NewLine + System.Environment.StackTrace;
		}
		DiagnosticLog.WriteLog(msg);
		return;	
	}
}
