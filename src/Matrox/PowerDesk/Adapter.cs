/*
 * Groups the desktop's displays by the graphics adapter they belong to. Each Adapter is built from
 * one Display and also stores the DeviceID of the matching adapter-level entry from
 * EnumDisplayDevices, which is used for hashing. Equals runs a chain of registry-based tests:
 * serial number, then class GUID, then a value under VolatileSettings, then a plain comparison of
 * DeviceKey strings. AllAdapters and Displays both rescan Display.AllDisplays and rely on that
 * Equals chain to decide which displays share an adapter. The displays of one adapter are sorted
 * by their registry adapter index.
 */
using System;
using Microsoft.Win32;
using Matrox.PowerDesk.Win32Wrapper;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Represents an hardware device responsible for generation of a graphical signal.
	/// </summary>
	[Serializable]
	public class Adapter
	{
		#region Protected interface
		
		/// <summary>
		/// The display this instance was created from; every equality test and registry lookup
		/// reads its DeviceKey.
		/// </summary>
		protected Display mDisplay; 
		/// <summary>
		/// DeviceID of the first adapter entry whose DeviceName equals the display's Name; stays
		/// null when no entry matches.
		/// </summary>
		protected string mDeviceID;
		#endregion 
       
		#region Public interface

		/// <summary>
		/// Gets all adapters in the desktop.
		/// </summary>
		public static Adapter[] AllAdapters
		{
			get
			{
				// ArrayList.Contains calls the overridden Equals, so all displays sharing an
				// adapter collapse into the first Adapter built for them, in Display.AllDisplays
				// order.
				System.Collections.ArrayList dispList = new System.Collections.ArrayList();
				foreach (Display display in Display.AllDisplays)
				{
					Adapter adapter = Adapter.FromDisplay(display);
					if (!dispList.Contains(adapter))
					{
						dispList.Add(adapter);
					}
				}					
				return (Adapter[])dispList.ToArray(typeof(Adapter));
			}
		}

		/// <summary>
		/// Gets all Matrox adapters in the desktop.
		/// </summary>
		public static Adapter[] AllMatroxAdapters
		{
			get
			{
				System.Collections.ArrayList dispList = new System.Collections.ArrayList();
				foreach (Display display in Display.AllDisplays)
				{
					// Non-Matrox displays are filtered out before any Adapter is built, so their
					// registry tests never run here.
					if (display.IsMatrox)
					{
						Adapter adapter = Adapter.FromDisplay(display);
						if (!dispList.Contains(adapter))
						{
							dispList.Add(adapter);
						}
					}
				}						
				return (Adapter[])dispList.ToArray(typeof(Adapter));
			}
		}

		/// <summary>
		/// Gets an Adapter instance from the given Display object.
		/// </summary>
		/// <param name="display">The Display to use.</param>
		public static Adapter FromDisplay(Display display)
		{
			if (display==null) throw new ArgumentNullException("display");
			// Every call returns a new instance, so callers must compare adapters with Equals, not
			// by reference.
			Adapter adapter = new Adapter(display);
			return adapter;
		}

		protected Adapter(Display display)
		{
			if (display==null) throw new ArgumentNullException("display");
			Win32.DISPLAY_DEVICE ms2 = new Win32.DISPLAY_DEVICE();
			// The Win32 call expects cb to hold the structure size before it fills the structure.
			ms2.cb = System.Runtime.InteropServices.Marshal.SizeOf(ms2);
			// A null device name enumerates adapter-level devices from index 0 upward until the
			// call returns false; the break keeps the first match.
			for (int i = 0;Win32.EnumDisplayDevices(null,i, ref ms2, 0);i++)
			{
				if (ms2.DeviceName==display.Name)
				{
					mDeviceID = ms2.DeviceID;
					break; 
				}
			}
			mDisplay = display; 
		}

		/// <summary>
		/// Determines whether two objects are equal.
		/// </summary>
		/// <param name="src">object to test</param>
		/// <returns>true if src and this are equal, false otherwise.</returns>
		public override bool Equals(object src)
		{
			if (src == null || !(src is Adapter))
			{
				return false;
			}

			Adapter adapter = src as Adapter;
			bool result = false;

			// Each Test method returns true when it reached a verdict, which it writes to result,
			// and false when it is undecided, which hands the decision to the next test. A
			// serial-number verdict therefore overrides any class GUID verdict.
			if (!TestBySerialNumber(adapter, out result))
			{
				if (!TestByClassGUID(adapter, out result))
				{	 
					if (!TestByAccelIndex(adapter, out result))
					{	
						// Reached only when no registry test decided; for example, two displays
						// with identical DeviceKey strings count as one adapter.
						result = mDisplay.DeviceKey == adapter.mDisplay.DeviceKey;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>The hash code for this instance.</returns>
		public override int GetHashCode()
		{			
			return mDeviceID.GetHashCode() ;
		}
		/// <summary>
		/// Gets a flag indicating if the adapter is attached to the desktop.
		/// </summary>
		public bool AttachedToDesktop
		{
			get
			{					
				// Uses Displays, so each read rescans every desktop display and runs Equals
				// against each one.
				foreach (Display disp in this.Displays)
				{
					if (disp.AttachedToDesktop)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets an AttachedAdapter instance from this instance.
		/// </summary>
		public AttachedAdapter AttachedAdapter
		{
			get
			{
				// The attached check runs first so that an unattached adapter fails with a clear
				// message before the loop.
				if (!this.AttachedToDesktop)
				{
					throw new System.InvalidOperationException("Adapter not attached to desktop");
				}				
				foreach (Display disp in this.Displays)
				{
					if (disp.AttachedToDesktop)
					{
						// Only the first attached display in adapter-index order is used to build
						// the result.
						return AttachedAdapter.FromDisplay(disp.AttachedDisplay);
					}
				}		

				throw new System.InvalidOperationException("This adapter does not contains attached displays");
			}
		}

		/// <summary>
		/// Gets a value indicating if it is a matrox adapter.
		/// </summary>
		public bool Matrox
		{
			get{ return mDisplay.IsMatrox; }
		}

		/// <summary>
		/// Gets an array of all displays of this adapter.
		/// </summary>
		public Display[] Displays
		{
			get
			{				
				System.Collections.ArrayList dispList = new System.Collections.ArrayList();								
				// Loop at all displays in the desktop
				foreach(Display display in Display.AllDisplays)
				{
					// Keeps the displays whose own adapter is equal to this one under the Equals
					// chain.
					if (this.Equals(display.Adapter))
					{
						// Add the display to the list
						dispList.Add(display);
					}						
				} // foreach Display

				// Set the return value to an array of displays
				Display[] disps = (Display[])dispList.ToArray(typeof(Display));

				// With more than 1 display, order them by adapter index
				if (dispList.Count>1)
				{												
					// Sorts by HardwareInformation.AdapterIndex. Displays whose key or value is
					// missing compare as equal, so their relative order is not fixed.
					RegistryHardwareInformationUsedOrdering comparer = new RegistryHardwareInformationUsedOrdering();
					Array.Sort(disps, comparer);
				}
				
				return disps;												
			}
		}
		#endregion

		#region Privates

		/// <summary>
		/// Takes the second-to-last backslash-separated segment of mDisplay.DeviceKey. For example,
		/// "A\B\C" yields "B". Keys with fewer than three segments throw.
		/// </summary>
		protected string GetAdapterUniqueIdentifier(Display display)
		{			
			string s = mDisplay.DeviceKey;
			string[] strarr= s.Split('\\');		
			if (strarr.Length<=2)												
			{
				throw new System.ApplicationException("Unable to uniquely identify the display adapter.");
			}

			return 	strarr[strarr.Length-2];		
		}

		#endregion
		
		#region TestBySerialNumber

		private bool TestBySerialNumber(Adapter adapter, out bool result)
		{
			RegistryKey key = null;
			RegistryKey keyDisplay = null;
			bool done = false;
			result = false;

			try
			{					
				// The DeviceKey is cut at the first "System" to get a path under HKLM. A key
				// without "System" makes IndexOf return -1, and Substring then throws out of
				// Equals.
				string deviceKeyConfAdapter = adapter.mDisplay.DeviceKey.Substring(adapter.mDisplay.DeviceKey.IndexOf("System"));

				string deviceKeyConfDisplay = mDisplay.DeviceKey.Substring(mDisplay.DeviceKey.IndexOf("System"));

				key = Registry.LocalMachine.OpenSubKey(deviceKeyConfAdapter);
				keyDisplay = Registry.LocalMachine.OpenSubKey(deviceKeyConfDisplay);

				// If either registry key is missing, the method returns undecided (false) so the
				// class GUID test runs.
				if (key != null && keyDisplay != null)
				{
					byte[] valueKeyAdapter = (byte[]) key.GetValue("HardwareInformation.SerialNumber");
					byte[] valueKeyDisplay = (byte[]) keyDisplay.GetValue("HardwareInformation.SerialNumber");	
					
					if (valueKeyAdapter != null && valueKeyDisplay != null)
					{
						// Each value is copied into a buffer two bytes longer with trailing zeros
						// before string conversion. For example, a 10-byte value becomes 12 bytes
						// ending in 0,0.
						byte[] valueKeyAdapterPadded = new byte[valueKeyAdapter.Length + 2];
						byte[] valueKeyDisplayPadded = new byte[valueKeyDisplay.Length + 2];

						System.Array.Copy(valueKeyAdapter, 0, valueKeyAdapterPadded, 0, valueKeyAdapter.Length);
						System.Array.Copy(valueKeyDisplay, 0, valueKeyDisplayPadded, 0, valueKeyDisplay.Length);

						valueKeyAdapterPadded[valueKeyAdapterPadded.Length - 1] = 0;
						valueKeyAdapterPadded[valueKeyAdapterPadded.Length - 2] = 0;

						valueKeyDisplayPadded[valueKeyDisplayPadded.Length - 1] = 0;
						valueKeyDisplayPadded[valueKeyDisplayPadded.Length - 2] = 0;


						result = Conversions.BytesToString(valueKeyAdapterPadded) == Conversions.BytesToString(valueKeyDisplayPadded);

						done = true;
					}
					else if (valueKeyAdapter != null && valueKeyDisplay == null)
					{
						result = false;
						done = true;
					}
					else if (valueKeyAdapter == null && valueKeyDisplay != null)
					{
						result = false;
						done = true;
					}		
				}		
			}
			finally
			{
				// The finally block closes whichever keys were opened, even when Substring or the
				// byte[] cast throws.
				if (key != null) key.Close();
				if (keyDisplay != null) keyDisplay.Close();
			}

			return done;
		}
		#endregion

		#region TestByClassGUID

		private bool TestByClassGUID(Adapter adapter, out bool result)
		{
			// FIND CLASS GUID OF 'this'			
			int StartIdx = mDisplay.DeviceKey.IndexOf('{');
			int EndIdx = mDisplay.DeviceKey.IndexOf('}');

			string classGuid;
			if ( StartIdx != -1 && EndIdx != -1 && StartIdx < EndIdx )
			{
				// Takes the first "{...}" span including the braces. For example, "a\{x}\0001"
				// gives "{x}". The span is then compared with case-sensitive string equality.
				classGuid = mDisplay.DeviceKey.Substring(StartIdx, EndIdx - StartIdx + 1);
			}
			else
			{
				// Without a GUID on this side the test lets the next test decide only when the
				// other side has none either; otherwise it is decided and unequal, as below.
				result = false;
				StartIdx = adapter.mDisplay.DeviceKey.IndexOf('{');
				// Returns true (decided unequal) when the other key has a brace span, and false
				// (undecided) when neither side has one.
				return StartIdx != -1 && StartIdx < adapter.mDisplay.DeviceKey.IndexOf('}');
			}


			// FIND CLASS GUID OF 'adapter'
			StartIdx = adapter.mDisplay.DeviceKey.IndexOf('{');
			EndIdx = adapter.mDisplay.DeviceKey.IndexOf('}');

			string adapterClassGuid;
			if ( StartIdx != -1 && EndIdx != -1 && StartIdx < EndIdx )
			{
				adapterClassGuid = adapter.mDisplay.DeviceKey.Substring(StartIdx, EndIdx - StartIdx + 1);
			}
			else
			{
				result = false;
				// This side has a GUID but the other does not, so the adapters are decided
				// unequal.
				return true;
			}


			// DONE
			result = classGuid == adapterClassGuid;


			return true;
		}

		#endregion

		#region TestByAccelIndex

		/// <summary>
		/// Compares the segment between the second and third '#' of the first value under each
		/// key's VolatileSettings subkey. Missing data on exactly one side decides unequal, while
		/// missing data on both sides leaves the result undecided.
		/// </summary>
		private bool TestByAccelIndex(Adapter adapter, out bool result)
		{
			// RETURN VALUE
			bool done = false;

			// REGISTRY KEYS FOR Adapter
			RegistryKey key = null;
			RegistryKey subKey = null;

			// REGISTRY KEYS FOR 'this'
			RegistryKey keyDisplay = null;
			RegistryKey subKeyDisplay = null;

			result = false;

			try
			{					
				string deviceKeyConfAdapter = adapter.mDisplay.DeviceKey.Substring(adapter.mDisplay.DeviceKey.IndexOf("System"));
				string deviceKeyConfDisplay = mDisplay.DeviceKey.Substring(mDisplay.DeviceKey.IndexOf("System"));

				key = Registry.LocalMachine.OpenSubKey(deviceKeyConfAdapter);
				keyDisplay = Registry.LocalMachine.OpenSubKey(deviceKeyConfDisplay);

				if (key != null && keyDisplay != null)
				{
					// VolatileSettings is opened only after both parent keys exist.
					subKey = key.OpenSubKey("VolatileSettings");
					subKeyDisplay = keyDisplay.OpenSubKey("VolatileSettings");

					if (subKey != null && subKeyDisplay != null)
					{
						string[] valueNames = subKey.GetValueNames();
						string[] valueNamesDisplay = subKeyDisplay.GetValueNames();

						// Only the first value under VolatileSettings is read; a subkey with no
						// values reads as a missing value.
						string valueName = valueNames.Length > 0 ? valueNames[0] : null;
						string valueNameDisplay = valueNamesDisplay.Length > 0 ? valueNamesDisplay[0] : null;

						// A null name makes RegistryKey.GetValue read the key's default value.
						byte[] valueKeyAdapter = (byte[]) subKey.GetValue(valueName);
						byte[] valueKeyDisplay = (byte[]) subKeyDisplay.GetValue(valueNameDisplay);	
					
						if (valueKeyAdapter != null && valueKeyDisplay != null)
						{
							byte[] valueKeyAdapterPadded = new byte[valueKeyAdapter.Length + 2];
							byte[] valueKeyDisplayPadded = new byte[valueKeyDisplay.Length + 2];

							System.Array.Copy(valueKeyAdapter, 0, valueKeyAdapterPadded, 0, valueKeyAdapter.Length);
							System.Array.Copy(valueKeyDisplay, 0, valueKeyDisplayPadded, 0, valueKeyDisplay.Length);

							valueKeyAdapterPadded[valueKeyAdapterPadded.Length - 1] = 0;
							valueKeyAdapterPadded[valueKeyAdapterPadded.Length - 2] = 0;

							valueKeyDisplayPadded[valueKeyDisplayPadded.Length - 1] = 0;
							valueKeyDisplayPadded[valueKeyDisplayPadded.Length - 2] = 0;


							string strKeyAdapter			= Conversions.BytesToString(valueKeyAdapterPadded);
							string strKeyDisplay			= Conversions.BytesToString(valueKeyDisplayPadded);

							// For example, "a#b#c#d" gives a second '#' at index 3 and a third at
							// 5, so the Substring below yields "#c#", with both '#' included.
							int _2nd_SharpOnAdapter			= strKeyAdapter.IndexOf('#', strKeyAdapter.IndexOf('#') + 1);		
							int _3rd_SharpOnAdapter			= strKeyAdapter.IndexOf('#',  _2nd_SharpOnAdapter + 1);

							int _2nd_SharpOnDisplay			= strKeyDisplay.IndexOf('#', strKeyDisplay.IndexOf('#') + 1);
							int _3rd_SharpOnDisplay			= strKeyDisplay.IndexOf('#',  _2nd_SharpOnDisplay + 1);

							bool found_2nd_3rd_SharpOnAdapter	= _2nd_SharpOnAdapter != -1 && _3rd_SharpOnAdapter != -1 && _2nd_SharpOnAdapter < _3rd_SharpOnAdapter; 
							bool found_2nd_3rd_SharpOnDisplay	= _2nd_SharpOnDisplay != -1 && _3rd_SharpOnDisplay != -1 && _2nd_SharpOnDisplay < _3rd_SharpOnDisplay; 

							// Both strings must contain the segment for a real comparison. If only
							// one does, the adapters are unequal; if neither does, the method
							// falls through undecided.
							if (found_2nd_3rd_SharpOnAdapter && found_2nd_3rd_SharpOnDisplay == true)
							{
								strKeyDisplay = strKeyDisplay.Substring(_2nd_SharpOnDisplay, _3rd_SharpOnDisplay - _2nd_SharpOnDisplay + 1);
								strKeyAdapter = strKeyAdapter.Substring(_2nd_SharpOnAdapter, _3rd_SharpOnAdapter - _2nd_SharpOnAdapter + 1);

								result = strKeyDisplay == strKeyAdapter;
								done = true;
							} 
							else if (found_2nd_3rd_SharpOnAdapter || found_2nd_3rd_SharpOnDisplay) 
							{
								result = false;
								done = true;
							}
						}
						else if (valueKeyAdapter != null && valueKeyDisplay == null)
						{
							result = false;
							done = true;
						}
						else if (valueKeyAdapter == null && valueKeyDisplay != null)
						{
							result = false;
							done = true;
						}		
					}
					else if (subKey != null && subKeyDisplay == null) 
					{
						result = false;
						done = true;
					} 
					else if (subKey == null && subKeyDisplay != null)
					{
						result = false;
						done = true;
					}
				}		
			}
			finally
			{
				// The subkeys and their parents are closed independently, so any subset opened
				// before an exception is released.
				if (key != null) key.Close();
				if (subKeyDisplay != null) subKeyDisplay.Close();
				if (keyDisplay != null) keyDisplay.Close();
				if (subKey != null) subKey.Close();
			}

			return done;
		}
		#endregion

	    #region 'RegistryHardwareInformationUsedOrdering' class

		/// <summary>
		/// Orders Display objects by the integer in HardwareInformation.AdapterIndex, read from the
		/// HKLM path derived from each DeviceKey.
		/// </summary>
		private class RegistryHardwareInformationUsedOrdering:System.Collections.IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				// CREATE HKLM KEY PATH USING 'deviceKey'
				string hardwareInformationUsedKey = ((Display)x).DeviceKey.Substring(((Display)x).DeviceKey.IndexOf("System"));
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(hardwareInformationUsedKey);

				string hardwareInformationUsedKey2 = ((Display)y).DeviceKey.Substring(((Display)y).DeviceKey.IndexOf("System"));
				Microsoft.Win32.RegistryKey key2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(hardwareInformationUsedKey2);

				// Stays 0, meaning equal, when either key or either value is missing.
				int order = 0;
				if (key != null && key2 != null)
				{
					byte[] val = (byte[]) key.GetValue("HardwareInformation.AdapterIndex");
					byte[] val2 = (byte[]) key2.GetValue("HardwareInformation.AdapterIndex");

					if (val != null && val2 != null)
					{						
						// For example, indexes 1 and 2 give -1, so the display with index 1 sorts
						// first.
						order = Conversions.BytesToInt32(val).CompareTo(Conversions.BytesToInt32(val2));
					}
				}

				if (key != null) key.Close();
				if (key2 != null) key2.Close();
				return order;
			}

			#endregion

		}
		#endregion

	}
}
