/*
 * Exposes a display adapter's driver-level settings as typed properties, reading each value
 * straight from the driver and staging changes for a later commit. FromAdapter wraps an adapter in
 * a private implementation whose getters first confirm the setting is in the driver's supported
 * list, then run a GetAdapterAttributes query for that one setting and convert the raw integer to
 * its enum. Setters confirm the setting is adjustable, write into a single SetAdapterAttributes
 * buffer and mark the object dirty. The same object acts as its own attributes applier, so Test,
 * Apply and Reset work on that buffer, and OnCompletion raises the change notification that the
 * AdapterSettingsChanged event subscribes to.
 */
using System;
using System.Collections;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk.Devices
{
	/// <summary>
	/// Adapter settings related methods..
	/// </summary>
	/// <remarks>
	/// See documentation of <see cref="IPowerDeskCompatibleAdapterSettings"/> for details about the methods.
	/// </remarks>
	public sealed class PowerDeskCompatibleAdapterSettings
	{
		/// <summary>
		/// Private so the class only holds the static factory; callers never create it directly.
		/// </summary>
		private PowerDeskCompatibleAdapterSettings()
		{
		}

		/// <summary>
		/// Retrieve the adapter settings associated with an adapter.
		/// </summary>
		/// <param name="adapter">An adapter.</param>
		/// <returns>The adapter settings associated with the specified adapter.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="adapter"/> is null.</exception>
		public static IPowerDeskCompatibleAdapterSettings FromAdapter( IPowerDeskCompatibleAdapter adapter )
		{
			// Each call returns a new wrapper with its own empty staging buffer and a clear dirty
			// flag, so changes staged on one instance are not seen by another instance for the
			// same adapter. A null adapter reaches the constructor, which throws
			// ArgumentNullException.
			return new IPowerDeskCompatibleAdapterSettingsImpl(adapter);
		}

		/// <summary>
		/// Implements the settings interface explicitly, so its members are reached only through
		/// the interface. It also serves as the attributes applier handed out by IApplicable, which
		/// ties the setters, Test, Apply and Reset to the same staged state.
		/// </summary>
		private class IPowerDeskCompatibleAdapterSettingsImpl : IPowerDeskCompatibleAdapterSettings, IApplicable, IAttributesApplier, IApplier
		{
			// Constructor

			public IPowerDeskCompatibleAdapterSettingsImpl( IPowerDeskCompatibleAdapter adapter )
			{
				// Checked before any dereference, since the constructor reads
				// adapter.SafeDisplay.Name right away to build the staging buffer.
				if ( adapter == null )
				{
					throw new ArgumentNullException("adapter");
				}

				mAdapter = adapter;
				// The staging buffer is bound to the display name once here. Every setter writes
				// into it, and Test and Apply act on its contents.
				mSetAttribs = new SetAdapterAttributes(adapter.SafeDisplay.Name);
			}

			// IPowerDeskCompatibleAdapterSettings

			IPowerDeskCompatibleAdapter IPowerDeskCompatibleAdapterSettings.Adapter
			{
				get
				{
					return mAdapter;
				}
			}

			PowerDeskCompatibleAdapterSettingsId[] IPowerDeskCompatibleAdapterSettings.Supported
			{
				get
				{
					// Queried fresh on every access, with no caching. IsSupported and every getter
					// go through here, so each property read costs a capability query before the
					// value query.
					FindSupportedAdapterAttributes findSupportedAttribs = new FindSupportedAdapterAttributes( mAdapter.SafeDisplay.Name );

					return (PowerDeskCompatibleAdapterSettingsId[])findSupportedAttribs.SupportedAttributes;
				}
			}

			PowerDeskCompatibleAdapterSettingsId[] IPowerDeskCompatibleAdapterSettings.Adjustable
			{
				get
				{
					// Adjustable is queried separately from Supported. Setters check this list and
					// getters check the supported one, so a setting may be readable but not
					// writable.
					FindAdjustableAdapterAttributes findAdjustableAttribs = new FindAdjustableAdapterAttributes( mAdapter.SafeDisplay.Name );

					return (PowerDeskCompatibleAdapterSettingsId[])findAdjustableAttribs.AdjustableAttributes;
				}
			}

			/// <summary>
			/// Linear search over a freshly queried list; an id that is absent, or an empty list,
			/// yields false.
			/// </summary>
			bool IPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId id )
			{
				foreach ( PowerDeskCompatibleAdapterSettingsId supportedId in ThisIPowerDeskCompatibleAdapterSettings.Supported )
				{
					if ( id == supportedId )
						return true;
				}

				return false;
			}

			bool IPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId id )
			{
				foreach ( PowerDeskCompatibleAdapterSettingsId adjustableId in ThisIPowerDeskCompatibleAdapterSettings.Adjustable )
				{
					if ( id == adjustableId )
						return true;
				}

				return false;
			}

			bool IPowerDeskCompatibleAdapterSettings.BusMastering
			{
				get
				{
					// Every getter follows this pattern: it checks support first, so an unlisted
					// setting fails with InvalidOperationException before any value query is made.
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.BusMastering ) )
					{
						throw new InvalidOperationException("Bus mastering not supported");
					}

					// The query is limited to the one requested id. A getter returns the driver's
					// current value, not anything staged: after setting BusMastering to true and
					// before Apply, this still reads what the driver reports.
					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.BusMastering
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					// The driver reports an integer; any nonzero value, not just 1, reads as true.
					return ( getAttribs.BusMastering != 0 );
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.BusMastering ) )
					{
						throw new InvalidOperationException("Bus mastering not adjustable");
					}

					// Staged only, until Apply. True is stored as 1 and false as 0, which matches
					// the nonzero test in the getter.
					mSetAttribs.BusMastering = value ? 1 : 0;
					// Marks pending changes so IApplier.IsDirty reports them; the flag stays set
					// until Apply or Reset.
					mDirty = true;
				}
			}

			AGPSpeed[] IPowerDeskCompatibleAdapterSettings.SupportAGPSpeeds
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.AGPSpeed ) )
					{
						throw new InvalidOperationException("AGP speed not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.AGPSpeed,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					// The AGPSpeed setter validates against this array, so its contents decide
					// which speeds can be staged.
					return (AGPSpeed[])getAttribs.SupportedAGPSpeeds;
				}
			}

			AGPSpeed IPowerDeskCompatibleAdapterSettings.AGPSpeed
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.AGPSpeed ) )
					{
						throw new InvalidOperationException("AGP speed not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						 PowerDeskCompatibleAdapterSettingsId.AGPSpeed,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (AGPSpeed)getAttribs.AGPSpeed;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.AGPSpeed ) )
					{
						throw new InvalidOperationException("AGP speed not adjustable");
					}

					// A speed outside the supported list is rejected with ArgumentException.
					// SupportAGPSpeeds itself requires AGPSpeed to be supported, so a setting that
					// is adjustable but not supported fails here with InvalidOperationException.
					// The setter makes three queries: the adjustable list, the supported list,
					// then the speed list.
					if ( Array.IndexOf( ThisIPowerDeskCompatibleAdapterSettings.SupportAGPSpeeds, value ) == -1 )
					{
						throw new ArgumentException("Not a supported AGP speed");
					}
					
					// Stored as the enum's underlying integer; the getter casts the driver integer
					// back the same way.
					mSetAttribs.AGPSpeed = (int)value;
					mDirty = true;
				}
			}

			DesktopMode[] IPowerDeskCompatibleAdapterSettings.SupportedDesktopModes
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DisplaySetup ) )
					{
						throw new InvalidOperationException("Display setup not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DisplaySetup,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					ArrayList desktopModes = new ArrayList();

					// If two setups convert to the same desktop mode, the Contains check keeps
					// only the first occurrence, so the result has no duplicates and keeps the
					// driver's order. For example, setups converting to modes A, B, A produce [A,
					// B].
					foreach ( DisplaySetup displaySetup in getAttribs.SupportedDisplaySetups )
					{
						DesktopMode desktopMode = DesktopModeConverter.FromDisplaySetup( displaySetup );
						if ( !desktopModes.Contains( desktopMode ) )
						{
							desktopModes.Add( desktopMode );
						}
					}

					// ToArray with an element type builds a typed array; a plain ToArray would
					// return object[], and the cast would fail.
					return (DesktopMode[])desktopModes.ToArray( typeof( DesktopMode ) );
				}
			}

			DesktopMode IPowerDeskCompatibleAdapterSettings.DesktopMode
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DisplaySetup ) )
					{
						throw new InvalidOperationException("Display setup not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DisplaySetup,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					// The selected setup is converted to a desktop mode on every read, using the
					// same converter as the supported list.
					return DesktopModeConverter.FromDisplaySetup(getAttribs.SelectedDisplaySetup);
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.DisplaySetup ) )
					{
						throw new InvalidOperationException("Display setup not adjustable");
					}

					// The value must equal one of the converted supported modes; otherwise
					// ArgumentException. Building that list repeats the support check and query.
					if ( Array.IndexOf( ThisIPowerDeskCompatibleAdapterSettings.SupportedDesktopModes, value ) == -1 )
					{
						throw new ArgumentException("Not a supported desktop mode");
					}

					// Converted back to a display setup for the buffer. This uses the same
					// SelectedDisplaySetup slot as the DisplaySetup setter, so whichever of the
					// two is set last before Apply wins.
					mSetAttribs.SelectedDisplaySetup = DesktopModeConverter.FromDesktopMode(value);
					mDirty = true;
				}
			}

			DisplaySetup[] IPowerDeskCompatibleAdapterSettings.SupportedDisplaySetups
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DisplaySetup ) )
					{
						throw new InvalidOperationException("Display setup not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DisplaySetup,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					ArrayList displaySetups = new ArrayList();
					// Same first-occurrence de-duplication as SupportedDesktopModes, applied to
					// the raw setups without conversion.
					foreach ( DisplaySetup displaySetup in getAttribs.SupportedDisplaySetups )
					{
						if ( !displaySetups.Contains( displaySetup ) )
						{
							displaySetups.Add( displaySetup );
						}
					}

					return (DisplaySetup[])displaySetups.ToArray( typeof( DisplaySetup ) );
				}
			}

			DisplaySetup IPowerDeskCompatibleAdapterSettings.DisplaySetup
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DisplaySetup ) )
					{
						throw new InvalidOperationException("Display setup not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DisplaySetup,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return getAttribs.SelectedDisplaySetup;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.DisplaySetup ) )
					{
						throw new InvalidOperationException("Display setup not adjustable");
					}

					// Stored as given. Unlike the DesktopMode setter, this setter makes no
					// membership check against SupportedDisplaySetups.
					mSetAttribs.SelectedDisplaySetup = value;
					mDirty = true;
				}
			}

			bool IPowerDeskCompatibleAdapterSettings.Registration
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.Registration ) )
					{
						throw new InvalidOperationException("Registration not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.Registration,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					// Returned as-is, with no integer-to-enum conversion as in the other getters.
					return getAttribs.Registered;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.Registration ) )
					{
						throw new InvalidOperationException("Registration not adjustable");
					}

					mSetAttribs.Register = value;
					mDirty = true;
				}
			}

			DX10BitsFrameBuffer IPowerDeskCompatibleAdapterSettings.DX10BitsFrameBuffer
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DX10BitsFrameBuffer ) )
					{
						throw new InvalidOperationException("DX 10 Bits Frame Buffer not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DX10BitsFrameBuffer,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					// Casts the driver integer to the enum without a range check; a driver value
					// with no named member still yields an enum value.
					return (DX10BitsFrameBuffer)getAttribs.DX10BitsFrameBuffer;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.DX10BitsFrameBuffer ) )
					{
						throw new InvalidOperationException("DX 10 Bits Frame Buffer not adjustable");
					}

					mSetAttribs.DX10BitsFrameBuffer = (int)value;
					mDirty = true;
				}
			}

			DX10BitsFrameBuffer IPowerDeskCompatibleAdapterSettings.DefaultDX10BitsFrameBuffer
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DX10BitsFrameBuffer ) )
					{
						throw new InvalidOperationException("DX 10 Bits Frame Buffer not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DX10BitsFrameBuffer,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					// Default getters share the support check and query of the current-value
					// getter and differ only in reading the Default field. No default has a
					// setter.
					return (DX10BitsFrameBuffer)getAttribs.DX10BitsFrameBufferDefault;
				}
			}

			DXFullScreenAntiAliasing IPowerDeskCompatibleAdapterSettings.DXFullScreenAntiAliasing
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DXFullScreenAntiAliasing ) )
					{
						throw new InvalidOperationException("DX Full Screen AntiAliasing not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DXFullScreenAntiAliasing,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (DXFullScreenAntiAliasing)getAttribs.DXFullScreenAntiAliasing;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.DXFullScreenAntiAliasing ) )
					{
						throw new InvalidOperationException("DX Full Screen AntiAliasing not adjustable");
					}

					mSetAttribs.DXFullScreenAntiAliasing = (int)value;
					mDirty = true;
				}
			}

			DXFullScreenAntiAliasing IPowerDeskCompatibleAdapterSettings.DefaultDXFullScreenAntiAliasing
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DXFullScreenAntiAliasing ) )
					{
						throw new InvalidOperationException("DX Full Screen AntiAliasing not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DXFullScreenAntiAliasing,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (DXFullScreenAntiAliasing)getAttribs.DXFullScreenAntiAliasingDefault;
				}
			}
			
			DXTextureFiltering IPowerDeskCompatibleAdapterSettings.DXTextureFiltering
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DXTextureFiltering ) )
					{
						throw new InvalidOperationException("DX Texture Filtering not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DXTextureFiltering,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (DXTextureFiltering)getAttribs.DXTextureFiltering;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.DXTextureFiltering ) )
					{
						throw new InvalidOperationException("DX Texture Filtering not adjustable");
					}

					mSetAttribs.DXTextureFiltering = (int)value;
					mDirty = true;
				}
			}

			DXTextureFiltering IPowerDeskCompatibleAdapterSettings.DefaultDXTextureFiltering
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DXTextureFiltering ) )
					{
						throw new InvalidOperationException("DX Texture Filtering not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DXTextureFiltering,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (DXTextureFiltering)getAttribs.DXTextureFilteringDefault;
				}
			}

			DXFlipOnVBlank IPowerDeskCompatibleAdapterSettings.DXFlipOnVBlank
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DXFlipOnVBlank ) )
					{
						throw new InvalidOperationException("DX Flip On VBlank not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DXFlipOnVBlank,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (DXFlipOnVBlank)getAttribs.DXFlipOnVBlank;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.DXFlipOnVBlank ) )
					{
						throw new InvalidOperationException("DX Flip On VBlank not adjustable");
					}

					mSetAttribs.DXFlipOnVBlank = (int)value;
					mDirty = true;
				}
			}

			DXFlipOnVBlank IPowerDeskCompatibleAdapterSettings.DefaultDXFlipOnVBlank
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DXFlipOnVBlank ) )
					{
						throw new InvalidOperationException("DX Flip On VBlank not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DXFlipOnVBlank,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (DXFlipOnVBlank)getAttribs.DXFlipOnVBlankDefault;
				}
			}

			DXPolygonOffsetMethod IPowerDeskCompatibleAdapterSettings.DXPolygonOffsetMethod
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DXPolygonOffsetMethod ) )
					{
						throw new InvalidOperationException("DX Polygon Offset Method not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DXPolygonOffsetMethod,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (DXPolygonOffsetMethod)getAttribs.DXPolygonOffsetMethod;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.DXPolygonOffsetMethod ) )
					{
						throw new InvalidOperationException("DX Polygon Offset Method not adjustable");
					}

					mSetAttribs.DXPolygonOffsetMethod = (int)value;
					mDirty = true;
				}
			}

			DXPolygonOffsetMethod IPowerDeskCompatibleAdapterSettings.DefaultDXPolygonOffsetMethod
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DXPolygonOffsetMethod ) )
					{
						throw new InvalidOperationException("DX Polygon Offset Method not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DXPolygonOffsetMethod,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (DXPolygonOffsetMethod)getAttribs.DXPolygonOffsetMethodDefault;
				}
			}

			Desktop10bits IPowerDeskCompatibleAdapterSettings.Desktop10bits
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.Desktop10bits ) )
					{
						throw new InvalidOperationException("Desktop 10 bits not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.Desktop10bits,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (Desktop10bits)getAttribs.Desktop10bits;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.Desktop10bits ) )
					{
						throw new InvalidOperationException("Desktop 10 bits not adjustable");
					}

					mSetAttribs.Desktop10bits = (int)value;
					mDirty = true;
				}
			}

			Desktop10bits IPowerDeskCompatibleAdapterSettings.DefaultDesktop10bits
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.Desktop10bits ) )
					{
						throw new InvalidOperationException("Desktop 10 bits not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.Desktop10bits,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (Desktop10bits)getAttribs.Desktop10bitsDefault;
				}
			}

			DesktopLineAntiAliasing IPowerDeskCompatibleAdapterSettings.DesktopLineAntiAliasing
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DesktopLineAntiAliasing ) )
					{
						throw new InvalidOperationException("Desktop Line AntiAliasing not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DesktopLineAntiAliasing,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (DesktopLineAntiAliasing)getAttribs.DesktopLineAntiAliasing;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.DesktopLineAntiAliasing ) )
					{
						throw new InvalidOperationException("Desktop Line AntiAliasing not adjustable");
					}

					mSetAttribs.DesktopLineAntiAliasing = (int)value;
					mDirty = true;
				}
			}

			DesktopLineAntiAliasing IPowerDeskCompatibleAdapterSettings.DefaultDesktopLineAntiAliasing
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DesktopLineAntiAliasing ) )
					{
						throw new InvalidOperationException("Desktop Line AntiAliasing not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DesktopLineAntiAliasing,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (DesktopLineAntiAliasing)getAttribs.DesktopLineAntiAliasingDefault;
				}
			}
			
			int IPowerDeskCompatibleAdapterSettings.DesktopTextAntiAliasingGamma
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.DesktopTextAntiAliasingGamma ) )
					{
						throw new InvalidOperationException("Desktop Text AntiAliasing Gamma not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.DesktopTextAntiAliasingGamma,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					// Passed through as a raw integer, with no conversion in either direction.
					return getAttribs.DesktopTextAntiAliasingGamma;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.DesktopTextAntiAliasingGamma ) )
					{
						throw new InvalidOperationException("Desktop Text AntiAliasing Gamma not adjustable");
					}

					// No range check is made here; any integer is staged.
					mSetAttribs.DesktopTextAntiAliasingGamma = value;
					mDirty = true;
				}
			}

			MotionCompensation IPowerDeskCompatibleAdapterSettings.MotionCompensation
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.MotionCompensation ) )
					{
						throw new InvalidOperationException("Motion Compensation not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.MotionCompensation,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (MotionCompensation)getAttribs.MotionComp;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.MotionCompensation ) )
					{
						throw new InvalidOperationException("Motion Compensation not adjustable");
					}

					mSetAttribs.MotionComp = (int)value;
					mDirty = true;
				}
			}

			MotionCompensation IPowerDeskCompatibleAdapterSettings.DefaultMotionCompensation
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.MotionCompensation ) )
					{
						throw new InvalidOperationException("Motion Compensation not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.MotionCompensation,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (MotionCompensation)getAttribs.MotionCompDefault;
				}
			}

			OverlaySupport IPowerDeskCompatibleAdapterSettings.OverlaySupport
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.OverlaySupport ) )
					{
						throw new InvalidOperationException("Overlay support not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.OverlaySupport,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (OverlaySupport)getAttribs.OverlaySupport;
				}
				set
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsAdjustable( PowerDeskCompatibleAdapterSettingsId.OverlaySupport ) )
					{
						throw new InvalidOperationException("Overlay support not adjustable");
					}

					mSetAttribs.OverlaySupport = (int)value;
					mDirty = true;
				}
			}

			OverlaySupport IPowerDeskCompatibleAdapterSettings.DefaultOverlaySupport
			{
				get
				{
					if ( !ThisIPowerDeskCompatibleAdapterSettings.IsSupported( PowerDeskCompatibleAdapterSettingsId.OverlaySupport ) )
					{
						throw new InvalidOperationException("Overlay support not supported");
					}

					PowerDeskCompatibleAdapterSettingsId[] attribs = {
						PowerDeskCompatibleAdapterSettingsId.OverlaySupport,
					};
					GetAdapterAttributes getAttribs = new GetAdapterAttributes( mAdapter.SafeDisplay.Name, attribs );

					return (OverlaySupport)getAttribs.OverlaySupportDefault;
				}
			}

			event AdapterSettingsChangeHandler IPowerDeskCompatibleAdapterSettings.AdapterSettingsChanged
			{
				// Subscriptions use the same string key and adapter that OnCompletion passes to
				// Notify; the wrapper itself is not part of the key.
				add{Notifications.Add("Notifications.AdapterSettings.Change", mAdapter, value);}
				remove{Notifications.Remove("Notifications.AdapterSettings.Change", mAdapter, value);}
			}
			
			// IApplicable

			IStateApplier IApplicable.StateApplier
			{
				get
				{
					// Returns null; the only applier this object offers is the attributes applier
					// below.
					return null;
				}
			}

			IAttributesApplier[] IApplicable.AttributesAppliers
			{
				get
				{
					// The wrapper is its own single attributes applier, so Test, Apply and Reset
					// act on the values staged through its setters.
					return new IAttributesApplier[] { this };
				}
			}

			void IApplicable.OnCompletion( object sender, bool stateApplied, bool attributesApplied )
			{
				// The change notification is raised when either state or attributes were applied;
				// if neither was, subscribers are not called.
				if ( stateApplied || attributesApplied )
				{
					// The sender goes to Notify in a one-element argument array, under the same
					// key and adapter as the event accessors.
					Notifications.Notify( "Notifications.AdapterSettings.Change", mAdapter, new object[] { sender } );
				}
			}

			// IAttributesApplier

			bool IApplier.IsDirty
			{
				get
				{
					// True from the first setter call until Apply or Reset; Test leaves it set.
					return mDirty;
				}
			}

			bool IApplier.Test( out ICompletionTask[] tasks )
			{
				bool result = false;

				// Runs against the staged buffer without clearing the dirty flag, so a later Apply
				// still sees the pending changes.
				result = mSetAttribs.Test();
				// The buffer's completion tasks come back as driver data and are converted using
				// the adapter's display. Tasks are assigned whether or not the test succeeded.
				tasks = CompletionTask.FromDriverData( mAdapter.SafeDisplay, (gcDrvCompletionTask[])mSetAttribs.CompletionTasks );

				return result;
			}

			bool IApplier.Apply( out ICompletionTask[] tasks )
			{
				bool result = false;

				// Applies everything staged through the setters in one call.
				result = mSetAttribs.Apply();
				tasks = CompletionTask.FromDriverData( mAdapter.SafeDisplay, (gcDrvCompletionTask[])mSetAttribs.CompletionTasks );

				// Cleared after Apply whatever its result, so a failed Apply also reports not
				// dirty. The buffer is not replaced, so values staged before Apply stay in the
				// same buffer for later Test or Apply calls; only Reset replaces it.
				mDirty = false;

				return result;
			}

			void IApplier.Reset()
			{
				mDirty = false;
				// Discards all staged values by replacing the buffer with a fresh one for the same
				// display name.
				mSetAttribs = new SetAdapterAttributes( mAdapter.SafeDisplay.Name );
			}

			/// <summary>
			/// Explicitly implemented interface members can't be called on this directly, so
			/// internal code reaches Supported, IsSupported and the list properties through this
			/// interface-typed self reference.
			/// </summary>
			private IPowerDeskCompatibleAdapterSettings ThisIPowerDeskCompatibleAdapterSettings
			{
				get
				{
					return this;
				}
			}
			
			/// <summary>
			/// Set once in the constructor and never null afterwards; every query uses its
			/// SafeDisplay.Name.
			/// </summary>
			private IPowerDeskCompatibleAdapter mAdapter;
			/// <summary>
			/// Staging buffer for all setters; created in the constructor and replaced only by
			/// Reset.
			/// </summary>
			private SetAdapterAttributes mSetAttribs;
			/// <summary>
			/// Pending-change flag: every setter sets it, and Apply and Reset clear it.
			/// </summary>
			private bool mDirty = false;
		}
    }
}
