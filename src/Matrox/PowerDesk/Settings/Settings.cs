/*
 * Persists named settings either as one binary-serialized Hashtable in a file or as values under a
 * registry key, both behind ISettingsReader and ISettingsEditor. Per-user settings live under the
 * current user's registry key, and shared settings live in a file in the common data folder. Each
 * falls back to read-only defaults under the local machine key when a name is missing. The
 * registry store can also key values by an instance object, using numbered descriptor and data
 * pairs. UserSettings and UserSharedSettings hold the single editors and wipe their store when
 * setup raises a flush request count above the one last processed.
 */
namespace Matrox.PowerDesk.Settings
{
	using System;
	using System.Collections;
	using System.IO;
	using Microsoft.Win32;
	using Matrox.PowerDesk;
	using Matrox.PowerDesk.Devices;
	using Matrox.PowerDesk.Win32Wrapper;

	/// <summary>
	/// Reads from a snapshot taken at construction, so later changes others make to the file are
	/// not seen.
	/// </summary>
	public class FileSettingsReader : System.MarshalByRefObject, ISettingsReader
	{
		/// <summary>
		/// Leaves mHash null; a subclass constructor must fill it before any read.
		/// </summary>
		protected FileSettingsReader()
		{
		}

		public FileSettingsReader(string fileName)
		{
			mFileName = fileName;
			// A missing file, or one that fails to deserialize for any reason, yields an empty
			// table rather than an error.
			if (File.Exists(fileName))
			{
				FileStream	f = new FileStream(
					fileName, 
					FileMode.Open, 
					FileAccess.Read,
					FileShare.Read
					);
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter	b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

				// Limits which types the file may name; a rejected type throws inside Deserialize
				// and falls into the empty-table path.
				b.Binder = new StoredTypesBinder();
				try
				{
					mHash = (Hashtable) b.Deserialize(f);
				}
				catch (System.Exception e)
				{
					DiagnosticLog.LogException(e);
					mHash = new Hashtable();
				}
				finally
				{
					f.Close();
				}
			}
			else
			{
				mHash = new Hashtable();
			}
		}

		public virtual object GetSetting(string name)
		{
			// Hashtable returns null for an unknown name, so an absent setting and a stored null
			// look the same.
			return mHash[name];
		}

		public virtual object GetSetting(string name, object defaultValue)
		{
			object	s = GetSetting(name);

			if (s == null)
			{
				s = defaultValue;
			}
			return s;
		}

		/// <summary>
		/// The file store keeps no per-instance values, so the instance is ignored and the plain
		/// name is read.
		/// </summary>
		public virtual object GetSettingEx(string name, object instance)
		{
			return GetSetting(name);
		}

		public virtual object GetSettingEx(string name, object instance, object defaultValue)
		{
			return GetSetting(name, defaultValue);
		}

		/// <summary>
		/// Returns every key that begins with startsWith; an empty prefix returns all keys.
		/// </summary>
		public virtual string[] GetSettingNames(string startsWith)
		{
			System.Collections.ArrayList s = new System.Collections.ArrayList();

			foreach(string key in mHash.Keys)
			{
				if (key.StartsWith(startsWith))
				{
					s.Add(key);
				}
			}
			return (string[]) s.ToArray(typeof(string));
		}

		protected Hashtable		mHash = null;
		protected string		mFileName = null;
	}

	/// <summary>
	/// Edits the same kind of file and writes the whole table back after every change.
	/// </summary>
	public class FileSettingsEditor : FileSettingsReader, ISettingsEditor
	{
		public FileSettingsEditor(string fileName)
		{
			mFileName = fileName;
			if (File.Exists(fileName))
			{
				// This overload opens the file for both read and write access, so the file has to
				// be writable here as well as readable.
				FileStream	f = new FileStream(
					fileName, 
					FileMode.Open
					);
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter	b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

				b.Binder = new StoredTypesBinder();
				try
				{
					mHash = (Hashtable) b.Deserialize(f);
				}
				catch (System.Exception e)
				{
					DiagnosticLog.LogException(e);
					mHash = new Hashtable();
				}
				finally
				{
					f.Close();
				}
			}
			else
			{
				mHash = new Hashtable();
			}
		}

