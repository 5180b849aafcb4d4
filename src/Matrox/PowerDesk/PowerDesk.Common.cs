/*
 * Shares objects across processes and threads for one user. Singleton keeps a remoted table of
 * named instances, reached over an IPC pipe named after the user. Any instance it has to build is
 * created through SingletonThread, which marshals the creator onto the thread that owns one hidden
 * Control. SingletonThread.Initialize must run first in the process that hosts that control; other
 * processes then find the control through the same table. STA runs work on a short-lived
 * single-threaded apartment thread, the directory classes find or create per-user and machine-wide
 * data folders, and the remaining types are contracts for startable services and settings
 * appliers.
 */
namespace Matrox.PowerDesk
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Threading;
	using System.Windows.Forms;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Ipc;
	using System.Security.Principal;
	using Microsoft.Win32;
	using Matrox.PowerDesk.Win32Wrapper;
	using Matrox.PowerDesk.Devices;
	using Matrox.PowerDesk.Settings;

	public sealed class Singleton
	{
		/// <summary>
		/// Remoted table of instances; one object serves every client because it is registered as a
		/// well-known Singleton.
		/// </summary>
		internal sealed class SingletonInternal : MarshalByRefObject
		{
			public override object InitializeLifetimeService()
			{
				// A null lease means the remoting runtime never expires this object, so the shared
				// table lasts as long as the hosting process.
				return null;
			}

			public object GetInstance(string uniqueId)
			{
				return mInstances[uniqueId];
			}

			public void SetInstance(string uniqueId, object instance)
			{
				mInstances[uniqueId] = instance;
			}

			/// <summary>
			/// Synchronized wrapper because remote calls from several clients can arrive on
			/// different threads at once.
			/// </summary>
			private Hashtable mInstances = Hashtable.Synchronized(new Hashtable());
		}

		internal Singleton()
		{
		}

		/// <summary>
		/// Returns the instance stored under uniqueId, or builds one with creator when it is
		/// absent; with a null creator a missing instance comes back as null. A named mutex per id
		/// makes the second lookup and the store one step across processes, so two callers racing
		/// for the same id end up with a single instance.
		/// </summary>
		public static object GetInstance(string uniqueId, SingletonCreator creator, object[] args)
		{
			if (uniqueId == null)
			{
				throw new ArgumentNullException("uniqueId");
			}

			SingletonInternal	singleton = GetSingleton();
			object				instance = singleton.GetInstance(uniqueId);

			if ((instance == null) && (creator != null))
			{
				Mutex		mutex = new Mutex(false, uniqueId);

				mutex.WaitOne();
				try
				{
					// Check again while inside the synchro code
					instance = singleton.GetInstance(uniqueId);
					// If the instance was not created in the middle of the above
					// sync code then we should create it now.
					if (instance == null)
					{
						// The creator runs on the SingletonThread control's thread, not on the
						// caller's.
						instance = SingletonThread.Invoke(creator, args);
						singleton.SetInstance(uniqueId, instance);
					}
				}
				finally
				{
					mutex.ReleaseMutex();
					mutex.Close();
				}
			}
			return instance;
		}

		/// <summary>
		/// Returns the cached proxy. On first use it registers the service type in this process,
		/// unless an entry with the same mode, type and URI already exists, and then connects to
		/// the per-user pipe URL. The machine-wide registration mutex serializes this across
		/// processes.
		/// </summary>
		private static SingletonInternal GetSingleton()
		{
			// Can't use Singleton.GetInstance here!
			if (sSingleton != null)
			{
				return sSingleton;
			}

			bool		registerWellKnownType = true;
			Mutex		registrationMutex = new Mutex(false, "PowerDesk.Singleton.Mutex");
			
			registrationMutex.WaitOne();

			WellKnownServiceTypeEntry[]	types = RemotingConfiguration.GetRegisteredWellKnownServiceTypes();
			WellKnownServiceTypeEntry	entry = new WellKnownServiceTypeEntry(
				typeof(SingletonInternal),
				"PowerDesk.Singleton",
				WellKnownObjectMode.Singleton
				);

			foreach (WellKnownServiceTypeEntry singletonEntry in types)
			{
				bool		modesEqual = (entry.Mode == singletonEntry.Mode);
				bool		objectTypesEqual = entry.ObjectType.Equals(singletonEntry.ObjectType);
				bool		objectUrisEqual = entry.ObjectUri == singletonEntry.ObjectUri;

				if (modesEqual == true)
				{
					if (objectTypesEqual == true)
					{
						if (objectUrisEqual == true)
						{
							registerWellKnownType = false;
							break;
						}
					}
				}
			}
			if (registerWellKnownType == true)
			{
				RemotingConfiguration.RegisterWellKnownServiceType(
					typeof(SingletonInternal),
					"PowerDesk.Singleton",
					WellKnownObjectMode.Singleton
					);
			}

			string			url = "pipe://Matrox.PowerDesk.IPCPipe." + Environment.UserName + "//PowerDesk.Singleton";

			// Activator.GetObject only builds a proxy; nothing crosses the pipe until a method is
			// called on it.
			sSingleton = (SingletonInternal) Activator.GetObject(typeof(SingletonInternal), url);
			registrationMutex.ReleaseMutex();
			registrationMutex.Close();
			return sSingleton;
		}

		private static SingletonInternal	sSingleton = null;
	}

	public sealed class SingletonThread
	{
		internal SingletonThread()
		{
		}

		/// <summary>
		/// Must run in the hosting process before any other process calls Invoke, because those
		/// processes fetch this control from the singleton table; a second call in the same process
		/// does nothing.
		/// </summary>
		public static void Initialize()
		{
			if (sControl == null)
			{
				// Control.Invoke needs a window handle, and the handle binds all later calls to
				// the thread that runs Initialize.
				sControl = new Control();
				// Force control creation
				sControl.CreateControl();
				string				uniqueId = "PowerDesk.SingletonThread.Control";
				// The creator only hands back sControl, which is already set, so the Invoke inside
				// Singleton.GetInstance can reach this same control.
				SingletonCreator	creator = new SingletonCreator(CreateControl);
				// Control.Invoke spreads the array over the delegate's parameters, so one element
				// fills CreateControl's single args parameter.
				object[]			args = new object[1];		// null argument

				// Register the static thread instance that other clients will use
				Matrox.PowerDesk.Singleton.GetInstance(uniqueId, creator, args);
			}
		}

		public static MarshalByRefObject CreateControl(object[] args)
		{
			return sControl;
		}

		public static object Invoke(Delegate callback, object[] args)
		{
			if (sControl == null)
			{
				// We are not in the PowerDesk.exe process space therefore retrieve from singleton
				sControl = (Control) Matrox.PowerDesk.Singleton.GetInstance("PowerDesk.SingletonThread.Control", null, null);
			}
			// Control.Invoke blocks until the callback has run on the control's thread, then
			// returns its result.
			return sControl.Invoke(callback, args);
		}

		private static Control sControl = null;
	}

	public class STA
	{
		/// <summary>
		/// Runs callback on a fresh single-threaded apartment thread and waits for it to finish;
		/// the lock on the STA type lets only one such call run at a time in this process.
		/// </summary>
		public static void Invoke(ThreadStart callback)
		{
			Type		type;

			Monitor.Enter(type = typeof(STA));
			try
			{
				Thread t = new Thread(callback);
				// The apartment has to be set before Start, because it cannot change once the
				// thread is running.
				t.ApartmentState = ApartmentState.STA;
				t.Start();
				t.Join();
			}
			finally
			{
				Monitor.Exit(type);
			}
		}
	}

	public class UserDirectories
	{
		/// <summary>
		/// Finds the Matrox folder under the user's local application data, and creates it when the
		/// search returns no exact name match.
		/// </summary>
		public static System.IO.DirectoryInfo Root
		{
			get
			{
				System.IO.DirectoryInfo	directoryRoot = new System.IO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
				System.IO.DirectoryInfo	matroxInfo = null;

				foreach (System.IO.DirectoryInfo dir in directoryRoot.GetDirectories("Matrox"))
				{
					if (dir.Name == "Matrox")
					{
						matroxInfo = dir;
						break;
					}
				}
				if (matroxInfo == null)
				{
					matroxInfo = directoryRoot.CreateSubdirectory("Matrox");
				}
				return matroxInfo;
			}
		}

		public static System.IO.DirectoryInfo PowerDeskRoot
		{
			get
			{
				// CreateSubdirectory returns the existing folder when one is present, so each read
				// both finds the folder and creates it if needed.
				return Root.CreateSubdirectory("PowerDesk");
			}
		}

		public static System.IO.DirectoryInfo CurrentPowerDesk
		{
			get
			{
				return PowerDeskRoot.CreateSubdirectory("8.0x");
			}
		}
	}

	public class UserSharedDirectories
	{
		/// <summary>
		/// Same lookup as UserDirectories.Root, but under the machine-wide common application data
		/// folder.
		/// </summary>
		public static System.IO.DirectoryInfo Root
		{
			get
			{
				System.IO.DirectoryInfo	directoryRoot = new System.IO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
				System.IO.DirectoryInfo	matroxInfo = null;

				foreach (System.IO.DirectoryInfo dir in directoryRoot.GetDirectories("Matrox"))
				{
					if (dir.Name == "Matrox")
					{
						matroxInfo = dir;
						break;
					}
				}
				if (matroxInfo == null)
				{
					matroxInfo = directoryRoot.CreateSubdirectory("Matrox");
				}
				return matroxInfo;
			}
		}

		public static System.IO.DirectoryInfo PowerDeskRoot
		{
			get
			{
				return Root.CreateSubdirectory("PowerDesk");
			}
		}

		public static System.IO.DirectoryInfo CurrentPowerDesk
		{
			get
			{
				return PowerDeskRoot.CreateSubdirectory("8.0x");
			}
		}
	}

	/// <summary>
	/// Serializable so that a mode can travel by value across the remoting boundary and through the
	/// binary formatter.
	/// </summary>
	[Serializable]
	public struct Mode
	{
		public Size	Size;
		public int	PixelDepth;
		public int	Frequency;
	}

	public interface IStartable
	{
		bool Initialize();
		bool Start();
		void Stop();
	}

	/// <summary>
	/// Factory that Singleton.GetInstance calls to build a missing instance; the result derives
	/// from MarshalByRefObject, so callers in other processes receive a proxy to it.
	/// </summary>
	public delegate MarshalByRefObject SingletonCreator(object[] args);

	public interface ICommandLine
	{
		void ParseCommandLine(string[] args);
	}

	internal interface ICompletionTask
	{
		bool NeedsPrompting
		{
			get;
		}
		string Description
		{
			get;
		}
		bool Execute();
		bool Reboots
		{
			get;
		}
	}

	public delegate void ApplierEventHandler();

	internal interface IApplier
	{
		bool IsDirty
		{
			get;
		}
		/// <summary>
		/// Test and Apply both hand back tasks left to do after the call; those tasks report
		/// whether they need prompting or reboot.
		/// </summary>
		bool Test(out ICompletionTask[] tasks);
		bool Apply(out ICompletionTask[] tasks);
		void Reset();
	}

	internal interface IApplicable
	{
		IStateApplier StateApplier { get; }
		IAttributesApplier[] AttributesAppliers { get; }
		void OnCompletion(object sender, bool stateApplier, bool attributesApplied);
	}

	internal interface IStateApplier: IApplier
	{
		bool State
		{
			get;
		}
	}

	internal interface IAttributesApplier: IApplier
	{
	}
}
