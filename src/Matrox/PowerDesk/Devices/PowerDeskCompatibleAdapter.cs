/*
 * Wraps a generic IAdapter as a PowerDesk-compatible adapter and exposes board, driver, output and
 * feature data read through Escapes queries. An adapter qualifies when any of its displays is
 * compatible, and the static members test this and create wrappers. The private implementation
 * forwards IAdapter members to the wrapped adapter and display lists to a lazily built Matrox
 * attached adapter. It answers every PowerDesk member, after revalidating, from an AdapterInfo
 * record. These records sit in a static table keyed by UniqueId and are filled on first use by
 * escapes sent to the first compatible display.
 */
using System;
using System.Collections;

namespace Matrox.PowerDesk.Devices
{
	public sealed partial class PowerDeskCompatibleAdapter
	{
		private PowerDeskCompatibleAdapter(){}

		/// <summary>
		/// Gathers the adapters of all compatible displays in display order. ArrayList.Contains
		/// compares with Equals, so an adapter reached through several displays is listed once.
		/// </summary>
		public static IPowerDeskCompatibleAdapter[] All
		{
			get
			{
				ArrayList buf = new ArrayList();
				foreach( IPowerDeskCompatibleDisplay display in PowerDeskCompatibleDisplay.All )
					if( !buf.Contains( display.PowerDeskCompatibleAdapter ) )
						buf.Add( display.PowerDeskCompatibleAdapter );

				return (IPowerDeskCompatibleAdapter[])( buf.ToArray( typeof(IPowerDeskCompatibleAdapter) ) );
			}
		}

