using System;
using System.Collections;

using Matrox.PowerDesk.Escapes;
using NStr = Matrox.PowerDesk.Localization.NativeStrings;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// The AttachedAdapter class represents a single logical adapter (video card).
	/// </summary>
	[Serializable]
	public class AttachedAdapter : Adapter
	{
		#region CONSTANTS & STATIC FIELDS

		private static Hashtable sBoardInfoTable = new Hashtable(10);

		#endregion CONSTANTS & STATIC FIELDS

		#region ENUMS/PRIVATE TYPES

		/// <summary>
		/// Memory Types.
		/// </summary>
		public enum MemoryType
		{
			WRAM			= 1,
			SDRAM			= 2,
			SGRAM_SSTL_8Mb		= 3,
			SGRAM_SSTL_16Mb		= 4,
			SGRAM_LVTTL_8Mb		= 5,
			SGRAM_LVTTL_16Mb	= 6,
			SGRAM_32Mb		= 7,
			SGRAM			= 8,
			SDRAM_DDR		= 9,
			SGRAM_DDR		= 10,
			FCRAM			= 11,
			FCRAM_DDR		= 12
		}

		/// <summary>
		/// Board's TV output mode.
		/// </summary>
		public enum BiosTVOutput
		{
			NoTV		= 1,	// Board does not support TV ouput. 
			NTSC		= 2,  // Board support NTSC.
			PAL			= 3, // Board support PAL.
		}

		/// <summary>
		/// Which is the TV output connetor format.
		/// </summary>
		public enum BiosTVCableType
		{
			CompositeSVHS	= 1,
			ScartRGB		= 2,
			ScartComposite	= 3,
		}

		#endregion ENUMS/PRIVATE TYPES

		#region FIELDS & PROPERTIES

		private AttachedDisplay	mDisplay = null;
		private BoardInfo		mBoardInfo = null;			// Lazy init, access via BoardInfo
		private DriverInfo		mDriverInfo = null;			// Lazy init, access via DriverInfo
		private DriverNames		mDriverNames = null;		// Lazy init, access via DriverNames

		/// <summary>
		/// Convenience method to retreive the AttachedAdapter given an AttachedDisplay.
		/// </summary>
		/// <param name="display">An AttachedDisplay from which to find the adapter.</param>
		/// <returns>An AttachedAdapter</returns>
		/// <exception cref="ArgumentNullException">Thrown if display is null.</exception>
		public static AttachedAdapter FromDisplay(AttachedDisplay display)
		{
			// The adapter is addressed through this display's name for all of its later queries,
			// so it must not be null.
			if(display == null)
			{
				throw new ArgumentNullException("display");
			}

			AttachedAdapter adapter = new AttachedAdapter(display);
			
			return adapter;
		}
		/// <summary>
		/// Returns all adapters attached to the desktop (which are also the only ones on the system).
		/// </summary>
		public static AttachedAdapter[] AllAttachedAdapters
		{
			get
			{
				AttachedDisplay[] allDisplays = AttachedDisplay.AllAttachedDisplays;

				ArrayList list = new ArrayList();

				foreach(AttachedDisplay display in allDisplays)
				{
					AttachedAdapter adapter = AttachedAdapter.FromDisplay(display);
					// Contains compares adapters with Equals, so adapters sharing a display
					// collapse to one entry only if Equals matches them. The first display's
					// adapter wins and keeps its position in display order.
					if(!list.Contains(adapter))
					{
						list.Add(adapter);
					}
				}

				return (AttachedAdapter[])list.ToArray(typeof(AttachedAdapter));
			}
		}
		/// <summary>
		/// Returns all PowerDesk Adapters attached to the desktop
		/// </summary>
		public static AttachedAdapter[] AllPowerDeskCompatibleAttachedAdapters
		{
			get
			{
				ArrayList list = new ArrayList();

				AttachedAdapter[] adapters = AttachedAdapter.AllAttachedAdapters;

				foreach(AttachedAdapter aadapter in adapters)
				{
					if(aadapter.PowerDeskCompatible)
					{
						list.Add(aadapter);
					}
				}

				return (AttachedAdapter[])list.ToArray(typeof(AttachedAdapter));
			}
		}
		/// <summary>
		/// Gets a collection of Outputs thise adapter has.
		/// </summary>
		private Output[] mOutputs = null;
		public Output[] Outputs
		{
			get
			{
				// The outputs are built once from OutputCount and cached, so later changes to the
				// board data do not show here.
				if(mOutputs != null) 
				{
					return mOutputs;
				}

				ArrayList list = new ArrayList();
				for(int i = 0; i<this.BoardInfo.OutputCount; i++) 
				{
					list.Add(Output.FromAdapter(this, i));
				}
					
				mOutputs = (Output[])list.ToArray(typeof(Output));

				return mOutputs;
			}
		}
		/// <summary>
		/// Gets a collection of displays attached to this adapter.
		/// </summary>
		public AttachedDisplay[] AttachedDisplays
		{
			get
			{
				AttachedDisplay[] allDisplays = AttachedDisplay.AllAttachedDisplays;

				ArrayList list = new ArrayList();

				foreach(AttachedDisplay display in allDisplays)
				{
					// Relies on Equals between adapters, since each display yields a new
					// AttachedAdapter instance.
					if(display.AttachedAdapter.Equals(this))
					{
						list.Add(display);
					}
				}

				return (AttachedDisplay[])list.ToArray(typeof(AttachedDisplay));
			}
		}
		/// <summary>
		/// Gets a collction of outputs on this adapter which are attached to the
		/// desktop.
		/// </summary>
		public AttachedOutput[] AttachedOutputs
		{
			get
			{
				ArrayList list = new ArrayList();

				foreach(Output output in Outputs)
				{
					// Both checks must pass before AttachedOutput is read. Outputs that fail
					// either check are left out rather than returned as null.
					if(output.IsUsable && output.AttachedToDesktop)
					{
						list.Add(output.AttachedOutput);
					}
				}

				return (AttachedOutput[])list.ToArray(typeof(AttachedOutput));
			}
		}
		/// <summary>
		/// Gets the display used to address this adapter.
		/// </summary>
		public AttachedDisplay SafeDisplay
		{
			get { return mDisplay; }
		}
		/// <summary>
		/// Returns the Bios properites.
		/// </summary>
		public BiosInfo Bios
		{
			// Each read builds a new BiosInfo, which queries the display again. Keep the returned
			// object when reading several properties.
			get { return new BiosInfo(this); }
		}
		/// <summary>
		/// Returns the Memory properites. 
		/// </summary>
		public MemoryInfo Memory
		{
			// Each read builds a new MemoryInfo and queries the display again.
			get { return new MemoryInfo(this); }
		}
		/// <summary> 
		/// Gets a friendly description of the adapter for us to display to the
		/// user, such as "Matrox Millennium G400 Max".
		/// </summary>
		public string Description 
		{
			get 
			{
				string result = "";

				// Any AdapterType without a case here, Unknown included, is shown as "Non-Matrox".
				switch (AdapterType)
				{
					case AdapterType.G100_Generic:			result = "Matrox G100";				break;
					case AdapterType.G100_Marvel:			result = "Matrox Marvel G100";		break;
					case AdapterType.G100_MMS:				result = "Matrox G100 MMS";			break;
					case AdapterType.G100_Mystique:			result = "Matrox Mystique G100";	break;
					case AdapterType.G100_Productiva:		result = "Matrox Productiva G100";	break;
					case AdapterType.G200_Generic:			result = "Matrox G200";				break;
					case AdapterType.G200_Marvel:			result = "Matrox Marvel G200";		break;
					case AdapterType.G200_Marvel_tv:		result = "Matrox Marvel G200 TV";	break;
					case AdapterType.G200_Millennium:		result = "Matrox Millennium G200";	break;
					case AdapterType.G200_MMS:				result = "Matrox G200 MMS";			break;
					case AdapterType.G200_Mystique:			result = "Matrox Mystique G200";	break;
					case AdapterType.G200_MystiqueVideo:	result = "Matrox Mystique G200 Video";	break;
					case AdapterType.G250_Millennium:		result = "Matrox Millennium G200";	break;
					case AdapterType.G400_CoronaII:			result = "Matrox Corona II";		break;
					case AdapterType.G400_Generic:			result = "Matrox G400";				break;
					case AdapterType.G400_Marvel:			result = "Matrox Marvel G400";		break;
					case AdapterType.G400_Millennium:		result = "Matrox Millennium G400";	break;
					case AdapterType.G400_MillenniumMax:	result = "Matrox Millennium G400 Max";	break;
					case AdapterType.G450:					result = "Matrox G450";				break;
					case AdapterType.G550:					result = "Matrox G550";				break;
					case AdapterType.MillenniumI:			result = "Matrox Millennium I";		break;
					case AdapterType.MillenniumII:			result = "Matrox Millennium II";	break;
					case AdapterType.Mystique:				result = "Matrox Mystique";			break;
					case AdapterType.Parhelia:				result = "Matrox Parhelia";			break;
					default:								result = "Non-Matrox";				break;					
				}
				return result;
			}
		}
		/// <summary>
		/// Gets the adapter type, such _Millennium.
		/// </summary>
		public AdapterType AdapterType 
		{
			get 
			{
				// From engineID:
				switch (this.BoardInfo.EngineID)
				{
					case 0x102B051E: 
						return AdapterType.Mystique;
					case 0x102B2527:
						return AdapterType.G550;
					case 0x102B0521:
						// Only bits 5 to 7 of the product ID choose the model here; for example, a
						// product ID of 0x6A masks to 0x60 and gives G200_Millennium. A product ID
						// whose masked value is not listed falls out of both switches to Unknown.
						switch (this.BoardInfo.ProductID & 0xE0)	// From productID:
						{
							case 0x00: return AdapterType.G200_Generic;
							case 0x40: return AdapterType.G200_Mystique;
							case 0x60: return AdapterType.G200_Millennium;
							case 0xA0: return AdapterType.G200_MMS;
							// Masked value 0x80 covers two boards. Bit value 2 of the combined
							// on-board and add-on feature masks decides between them, the same bit
							// that Features reports as TVTuner.
							case 0x80: 								// This case is special since two adapters can result
								// The product ID address the case where the user has a Marvel TV.
								if(((BoardInfo.OnBoardFeatures | BoardInfo.AddOnFeatures)
									&  2) != 0) 
								{
									return AdapterType.G200_Marvel_tv;
								} 
								else 
								{
									return AdapterType.G200_Marvel;
								}
								
							case 0xC0:
								// Bits 8 to 11 of the product ID pick the model within this group.
								// Any other value there gives Unknown.
								switch (this.BoardInfo.ProductID & 0xF00)	// From subsystemID:
								{
									case 0x800: return AdapterType.G200_MystiqueVideo;
									case 0x900: return AdapterType.G250_Millennium;
								} break;
						} break;
					case 0x102B0520: 
						// For this engine ID, every masked product ID other than 0x60 and 0x80
						// gives G200_Generic, so the result is never Unknown.
						switch (this.BoardInfo.ProductID & 0xE0)	// From productID:
						{
							case 0x60: return AdapterType.G200_Millennium;
							case 0x80: 
							{
								if (((BoardInfo.OnBoardFeatures | BoardInfo.AddOnFeatures) & 2) != 0)
									return AdapterType.G200_Marvel_tv;
								else
									return AdapterType.G200_Marvel;
							}
							default:
								return AdapterType.G200_Generic;
						}
					case 0x102B051A: return AdapterType.Mystique;
					case 0x102B051B:
					case 0x102B051F: return AdapterType.MillenniumII;
					case 0x102B0527: return AdapterType.Parhelia;
					case 0x102B0519: return AdapterType.MillenniumI;
					case 0x102B0525:
					{
						// Corona is identified by its product id; the other
						// boards are told apart by the 0xF00 bits of the product id.
						if(BoardInfo.ProductID == 0x1e)
						{
							return AdapterType.G400_CoronaII;
						}
						else if(BoardInfo.ChipRevision < 0x80)
						{
							switch (this.BoardInfo.ProductID & 0xF00)	// From subsystemID:
							{
								case 0x300: return AdapterType.G400_Millennium;
								case 0x700: return AdapterType.G400_MillenniumMax;
								case 0x400: return AdapterType.G400_Marvel;
								default: return AdapterType.G400_Generic;
							}
						} 
						else 
						{
							return AdapterType.G450;
						}
					}
					case 0x102B1000:
					case 0x102B1001: 
						// The 0xF0 mask keeps bit 4, which marks the MMS board (0x10). Other
						// masked values give Unknown.
						switch (this.BoardInfo.ProductID & 0xF0)	// From productID:
						{
							case 0x00: return AdapterType.G100_Generic;
							case 0x20: return AdapterType.G100_Productiva;
							case 0x40: return AdapterType.G100_Mystique;
							case 0x80: return AdapterType.G100_Marvel;
							case 0x10: return AdapterType.G100_MMS;
						} break;
				}
				
				return AdapterType.Unknown;
			}
		}
		/// <summary>
		/// Gets the adapter family, such Mystique, G200, G400...
		/// </summary>
		public AdapterFamily AdapterFamily
		{
			get
			{
				// The family depends only on the engine ID. An unlisted ID gives Unknown, the same
				// as in AdapterType.
				switch (BoardInfo.EngineID)
				{
					case 0x102B051A:
					case 0x102B051E:
						return AdapterFamily.Mystique;
					case 0x102B0525: 
					case 0x102B2527: 
						return AdapterFamily.G400;
					case 0x102B0520:
					case 0x102B0521:
						return AdapterFamily.G200;
					case 0x102B051B:
					case 0x102B051F:
						return AdapterFamily.MillenniumII;
					case 0x102B0527:
						return AdapterFamily.Parhelia;
					case 0x102B0519:
						return AdapterFamily.Millennium;
					case 0x102B1000:
					case 0x102B1001:
						return AdapterFamily.G100;
				}
				return AdapterFamily.Unknown;
			}
		}
		/// <summary>
		/// Gets the serial number, or "Generic.Unknown" if not filled in.
		/// </summary>
		public string SerialNumber
		{
			get 
			{
				// An empty string from the board data is replaced by the localized "unknown" text.
				return (BoardInfo.SerialNumber.Length) > 0 ?
					BoardInfo.SerialNumber : NStr.GetString("Generic.Unknown");
			}
		}
		/// <summary>
		/// Gets the device identifier.  This is the PCI device ID number that is assigned
		/// by the hardware.
		/// </summary>
		public int DeviceId
		{
			get { return BoardInfo.DeviceNumber; }
		}
		/// <summary>
		/// Gets the sub-system identifier.
		/// </summary>
		public int SubSysId
		{
			get { return BoardInfo.SubsysID; }
		}
		/// <summary>
		/// Gets the product identifier.
		/// </summary>
		public int ProductId
		{
			get { return BoardInfo.ProductID; }
		}
		/// <summary>
		/// Gets the count of video outputs.
		/// </summary>
		public int OutputCount
		{
			get { return BoardInfo.OutputCount; }
		}
		/// <summary>
		/// Gets the version of the PowerDesk software.
		/// </summary>
		public string PackageVersion 
		{
			get 
			{
				return (DriverInfo.PackageVersion.Length > 0) ?
					DriverInfo.PackageVersion : NStr.GetString("Generic.Unknown");
			}
		}
		/// <summary>
		/// Determines if this adapter supports the PowerDesk protocols.
		/// </summary>
		public bool PowerDeskCompatible 
		{
			get 
			{
				// Any exception from the version query, including one caused by a null display, is
				// swallowed and read as not compatible.
				try 
				{
					QueryVersion query = new QueryVersion(mDisplay.Name);
					return query.Supported;
				}
				catch (Exception) 
				{
				}
				return false;
			}
		}
		/// <summary>
		/// Gets the file names for the dispaly driver being used.
		/// </summary>
		public string DisplayDriverFileName
		{
			get 
			{
				return (DriverNames.DisplayDriver.Length > 0) ?
					DriverNames.DisplayDriver : NStr.GetString("Generic.Unknown");
			}
		}
		/// <summary>
		/// Gets the file name for the kernel driver being used.
		/// </summary>
		public string KernelDriverFileName
		{
			get 
			{
				return (DriverNames.DisplayKernel.Length > 0) ?
					DriverNames.DisplayKernel : NStr.GetString("Generic.Unknown");
			}
		}
		/// <summary>
		/// Gets the file name for the DirectX driver being used.
		/// </summary>
		public string DirectXDriverFileName
		{
			get 
			{
				return (DriverNames.DirectXDriver.Length > 0) ?
					DriverNames.DirectXDriver : NStr.GetString("Generic.Unknown");
			}
		}
		/// <summary>
		/// Get features installed on the board.
		/// </summary>
		public AdapterFeature[] OnBoardFeatures 
		{
			get { return Features(BoardInfo.OnBoardFeatures); }
		}
		/// <summary>
		/// Get add on features.
		/// </summary>
		public AdapterFeature[] AddOnFeatures 
		{
			get { return Features(BoardInfo.AddOnFeatures); }
		}

		private AdapterFeature[] Features(int bitmask) 
		{
			ArrayList arrayList = new ArrayList();

			// Bit 4 is DualHead, bit 1 is PanelLink and bit 2 is TVTuner. The result follows that
			// order; for example, a mask of 7 gives DualHead, PanelLink and TVTuner. A mask of 0
			// gives an empty array.
			if ((bitmask & 4) == 4) 
			arrayList.Add(AdapterFeature.DualHead);
			if ((bitmask & 1) == 1)
				arrayList.Add(AdapterFeature.PanelLink);
			if ((bitmask & 2) == 2)
				arrayList.Add(AdapterFeature.TVTuner);

			AdapterFeature[] result = new AdapterFeature[arrayList.Count];
			for (int i=0; i<arrayList.Count; i++) 
			{
				result[i]=(AdapterFeature)arrayList[i];
			}
			return result;
		}
		
		#endregion FIELDS & PROPERTIES

		#region METHODS

		/// <summary>
		/// The display is kept because every BoardInfo, DriverInfo, DriverNames, BIOS and memory
		/// query uses its name.
		/// </summary>
		protected AttachedAdapter(AttachedDisplay display) : base(display) 
		{
			mDisplay = display;
		}
		
		#endregion METHODS

		#region Property Methods

		private BoardInfo BoardInfo
		{
			get 
			{
				if(mBoardInfo == null)
				{
					// BoardInfo is shared per display name in a static table for the life of the
					// process. The first adapter built for a name fills the entry, and later
					// adapters reuse it, so board data read once is not read again. The table has
					// no locking.
					if(sBoardInfoTable.ContainsKey(mDisplay.Name))
					{
						this.mBoardInfo = (BoardInfo)sBoardInfoTable[mDisplay.Name];
					}
					else
					{
						this.mBoardInfo = new BoardInfo(mDisplay.Name);
						sBoardInfoTable[mDisplay.Name] = this.mBoardInfo;
					}
				}
				return mBoardInfo;
			}
		}
		
		private DriverInfo DriverInfo
		{
			get 
			{
				// Created on first use and then kept for the life of this adapter. Unlike
				// BoardInfo, it is not shared between adapters.
				if (mDriverInfo == null) 
				{
					this.mDriverInfo = new DriverInfo(mDisplay.Name);
				}
				return mDriverInfo;
			}
		}
		
		private DriverNames DriverNames 
		{
			get 
			{
				// Created on first use and then kept for the life of this adapter.
				if(mDriverNames == null) 
				{
					this.mDriverNames = new DriverNames(mDisplay.Name);
				}
				return mDriverNames;
			}
		}
		
		#endregion Property Methods

		#region Nested Classes

		/// <summary>
		/// Representes the Bios information.  Included to make it easier for
		/// UI clients to get properties (acts as a decorator pattern)
		/// </summary>
		[Serializable]
		public class BiosInfo 
		{
			private AttachedAdapter		mAdapter;
			private Escapes.BiosInfo	mBiosInfo;

			public BiosInfo(AttachedAdapter adapter) 
			{
				if (adapter == null) 
				{
					throw new ArgumentNullException("adapter");
				}
				mAdapter = adapter;
				// The BIOS data is read once, when this object is built. Its properties then
				// reflect that one read.
				mBiosInfo = new Escapes.BiosInfo(mAdapter.SafeDisplay.Name);
			}
			public string Version 
			{
				get 
				{
					return mBiosInfo.Version.Length > 0 ?
						mBiosInfo.Version : NStr.GetString("Generic.Unknown");
				}
			}
			public bool SyncOnGreen
			{
				get { return ((mBiosInfo.Features & 1) == 1); }
			}
			public BiosTVOutput BiosTVOutput
			{
				get
				{
					// Mask 28 covers bits 4, 8 and 16. Any set bit 16, or bits 4 and 8 together,
					// makes the getter throw instead of returning a value.
					switch(mBiosInfo.Features & 28)
					{
						case 0:
							return BiosTVOutput.NoTV;
						case 4:
							return BiosTVOutput.NTSC;
						case 8:
							return BiosTVOutput.PAL;
						default:
							throw new ApplicationException("Unable to figure out Bios TV Output type");
					}
				}
			}
			public BiosTVCableType BiosTVCableType
			{
				get
				{
					// Mask 96 covers bits 32 and 64. When both are set, the getter throws.
					switch(mBiosInfo.Features & 96)
					{
						case 0:
							return BiosTVCableType.CompositeSVHS;
						case 64:
							return BiosTVCableType.ScartComposite;
						case 32:
							return BiosTVCableType.ScartRGB;
						default:
							throw new ApplicationException("Unable to figure out Bios TV Output type");
					}
				}
			}
		}
		/// <summary>
		/// Representes a adapters memory info. Included to make it easier for
		/// UI clients to get properties (acts as a decorator pattern).
		/// </summary>
		[Serializable]
		public class MemoryInfo 
		{
			private AttachedAdapter					mAdapter;
			private Escapes.MemoryInfo		mMemoryInfo;

			public MemoryInfo(AttachedAdapter adapter) 
			{
				if (adapter == null) 
				{
					throw new ArgumentNullException("adapter");
				}
				mAdapter = adapter;
				// The memory data is read once, when this object is built.
				mMemoryInfo = new Escapes.MemoryInfo(mAdapter.SafeDisplay.Name);
			}
			public int Size 
			{
				get { return mMemoryInfo.Size; }
			}
			public MemoryType Type
			{
				get 
				{
					// The checks run in a fixed order, and the first set bit wins. For example, a
					// Type of 1026 has both 1024 and 2 set and gives FCRAM, not SDRAM. A Type with
					// none of the tested bits set, including 0, throws.
					if ((mMemoryInfo.Type & 1024) == 1024)
						return MemoryType.FCRAM;
					if ((mMemoryInfo.Type & 2048) == 2048)
						return MemoryType.FCRAM_DDR;
					if ((mMemoryInfo.Type & 2) == 2)
						return MemoryType.SDRAM;
					if ((mMemoryInfo.Type & 256) == 256)
						return MemoryType.SDRAM_DDR;
					if ((mMemoryInfo.Type & 128) == 128)
						return MemoryType.SGRAM;
					if ((mMemoryInfo.Type & 64) == 64)
						return MemoryType.SGRAM_32Mb;
					if ((mMemoryInfo.Type & 512) == 512)
						return MemoryType.SGRAM_DDR;
					if ((mMemoryInfo.Type & 32) == 32)
						return MemoryType.SGRAM_LVTTL_16Mb;
					if ((mMemoryInfo.Type & 16) == 16)
						return MemoryType.SGRAM_LVTTL_8Mb;
					if ((mMemoryInfo.Type & 8) == 8)
						return MemoryType.SGRAM_SSTL_16Mb;
					if ((mMemoryInfo.Type & 4) == 4)
						return MemoryType.SGRAM_SSTL_8Mb;
					if ((mMemoryInfo.Type & 1) == 1)
						return MemoryType.WRAM;

					throw new ApplicationException("Unable to figure out memory type");
				}
			}
		}

		#endregion Nested Classes
	}
}
