/*
 * Exposes the video memory size and type of a PowerDesk-compatible adapter through IMemoryInfo.
 * FromAdapter wraps the adapter in the private IMemoryInfoImpl, which stores only that adapter.
 * Every Size or Type read first checks that the adapter is still valid. It then runs a fresh
 * Escapes.MemoryInfo query against the name of the adapter's SafeDisplay, so no value is cached.
 * Size is passed through from the escape, while Type is decoded from its bit field.
 */
using System;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk.Devices
{
	public sealed partial class PowerDeskCompatibleAdapter
	{
		#region Nested types
		public sealed class MemoryInfo
		{
			#region FromXXXXX methods
			private MemoryInfo(){}

			public static IMemoryInfo FromAdapter( IPowerDeskCompatibleAdapter adapter )
			{
				return new IMemoryInfoImpl( adapter );
			}

			/// <summary>
			/// Returns the given object itself when its runtime type is exactly IMemoryInfoImpl.
			/// Null throws ArgumentNullException, and any other type throws ApplicationException.
			/// </summary>
			public static IMemoryInfo FromSerializedObject( object data )
			{
				if( data == null )
				{
					throw new ArgumentNullException( "data" );
				}

				if( data.GetType().Equals( typeof(IMemoryInfoImpl) ) )
				{
					return (IMemoryInfo)data;
				}

				throw new ApplicationException( "Unknown serialized type" );
			}
			#endregion



			#region IMemoryInfoImpl definition
			[Serializable]
				private class IMemoryInfoImpl : IMemoryInfo
			{
				IPowerDeskCompatibleAdapter mAdapter;

				#region Constructors & System.Object methods overrides
				public IMemoryInfoImpl( IPowerDeskCompatibleAdapter adapter )
				{
					if( adapter == null )
					{
						throw new ArgumentNullException( "adapter" );
					}
					mAdapter = adapter;
					// Checked only after mAdapter is assigned, since Valid reads through it.
					// Wrapping an adapter that is invalid at that moment throws.
					Validate();
				}

				public override string ToString()
				{
					return mAdapter.ToString();
				}

				/// <summary>
				/// Equality and the hash code both come from the wrapped adapter. Two wrappers
				/// created separately for one adapter therefore compare equal and hash alike. The
				/// other side's getter validates, so an invalid counterpart throws.
				/// </summary>
				public override bool Equals( object src )
				{
					if( src != null && src is IMemoryInfo )
					{
						IMemoryInfo memoryInfo = (IMemoryInfo)src;
						return mAdapter.Equals( memoryInfo.PowerDeskCompatibleAdapter );
					}

					return false;
				}

				public override int GetHashCode()
				{
					return mAdapter.GetHashCode();
				}
				#endregion



				#region IMemoryInfo implementation
				bool IMemoryInfo.Valid
				{ 
					get
					{
						return mAdapter.Valid;
					}
				}

				IPowerDeskCompatibleAdapter IMemoryInfo.PowerDeskCompatibleAdapter
				{ 
					get 
					{ 
						Validate();
						return mAdapter; 
					} 
				}

				int IMemoryInfo.Size
				{ 
					get 
					{
						Validate();
						Escapes.MemoryInfo memoryInfo = 
							new Escapes.MemoryInfo( mAdapter.SafeDisplay.Name );
						// The value from the escape is returned as is, with no unit conversion
						// here.
						return memoryInfo.Size;
					} 
				}

				MemoryType IMemoryInfo.Type
				{ 
					get 
					{ 
						Validate();
						Escapes.MemoryInfo memoryInfo = 
							new Escapes.MemoryInfo( mAdapter.SafeDisplay.Name );
						// Bits are tested in a fixed priority order, and the first set bit wins. A
						// Type of 0x402, with both the FCRAM and SDRAM bits set, yields FCRAM. A
						// value with none of the twelve tested bits, such as 0, reaches Unknown.
						if( ( memoryInfo.Type & 0x00000400 ) == 0x00000400 )
						{
							return MemoryType.FCRAM;
						}
						else if( ( memoryInfo.Type & 0x00000800 ) == 0x00000800 )
						{
							return MemoryType.FCRAM_DDR;
						}
						else if( ( memoryInfo.Type & 0x00000002 ) == 0x00000002 )
						{
							return MemoryType.SDRAM;
						}
						else if( ( memoryInfo.Type & 0x00000100 ) == 0x00000100 )
						{
							return MemoryType.SDRAM_DDR;
						}
						else if( ( memoryInfo.Type & 0x00000080 ) == 0x00000080 )
						{
							return MemoryType.SGRAM;
						}
						else if( ( memoryInfo.Type & 0x00000040 ) == 0x00000040 )
						{
							return MemoryType.SGRAM_32Mb;
						}
						else if( ( memoryInfo.Type & 0x00000200 ) == 0x00000200 )
						{
							return MemoryType.SGRAM_DDR;
						}
						else if( ( memoryInfo.Type & 0x00000020 ) == 0x00000020 )
						{
							return MemoryType.SGRAM_LVTTL_16Mb;
						}
						else if( ( memoryInfo.Type & 0x00000010 ) == 0x00000010 )
						{
							return MemoryType.SGRAM_LVTTL_8Mb;
						}
						else if( ( memoryInfo.Type & 0x00000008 ) == 0x00000008 )
						{
							return MemoryType.SGRAM_SSTL_16Mb;
						}
						else if( ( memoryInfo.Type & 0x00000004 ) == 0x00000004 )
						{
							return MemoryType.SGRAM_SSTL_8Mb;
						}
						else if( ( memoryInfo.Type & 0x00000001 ) == 0x00000001 )
						{
							return MemoryType.WRAM;
						}

						return MemoryType.Unknown;
					}
				}
				#endregion



				#region Private properties and methods
				private IMemoryInfo ThisIMemoryInfo
				{ 
					get 
					{ 
						return this; 
					} 
				}

				/// <summary>
				/// Throws ApplicationException, with the adapter's text in the message, whenever
				/// Valid is false. The constructor and every accessor except Valid use it.
				/// </summary>
				private void Validate()
				{
					if( !ThisIMemoryInfo.Valid ) 
					{ 
						throw new ApplicationException( "Invalid MemoryInfo: " + this ); 
					}
				}
				#endregion
			}
			#endregion
		}
		#endregion
	}
}