		/// <summary>
		/// Returns true as soon as one display passes PowerDeskCompatibleDisplay.IsCompatible. A
		/// null or empty Displays array gives false rather than throwing.
		/// </summary>
		public static bool IsCompatible( IAdapter adapter )
		{
			if( adapter == null )
			{
				throw new ArgumentNullException( "adapter" );
			}

			bool result = false;
			IDisplay[] displays = adapter.Displays;
			if( displays != null && displays.Length > 0 )
			{
				foreach( IDisplay display in displays )
				{
					if( PowerDeskCompatibleDisplay.IsCompatible( display ) )
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}

		#region FromXXXXX methods
		public static IPowerDeskCompatibleAdapter FromAdapter( IAdapter adapter )
		{
			return new IPowerDeskCompatibleAdapterImpl( adapter );
		}

		/// <summary>
		/// Returns the same instance only when its runtime type is exactly
		/// IPowerDeskCompatibleAdapterImpl; other types throw ApplicationException.
		/// </summary>
		public static IPowerDeskCompatibleAdapter FromSerializedObject( object data )
		{
			if( data == null )
			{
				throw new ArgumentNullException( "data" );
			}

			if( data.GetType().Equals( typeof(IPowerDeskCompatibleAdapterImpl) ) )
			{
				return (IPowerDeskCompatibleAdapter)data;
			}

			throw new ApplicationException( "Unknown serialized type" );
		}
		#endregion



		/// <summary>
		/// The Matrox attached check and the display compatibility check must both pass. The
		/// &amp;&amp; operator skips the display scan when the first check fails.
		/// </summary>
		internal static bool IsValid( IPowerDeskCompatibleAdapter adapter )
		{
			return MatroxAttachedAdapter.IsValid( adapter ) && IsCompatible( adapter );
		}

		internal static void Validate( IPowerDeskCompatibleAdapter adapter )
		{
			if( !IsValid( adapter ) )
			{
				throw new ApplicationException( "Invalid adapter: " + adapter );
			}
		}



		[Serializable]
		private class IPowerDeskCompatibleAdapterImpl : IPowerDeskCompatibleAdapter
		{
			/// <summary>
			/// Cache from adapter UniqueId to AdapterInfo, shared by all wrappers of the same
			/// adapter. Being static, it is not part of a wrapper's serialized state.
			/// </summary>
			private static Hashtable mAllAdaptersInfo = new Hashtable();
			private class AdapterInfo
			{
				public Escapes.BoardInfo mBoardInfo;
				public Escapes.DriverInfo mDriverInfo;
				public Escapes.DriverNames mDriverNames;
				/// <summary>
				/// Output wrappers, left null until the first Outputs read builds and stores them.
				/// </summary>
				public IOutput[] mOutputs = null;
				public AdapterInfo( Escapes.BoardInfo boardInfo, Escapes.DriverInfo driverInfo, Escapes.DriverNames driverNames ) 
				{
					mBoardInfo = boardInfo;
					mDriverInfo = driverInfo;
					mDriverNames = driverNames;
				}
			}



			IAdapter mAdapter;
			/// <summary>
			/// Not serialized. After deserialization it is null, and InternalMatroxAttachedAdapter
			/// rebuilds it from mAdapter on next use.
			/// </summary>
			[NonSerialized] IMatroxAttachedAdapter mMatroxAttachedAdapter;



			#region Constructors & System.Object methods overrides
			public IPowerDeskCompatibleAdapterImpl( IAdapter adapter )
			{
				if( adapter == null )
				{
					throw new ArgumentNullException( "adapter" );
				}
				mAdapter = adapter;
				// Must follow the assignment, because validation reads Displays through mAdapter.
				// An invalid or incompatible adapter makes construction throw.
				PowerDeskCompatibleAdapter.Validate( this );
			}

			public override string ToString()
			{
				return mAdapter + " (PowerDesk compatible)";
			}

			public override bool Equals( object src )
			{
				// Passes the raw argument to the wrapped adapter's Equals, so mAdapter alone
				// decides whether this wrapper equals another object.
				return mAdapter.Equals( src );
			}

			public override int GetHashCode()
			{
				return mAdapter.GetHashCode();
			}
			#endregion



			#region IAdapter implementation
			bool IAdapter.Valid
			{
				get
				{
					// Re-evaluated on every read, so it reflects the adapter's current displays
					// rather than its state at construction.
					return PowerDeskCompatibleAdapter.IsValid( this );
				}
			}

			string IAdapter.UniqueId
			{
				get
				{
					return mAdapter.UniqueId;
				}
			}

			IDisplay[] IAdapter.Displays
			{
				get
				{
					return mAdapter.Displays;
				}
			}

			string IAdapter.Description
			{
				get
				{
					return mAdapter.Description;
				}
			}

			string IAdapter.PlugAndPlayId
			{
				get
				{
					return mAdapter.PlugAndPlayId;
				}
			}

			string IAdapter.VendorId
			{
				get
				{
					return mAdapter.VendorId;
				}
			}

			string IAdapter.DeviceId
			{
				get
				{
					return mAdapter.DeviceId;
				}
			}

			string IAdapter.SubSysId
			{
				get
				{
					return mAdapter.SubSysId;
				}
			}

			string IAdapter.Rev
			{
				get
				{
					return mAdapter.Rev;
				}
			}

			AdapterFamily IAdapter.AdapterFamily
			{
				get
				{
					return mAdapter.AdapterFamily;
				}
			}
			#endregion



			#region IMatroxAdapter Members
			IMatroxDisplay[] IMatroxAdapter.MatroxDisplays
			{
				get
				{
					return InternalMatroxAttachedAdapter.MatroxDisplays;
				}
			}
			#endregion

			#region IAttachedAdapter Members
			IAttachedDisplay[] IAttachedAdapter.AttachedDisplays
			{
				get
				{
					return InternalMatroxAttachedAdapter.AttachedDisplays;
				}
			}
			#endregion

			#region IMatroxAttachedAdapter Members
			IMatroxAttachedDisplay[] IMatroxAttachedAdapter.MatroxAttachedDisplays
			{
				get
				{
					return InternalMatroxAttachedAdapter.MatroxAttachedDisplays;
				}
			}
			#endregion

			#region IPowerDeskCompatibleAdapter Members
			IPowerDeskCompatibleDisplay[] IPowerDeskCompatibleAdapter.PowerDeskCompatibleDisplays
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );

					// Only Matrox attached displays are scanned, and only the compatible ones are
					// wrapped. Their order follows MatroxAttachedDisplays.
					ArrayList buf = new ArrayList();
					foreach( IDisplay display in InternalMatroxAttachedAdapter.MatroxAttachedDisplays )
						if( PowerDeskCompatibleDisplay.IsCompatible( display ) )
							buf.Add( PowerDeskCompatibleDisplay.FromDisplay( display ) );
								
					return (IPowerDeskCompatibleDisplay[])(buf.ToArray( typeof(IPowerDeskCompatibleDisplay) ));
				}
			}

