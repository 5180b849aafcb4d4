/*
 * Exposes the BIOS details of a PowerDesk-compatible adapter through IBiosInfo. FromAdapter wraps
 * the adapter in the private IBiosInfoImpl, which stores only that adapter. Each read checks
 * validity, then runs a fresh Escapes.BiosInfo query on the name of the adapter's SafeDisplay.
 * Version comes from that query's Version string. SyncOnGreen and both TV properties are decoded
 * from its Features bit field, so nothing is cached between reads.
 */
using System;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk.Devices
{
	public sealed partial class PowerDeskCompatibleAdapter
	{
		#region Nested types
		public sealed class BiosInfo
		{
			#region FromXXXXX methods
			private BiosInfo(){}

			public static IBiosInfo FromAdapter( IPowerDeskCompatibleAdapter adapter )
			{
				return new IBiosInfoImpl( adapter );
			}

			/// <summary>
			/// Accepts only an object whose runtime type is exactly IBiosInfoImpl and returns that
			/// same instance. Null throws ArgumentNullException, and any other object, even another
			/// IBiosInfo implementation, throws ApplicationException.
			/// </summary>
			public static IBiosInfo FromSerializedObject( object data )
			{
				if( data == null )
				{
					throw new ArgumentNullException( "data" );
				}

				if( data.GetType().Equals( typeof(IBiosInfoImpl) ) )
				{
					return (IBiosInfo)data;
				}

				throw new ApplicationException( "Unknown serialized type" );
			}
			#endregion



			#region IBiosInfoImpl definition
			[Serializable]
				private class IBiosInfoImpl : IBiosInfo
			{
				IPowerDeskCompatibleAdapter mAdapter;

				#region Constructors & System.Object methods overrides
				public IBiosInfoImpl( IPowerDeskCompatibleAdapter adapter )
				{
					if( adapter == null )
					{
						throw new ArgumentNullException( "adapter" );
					}
					mAdapter = adapter;
					// Runs only after mAdapter is assigned, because Valid reads through it.
					// Wrapping an adapter that is already invalid makes construction throw.
					Validate();
				}

				public override string ToString()
				{
					return mAdapter.ToString();
				}

				/// <summary>
				/// Two infos match when their adapters match. The other side's
				/// PowerDeskCompatibleAdapter getter validates first, so comparing against an info
				/// whose adapter is invalid throws instead of returning false.
				/// </summary>
				public override bool Equals( object src )
				{
					if( src != null && src is IBiosInfo )
					{
						IBiosInfo info = (IBiosInfo)src;
						return mAdapter.Equals( info.PowerDeskCompatibleAdapter );
					}

					return false;
				}

				public override int GetHashCode()
				{
					return mAdapter.GetHashCode();
				}
				#endregion



				#region IBiosInfo implementation
				bool IBiosInfo.Valid
				{ 
					get
					{
						return mAdapter.Valid;
					}
				}

				IPowerDeskCompatibleAdapter IBiosInfo.PowerDeskCompatibleAdapter
				{ 
					get 
					{ 
						Validate();
						return mAdapter; 
					} 
				}

				string IBiosInfo.Version
				{ 
					get 
					{ 
						Validate();
						Escapes.BiosInfo biosInfo = 
							new Escapes.BiosInfo( mAdapter.SafeDisplay.Name );
						// An empty version string becomes the localized "Generic.Unknown" text
						// instead of being returned blank.
						if( biosInfo.Version.Length > 0 )
						{
							return biosInfo.Version;
						}
						else
						{
							return StaticManagers.StringManager.GetString( "Generic.Unknown" );
						}
					}
				}

				bool IBiosInfo.SyncOnGreen
				{ 
					get 
					{ 
						Validate();
						Escapes.BiosInfo biosInfo = 
							new Escapes.BiosInfo( mAdapter.SafeDisplay.Name );
						return ( biosInfo.Features & 0x00000001 ) == 0x00000001;
					}
				}

				BiosTVOutput IBiosInfo.BiosTVOutput
				{ 
					get 
					{ 
						Validate();
						Escapes.BiosInfo biosInfo = 
							new Escapes.BiosInfo( mAdapter.SafeDisplay.Name );
						// The mask 0x1C keeps three bits. 0x04 gives NTSC, 0x08 gives PAL and none
						// gives NoTV. Any other combination, such as 0x0C or 0x10, throws
						// ApplicationException.
						switch( biosInfo.Features & 0x0000001C )
						{
							case 0x00000000:
								return BiosTVOutput.NoTV;
							case 0x00000004:
								return BiosTVOutput.NTSC;
							case 0x00000008:
								return BiosTVOutput.PAL;
							default:
								throw new ApplicationException( "Unable to figure out Bios TV Output type" );
						}
					}
				}

				BiosTVCableType IBiosInfo.BiosTVCableType
				{ 
					get 
					{ 
						Validate();
						Escapes.BiosInfo biosInfo = 
							new Escapes.BiosInfo( mAdapter.SafeDisplay.Name );
						// The mask 0x60 keeps two bits, and three of the four combinations are
						// listed. The remaining value 0x60 falls through to Unknown instead of
						// throwing.
						switch( biosInfo.Features & 0x00000060 )
						{
							case 0x00000000:
								return BiosTVCableType.CompositeSVHS;
							case 0x00000040:
								return BiosTVCableType.ScartComposite;
							case 0x00000020:
								return BiosTVCableType.ScartRGB;
						}

						return BiosTVCableType.Unknown;
					}
				}
				#endregion



				#region Private properties and methods
				private IBiosInfo ThisIBiosInfo
				{ 
					get 
					{ 
						return this; 
					} 
				}

				/// <summary>
				/// This is the guard for the constructor and for every accessor except Valid. It
				/// goes through ThisIBiosInfo because Valid is implemented explicitly.
				/// </summary>
				private void Validate()
				{
					if( !ThisIBiosInfo.Valid ) 
					{ 
						throw new ApplicationException( "Invalid BiosInfo: " + this ); 
					}
				}
				#endregion
			}
			#endregion
		}
		#endregion
	}
}