		/// <summary>
		/// Creates the file through Win32Kernel.CreateAccessibleFile when it is absent; if that
		/// fails, the change stays only in memory and no error is raised.
		/// </summary>
		private void Save()
		{
			if ((File.Exists(mFileName) == false) && (!Win32Kernel.CreateAccessibleFile(mFileName)))
			{
				return;
			}
			
			FileStream	f = new FileStream(
				mFileName, 
				FileMode.Open
				);
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter	b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

			try
			{
				b.Serialize(f, mHash);
				f.Flush();
			}
			finally
			{
				f.Close();
			}
		}

		public virtual void SetSetting(string name, object value)
		{
			mHash[name] = value;
			Save();
		}

		public virtual void SetSettingEx(string name, object instance, object value)
		{
			SetSetting(name, value);
		}

		public virtual void DeleteSetting(string name)
		{
			mHash.Remove(name);
			Save();
		}

		public virtual void DeleteSettings(string startsWith)
		{
			// Names are gathered first so the table is not changed while its keys are being
			// enumerated; each delete then saves the file on its own.
			string[]	names = GetSettingNames(startsWith);

			foreach(string name in names)
			{
				DeleteSetting(name);
			}
		}

		public virtual void DeleteAll()
		{
			mHash.Clear();
			Save();
		}
	}

	/// <summary>
	/// Lets a binary formatter build only the library's own types and the plain values that
	/// settings and tasks hold, so that a stored file that others can write names no other type.
	/// </summary>
	internal sealed class StoredTypesBinder : System.Runtime.Serialization.SerializationBinder
	{
		/// <summary>
		/// Strips array, pointer and by-ref wrappers before checking. For example, System.String[]
		/// is judged by System.String and allowed. A type that cannot be loaded leaves element null
		/// and is refused.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type	type = Type.GetType(typeName + ", " + assemblyName, false);
			Type	element = type;

			while ((element != null) && element.HasElementType)
			{
				element = element.GetElementType();
			}
			if ((element == null) || ((element.Assembly != typeof(StoredTypesBinder).Assembly) && !element.IsPrimitive && (Array.IndexOf(sValueTypes, element) == -1)))
			{
				throw new System.Runtime.Serialization.SerializationException("A stored file may not hold the type " + typeName + ".");
			}
			return type;
		}