			IPowerDeskCompatibleDisplay IPowerDeskCompatibleAdapter.SafeDisplay
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					// The first compatible display is the target of every escape query issued for
					// this adapter, including those made in ThisAdapterInfo and by the BIOS and
					// memory wrappers.
					return ThisIPowerDeskCompatibleAdapter.PowerDeskCompatibleDisplays[0];
				}
			}

			int IPowerDeskCompatibleAdapter.OutputCount
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return ThisAdapterInfo.mBoardInfo.OutputCount;
				}
			}

			IOutput[] IPowerDeskCompatibleAdapter.Outputs
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					// The list is built once per UniqueId, with index running from 0 to
					// OutputCount-1. An OutputCount of 0 gives an empty array.
					if( ThisAdapterInfo.mOutputs == null )
					{
						ArrayList bufList = new ArrayList();
						for( int index = 0; index < ThisAdapterInfo.mBoardInfo.OutputCount; index ++ )
						{
							bufList.Add( Output.FromAdapter( this, index ) );
						}
						ThisAdapterInfo.mOutputs = (IOutput[])( bufList.ToArray( typeof(IOutput) ) );
					}

					// A shallow copy is returned, so callers cannot replace entries in the cached
					// array, though the IOutput objects themselves are shared.
					return (IOutput[])ThisAdapterInfo.mOutputs.Clone();
				}
			}

			IAttachedOutput[] IPowerDeskCompatibleAdapter.AttachedOutputs
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );

					ArrayList bufList = new ArrayList();
					// Concatenates each compatible display's attached outputs in display order. No
					// duplicates are removed.
					foreach( IPowerDeskCompatibleDisplay display in ThisIPowerDeskCompatibleAdapter.PowerDeskCompatibleDisplays )
					{
						bufList.AddRange( display.AttachedOutputs );
					}

					return (IAttachedOutput[])( bufList.ToArray( typeof(IAttachedOutput) ) );
				}
			}

			int IPowerDeskCompatibleAdapter.DeviceIdEx
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return ThisAdapterInfo.mBoardInfo.DeviceNumber;
				}
			}

			int IPowerDeskCompatibleAdapter.SubSysIdEx
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return ThisAdapterInfo.mBoardInfo.SubsysID;
				}
			}

			int IPowerDeskCompatibleAdapter.ProductId
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return ThisAdapterInfo.mBoardInfo.ProductID;
				}
			}

			string IPowerDeskCompatibleAdapter.DescriptionEx
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return ThisAdapterInfo.mBoardInfo.DeviceName;
				}
			}

			string IPowerDeskCompatibleAdapter.DirectXDriverFileName
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return ThisAdapterInfo.mDriverNames.DirectXDriver;
				}
			}

			string IPowerDeskCompatibleAdapter.DisplayDriverFileName
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return ThisAdapterInfo.mDriverNames.DisplayDriver;
				}
			}

			string IPowerDeskCompatibleAdapter.KernelDriverFileName
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return ThisAdapterInfo.mDriverNames.DisplayKernel;
				}
			}

			string IPowerDeskCompatibleAdapter.PackageVersion
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return ThisAdapterInfo.mDriverInfo.PackageVersion;
				}
			}

			AdapterType IPowerDeskCompatibleAdapter.AdapterType
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					// EngineID selects the chip family, and for some families ProductID bits or
					// feature bits then select the board. For example, EngineID 0x102B0521 with
					// ProductID 0x1A0 gives 0x1A0 & 0xE0 = 0xA0 = 160, which is G200_MMS.
					// Unmatched sub-cases break out to Unknown, while the 0x102B0520 and
					// 0x102B0525 branches end in generic types instead.
					switch( ThisAdapterInfo.mBoardInfo.EngineID )
					{
						//Mystique
						case 0x102B051E: 
							return AdapterType.Mystique;

						//G550
						case 0x102B2527:
							return AdapterType.G550;

						//G200
						case 0x102B0521:
							switch( ThisAdapterInfo.mBoardInfo.ProductID & 0xE0 )
							{
								//VGA Chip
								case 0:
									return AdapterType.G200_Generic;
								//Mystique
								case 64:
									return AdapterType.G200_Mystique;
								//Millennium
								case 96:
									return AdapterType.G200_Millennium;
								//Millennium MMS
								case 160:
									return AdapterType.G200_MMS;
								//Marvel
								case 128:
									// The value-2 bit of the combined on-board and add-on features
									// is the bit BuildFeatureList reports as TVTuner. When set, it
									// selects the TV variant of Marvel.
									if( ( ( ThisAdapterInfo.mBoardInfo.OnBoardFeatures | ThisAdapterInfo.mBoardInfo.AddOnFeatures ) & 2 ) != 0 )
										return AdapterType.G200_Marvel_tv;
									else
										return AdapterType.G200_Marvel;
								//No chip
								case 192:
									// Within product group 192 a second field, ProductID & 0xF00,
									// decides. Only 2048 and 2304 are recognised, and anything
									// else breaks out to Unknown.
									switch( ThisAdapterInfo.mBoardInfo.ProductID & 0xF00 )
									{
										//Mystique Video
										case 2048:
											return AdapterType.G200_MystiqueVideo;

										//Millennium II 265
										case 2304:
											return AdapterType.G250_Millennium;
									}

									break;
							}

							break;

						//G200PCI
						case 0x102B0520: 
							switch( ThisAdapterInfo.mBoardInfo.ProductID & 0xE0 )
							{
								//Millennium
								case 96:
									return AdapterType.G200_Millennium;

								//Marvel
								case 128:
									if( ( ( ThisAdapterInfo.mBoardInfo.OnBoardFeatures | ThisAdapterInfo.mBoardInfo.AddOnFeatures ) & 2 ) != 0 )
										return AdapterType.G200_Marvel_tv;
									else
										return AdapterType.G200_Marvel;
							}

							return AdapterType.G200_Generic;

						//Mystique
						case 0x102B051A:
							return AdapterType.Mystique;

						//Millennium II, II AGP, Ima
						case 0x102B051B: 
						case 0x102B051F: 
							return AdapterType.MillenniumII;

						//Parhelia Gigabit & Parhelia HR
						case 0x102B0527: 
						case 0x102B0528: 
							return AdapterType.Parhelia;

						//Millennium
						case 0x102B0519: 
							return AdapterType.MillenniumI;

						//G400
						case 0x102B0525: 
							//Corona II
							if( ThisAdapterInfo.mBoardInfo.ProductID == 30 )
							{
								// Order matters here. ProductID 30 is tested first, then
								// ChipRevision, and only then ProductID & 0xF00. For example,
								// ProductID 0x31E with ChipRevision 0x03 gives 0x31E & 0xF00 =
								// 0x300 = 768, which is G400_Millennium. The default case means
								// this engine never yields Unknown.
								return AdapterType.G400_CoronaII;
							}
							//G450
							else 
								if( ThisAdapterInfo.mBoardInfo.ChipRevision >= 0x80 )
							{
								return AdapterType.G450;
							}
								//G400
							else
								switch( ThisAdapterInfo.mBoardInfo.ProductID & 0xF00 )
							{
								//Millennium
								case 768:
									return AdapterType.G400_Millennium;
									//Millennium MAX
								case 1792:
									return AdapterType.G400_MillenniumMax;
									//Marvel
								case 1024:
									return AdapterType.G400_Marvel;
									//Unknown
								default:
									return AdapterType.G400_Generic;
							}

						//G100, G100AGP
						case 0x102B1000: 
						case 0x102B1001: 
							// This branch masks with 0xF0 instead of 0xE0, so value 16 is distinct
							// from 0. Unmatched values break out to Unknown.
							switch( ThisAdapterInfo.mBoardInfo.ProductID & 0xF0 )
							{
								//VGA Chip
								case 0:
									return AdapterType.G100_Generic;
								//Productiv
								case 32:
									return AdapterType.G100_Productiva;
								//Mystique
								case 64:
									return AdapterType.G100_Mystique;
								//Marvel
								case 128:
									return AdapterType.G100_Marvel;
								//Millennium MMS
								case 16:
									return AdapterType.G100_MMS;
							}

							break;
					}

					return AdapterType.Unknown;
				}
			}

			IBiosInfo IPowerDeskCompatibleAdapter.Bios
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					// A new BiosInfo wrapper is made on each read. It holds this wrapper and
					// queries the BIOS only when its properties are read.
					return BiosInfo.FromAdapter( this );
				}
			}

			IMemoryInfo IPowerDeskCompatibleAdapter.Memory
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return MemoryInfo.FromAdapter( this );
				}
			}

			string IPowerDeskCompatibleAdapter.SerialNumber
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					// An empty serial number is replaced by the localized "Generic.Unknown" text.
					if( ThisAdapterInfo.mBoardInfo.SerialNumber.Length > 0 )
					{
						return ThisAdapterInfo.mBoardInfo.SerialNumber;
					}
					else
					{
						return StaticManagers.StringManager.GetString( "Generic.Unknown" );
					}
				}
			}

			AdapterFeature[] IPowerDeskCompatibleAdapter.OnBoardFeatures
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return BuildFeatureList( ThisAdapterInfo.mBoardInfo.OnBoardFeatures );
				}
			}

			AdapterFeature[] IPowerDeskCompatibleAdapter.AddOnFeatures
			{
				get
				{
					PowerDeskCompatibleAdapter.Validate( this );
					return BuildFeatureList( ThisAdapterInfo.mBoardInfo.AddOnFeatures );
				}
			}
			#endregion

			AdapterInfo ThisAdapterInfo
			{
				get
				{
					// A missing key makes the Hashtable indexer return null, which triggers the
					// three escape queries against SafeDisplay's name. The record is then stored
					// under UniqueId, so later reads and other wrappers of the same adapter reuse
					// these first values instead of querying again.
					AdapterInfo adapterInfo = (AdapterInfo)mAllAdaptersInfo[ mAdapter.UniqueId ];
					if( adapterInfo == null )
					{
						Escapes.BoardInfo boardInfo = 
							new Escapes.BoardInfo( ThisIPowerDeskCompatibleAdapter.SafeDisplay.Name );
						Escapes.DriverInfo driverInfo = 
							new Escapes.DriverInfo( ThisIPowerDeskCompatibleAdapter.SafeDisplay.Name );
						Escapes.DriverNames driverNames = 
							new Escapes.DriverNames( ThisIPowerDeskCompatibleAdapter.SafeDisplay.Name );

						adapterInfo = new AdapterInfo( boardInfo, driverInfo, driverNames );
						mAllAdaptersInfo[ mAdapter.UniqueId ] = adapterInfo;
					}

					return adapterInfo;
				}
			}

			IPowerDeskCompatibleAdapter ThisIPowerDeskCompatibleAdapter
			{
				get
				{
					return this; 
				}
			}

			IMatroxAttachedAdapter InternalMatroxAttachedAdapter
			{
				get
				{
					if( mMatroxAttachedAdapter == null )
					{
						mMatroxAttachedAdapter = MatroxAttachedAdapter.FromAdapter( mAdapter );
					}
					return mMatroxAttachedAdapter;
				}
			}



			/// <summary>
			/// Maps the value-4 bit to DualHead, 1 to PanelLink and 2 to TVTuner, listed in that
			/// order whatever the bit order, and ignores other bits. For example, 6 gives DualHead
			/// then TVTuner, and 0 gives an empty array.
			/// </summary>
			AdapterFeature[] BuildFeatureList( int features )
			{
				ArrayList buf = new ArrayList();
				if( ( features & 4 ) == 4 )
				{
					buf.Add( AdapterFeature.DualHead );
				}
				if( ( features & 1 ) == 1 )
				{
					buf.Add( AdapterFeature.PanelLink );
				}
				if( ( features & 2 ) == 2 )
				{
					buf.Add( AdapterFeature.TVTuner );
				}
				return (AdapterFeature[])( buf.ToArray( typeof(AdapterFeature) ) );
			}
		}
	}
}
