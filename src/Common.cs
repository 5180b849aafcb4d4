/*
 * Shared contracts and globals: lifecycle, run and command-line interfaces, two delegate types,
 * and two static tables that every user in the assembly sees as the same instance, null until
 * something assigns them.
 */
using System;
using System.Collections;

public interface ILifecycle
{
	bool Initialize();
	bool Start();
	void Stop();
}

public interface IRunnable
{
	void Run();
}

public interface ICommandLineParser
{
	void ParseCommandLine(string[] args);
}

public delegate void SimpleCallback();

public delegate System.MarshalByRefObject ObjectFactoryDelegate(object[] args);

internal class Caches
{
	internal static System.Collections.Hashtable SettingsCache;
	internal static System.Collections.Hashtable ObjectCache;
}