		private static readonly Type[]	sValueTypes = { typeof(string), typeof(Hashtable), typeof(System.Drawing.Point), typeof(System.Drawing.Size), typeof(System.Drawing.Rectangle) };
	}

	/// <summary>
	/// Opens the subkey afresh on each read and closes it again, so a missing subkey simply reads
	/// as null.
	/// </summary>
	internal class RegistrySettingsReader : System.MarshalByRefObject, ISettingsReader
	{
		public RegistrySettingsReader(RegistryKey baseKey, string subKeyPath)
		{
			mBaseKey = baseKey;
			mSubKeyPath = subKeyPath;
		}

		public virtual object GetSetting(string name)
		{
			RegistryKey	key = mBaseKey.OpenSubKey(mSubKeyPath);
			object	value = null;

			if (key != null)
			{
				value = key.GetValue(name);
				// Values written by RegistrySettingsEditor are always serialized byte arrays and
				// are turned back into objects here; DWORD or string values placed by other means
				// come back unchanged.
				if ((value != null) && (value is byte[]) == true)
				{
					// A type that cannot be loaded reads as null, whereas any other failure leaves
					// the raw byte array as the result.
					try
					{
						MemoryStream	stream = new MemoryStream((byte[]) value);
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter	b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

						value = b.Deserialize(stream);
					}
					catch (TypeLoadException e)
					{
						DiagnosticLog.LogException(e);
						value = null;
					}
					catch (System.Exception e)
					{
						DiagnosticLog.LogException(e);
					}
				}
				key.Close();
			}
			return value;
		}

		public virtual object GetSetting(string name, object defaultValue)
		{
			object	s = GetSetting(name);

			if (s == null)
			{
				s = defaultValue;
			}
			return s;
		}

		/// <summary>
		/// Finds the per-instance value stored under name. Descriptors name.Instance.Descriptor.0,
		/// .1 and so on are read in order until one is missing, and the first whose value Equals
		/// instance selects the matching name.Instance.Data.N. For example, with descriptor 0 = A
		/// and descriptor 1 = B, instance B reads Data.1; a gap at 1 stops the search before 2 is
		/// checked.
		/// </summary>
		public virtual object GetSettingEx(string name, object instance)
		{
			if (instance == null)
			{
				return GetSetting(name);
			}

			object				value = null;
			// The opened key only confirms that the subkey exists. Each lookup goes through the
			// virtual GetSetting, so a subclass's fallback also applies to descriptor and data
			// names.
			RegistryKey	key = mBaseKey.OpenSubKey(mSubKeyPath);

			if (key != null)
			{
				int	index = 0;
				// Loop through all settings with this root name
				for(;;)
				{
					string	descriptorName = name + DescriptorToken + index;
					object	valueToCheck = GetSetting(descriptorName);

					if (valueToCheck == null)
					{
						break;
					}
					if (valueToCheck.Equals(instance))
					{
						value = GetSetting(name + DataToken + index);
						break;
					}
					index++;
				}
				key.Close();
			}
			return value;
		}

		public virtual object GetSettingEx(string name, object instance, object defaultValue)
		{
			object	s = GetSettingEx(name, instance);

			if (s == null)
			{
				s = defaultValue;
			}
			return s;
		}

		/// <summary>
		/// Leaves out descriptor and data names so callers see only base names; DeleteSetting then
		/// removes the instance values together with each base name.
		/// </summary>
		protected virtual string[] GetSettingNames(string startsWith)
		{
			RegistryKey	key = mBaseKey.OpenSubKey(mSubKeyPath);
			ArrayList	names = new ArrayList();

			if (key != null)
			{
				foreach(string name in key.GetValueNames())
				{
					if ((name.StartsWith(startsWith) == true) && (name.IndexOf(DescriptorToken) == -1) && (name.IndexOf(DataToken) == -1))
					{
						names.Add(name);
					}
				}
				key.Close();
			}
			return (string[]) names.ToArray(typeof(string));
		}

		protected RegistryKey		mBaseKey;
		protected string			mSubKeyPath;
		protected const string		DescriptorToken = ".Instance.Descriptor.";
		protected const string		DataToken = ".Instance.Data.";
	}

	internal class RegistrySettingsEditor : RegistrySettingsReader, ISettingsEditor
	{
		public RegistrySettingsEditor(RegistryKey baseKey, string subKeyPath): base(baseKey, subKeyPath)
		{
		}

		/// <summary>
		/// Every value, even a number or a string, is stored as a serialized byte array, so it
		/// reads back as the same type; a value that is not serializable throws and nothing is
		/// written.
		/// </summary>
		public virtual void SetSetting(string name, object value)
		{
			RegistryKey	key = mBaseKey.CreateSubKey(mSubKeyPath);

			if (key != null)
			{
				try
				{
					System.Runtime.Serialization.Formatters.Binary.BinaryFormatter	b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					MemoryStream	stream = new MemoryStream();

					b.Serialize(stream, value);
					key.SetValue(name, stream.GetBuffer());
				}
				finally
				{
					key.Close();
				}
			}
		}

		/// <summary>
		/// Reuses the index whose descriptor equals instance, and otherwise takes one past the
		/// highest index found. For example, with descriptors 0 and 2 present and neither matching,
		/// the new pair is written at 3. A suffix that is not a number makes Convert.ToInt32 throw.
		/// A null instance writes the plain name.
		/// </summary>
		public virtual void SetSettingEx(string name, object instance, object value)
		{
			if (instance == null)
			{
				SetSetting(name, value);
				return;
			}

			RegistryKey			key = mBaseKey.CreateSubKey(mSubKeyPath);

			if (key != null)
			{
				// If instance not found create a new set of values
				int		instanceIndex = 0;

				foreach (string valueName in key.GetValueNames())
				{
					// Look for descriptor values only and deduce last index from there:
					if (valueName.StartsWith(name + DescriptorToken) == true)
					{
						int		valueIndex = Convert.ToInt32(valueName.Substring(name.Length + DescriptorToken.Length));

						if (instance.Equals(GetSetting(name + DescriptorToken + valueIndex)))
						{
							instanceIndex = valueIndex;
							break;
						}
						else if (valueIndex >= instanceIndex)
						{
							instanceIndex = valueIndex + 1;
						}
					}
				}
				SetSetting(name + DescriptorToken + instanceIndex, instance);
				SetSetting(name + DataToken + instanceIndex, value);
				key.Close();
			}
		}

		public virtual void DeleteSetting(string name)
		{
			RegistryKey	key = mBaseKey.OpenSubKey(mSubKeyPath, true);

			if (key != null)
			{
				// The false argument turns a missing value into a no-op; the name list is taken as
				// an array, so deleting inside the loop does not disturb it.
				key.DeleteValue(name, false);
				foreach (string valueName in key.GetValueNames())
				{
					string	descriptorValueName = name + DescriptorToken;
					string	dataValueName = name + DataToken;

					if ((valueName.StartsWith(descriptorValueName) == true) || (valueName.StartsWith(dataValueName) == true))
					{
						key.DeleteValue(valueName, false);
					}
				}
				key.Close();
			}
		}

		public virtual void DeleteSettings(string startsWith)
		{
			string[]	names = GetSettingNames(startsWith);

			foreach(string name in names)
			{
				DeleteSetting(name);
			}
		}

		public virtual void DeleteAll()
		{
			// DeleteSubKeyTree throws when the subkey is absent; that failure, like any other, is
			// only logged.
			try
			{
				mBaseKey.DeleteSubKeyTree(mSubKeyPath);
			}
			catch (System.Exception e)
			{
				DiagnosticLog.LogException(e);
			}
		}
	}

	/// <summary>
	/// Per-user editor whose reads fall back to the local machine defaults key when the current
	/// user has no value.
	/// </summary>
	internal class UserSettingsImpl : RegistrySettingsEditor
	{
		public UserSettingsImpl(): base(Registry.CurrentUser, UserSettingsImpl.SettingsRegLocation)
		{
			mDefaultSettings = new RegistrySettingsReader(Registry.LocalMachine, UserSettingsImpl.DefaultSettingRegLocation);
		}

		public override object GetSetting(string name)
		{
			object		value = null;

			// Any exception from either key is logged, and the read returns null.
			try
			{
				value = base.GetSetting(name);
				if (value == null)
				{
					value = mDefaultSettings.GetSetting(name);
				}
			}
			catch (System.Exception e)
			{
				DiagnosticLog.LogException(e);
			}
			return value;
		}

		public override object GetSetting(string name, object defaultValue)
		{
			object	s = GetSetting(name);

			if (s == null)
			{
				s = defaultValue;
			}
			return s;
		}

		public override object GetSettingEx(string name, object instance)
		{
			// Falls back to the plain name in the defaults, not to a per-instance value.
			object	value = base.GetSettingEx(name, instance);

			if (value == null)
			{
				value = mDefaultSettings.GetSetting(name);
			}
			return value;
		}

		public override object GetSettingEx(string name, object instance, object defaultValue)
		{
			object	s = GetSettingEx(name, instance);

			if (s == null)
			{
				s = defaultValue;
			}
			return s;
		}

		private const string	SettingsRegLocation = @"Software\Matrox\PowerDesk\Version8\CurrentSettings";
		private const string	DefaultSettingRegLocation = @"Software\Matrox\PowerDesk\Version8\DefaultSettings";

		private ISettingsReader	mDefaultSettings = null;
	}

	public class UserSettings
	{
		/// <summary>
		/// Always returns the same editor, built once together with the class.
		/// </summary>
		public static ISettingsEditor GetSettingsEditor()
		{
			return sEditor;
		}

		/// <summary>
		/// Wipes the user's settings when the machine's FlushRequestCount is higher than the stored
		/// FlushProcessedCount, or when no count was stored, and then records the request count.
		/// For example, request 3 against processed 2 clears everything and stores 3, while 3
		/// against 3 does nothing. Both counts are unboxed directly as ints, and a missing
		/// processed count is also looked up in the defaults key.
		/// </summary>
		public static void ProcessSetupFlushRequest()
		{
			ISettingsEditor			editor = GetSettingsEditor();
			RegistryKey				setupKey = Registry.LocalMachine.OpenSubKey(SetupFlushRegLocation);

			if (setupKey != null)
			{
				object	requestCount = setupKey.GetValue("FlushRequestCount");

				if (requestCount != null)
				{
					object	processedCount = editor.GetSetting("FlushProcessedCount");
		
					if ((processedCount == null) || ((int) requestCount > (int) processedCount))
					{
						editor.DeleteAll();
						// Written after the wipe so that DeleteAll does not remove it.
						editor.SetSetting("FlushProcessedCount", requestCount);
					}
				}
				setupKey.Close();
			}
		}

		private const string	SetupFlushRegLocation = @"Software\Matrox\PowerDesk\Version8";
		private static ISettingsEditor	sEditor = new UserSettingsImpl();
	}

	/// <summary>
	/// Shared editor kept in UserSharedSettings.dat in the machine-wide PowerDesk folder, with the
	/// same defaults key for missing names. Only GetSetting(name) is overridden, but the inherited
	/// default-value and instance overloads call it, so they use the fallback as well.
	/// </summary>
	internal class UserSharedSettingsImpl : FileSettingsEditor
	{
		public UserSharedSettingsImpl(): base(UserSharedDirectories.CurrentPowerDesk.FullName + @"\UserSharedSettings.dat")
		{
			mDefaultSettings = new RegistrySettingsReader(Registry.LocalMachine, UserSharedSettingsImpl.DefaultSettingRegLocation);
		}

		public override object GetSetting(string name)
		{
			object		value = base.GetSetting(name);

			if (value == null)
			{
				value = mDefaultSettings.GetSetting(name);
			}
			return value;
		}

		private const string	DefaultSettingRegLocation = @"Software\Matrox\PowerDesk\Version8\DefaultSettings";

		private ISettingsReader	mDefaultSettings = null;
	}

	public class UserSharedSettings
	{
		public static ISettingsEditor GetSettingsEditor()
		{
			return sEditor;
		}

		/// <summary>
		/// Same flush rule as UserSettings, applied to the shared file; DeleteAll here empties the
		/// table and rewrites the file.
		/// </summary>
		public static void ProcessSetupFlushRequest()
		{
			ISettingsEditor			editor = GetSettingsEditor();
			RegistryKey				setupKey = Registry.LocalMachine.OpenSubKey(SetupFlushRegLocation);

			if (setupKey != null)
			{
				object	requestCount = setupKey.GetValue("FlushRequestCount");

				if (requestCount != null)
				{
					object	processedCount = editor.GetSetting("FlushProcessedCount");
		
					if ((processedCount == null) || ((processedCount != null) && ((int) requestCount > (int) processedCount)))
					{
						editor.DeleteAll();
						editor.SetSetting("FlushProcessedCount", requestCount);
					}
				}
				setupKey.Close();
			}
		}

		private const string	SetupFlushRegLocation = @"Software\Matrox\PowerDesk\Version8";
		private static ISettingsEditor	sEditor = new UserSharedSettingsImpl();
	}

	/// <summary>
	/// Registry paths shared across the program; CurrentSettings matches the location
	/// UserSettingsImpl writes to.
	/// </summary>
	public class MatroxKeys
	{
		public const string		CurrentVersion = @"Software\Matrox\PowerDesk\Version8";
		public const string		CurrentSettings = @"Software\Matrox\PowerDesk\Version8\CurrentSettings";
		public const string		SetupTasks = @"Software\Matrox\PowerDesk\Version8\SetupTasks";
		public const string		Paths = @"Software\Matrox\PowerDesk\Version8\CurrentSettings\Paths";
		public const string		ParheliaService = @"SYSTEM\CurrentControlSet\Services\MTXPARH";
		public const string		Coloreal = @"Software\WayTech\Coloreal Matrox";
		public const string		MultiDesk = "MultiDesk";
	}
}
