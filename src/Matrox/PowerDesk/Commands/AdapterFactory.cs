/*
 * Wraps display adapters that have at least one display attached to the desktop in a serializable
 * wrapper that passes the adapter's properties through and also lists its attached displays.
 * GetAttachedAdapters walks AdapterProvider.GetAdapters, keeps adapters with an attached display
 * and wraps each one through CreateAttached. A wrapper is checked for usability
 * (AdapterProvider.IsValid plus HasAttachedDisplay) when it is built and again each time
 * AttachedDisplays is read, and the check throws ApplicationException when it fails. Valid reports
 * the same check without throwing. AsAttached accepts an object only when its exact runtime type
 * is the wrapper.
 */
using System;
using System.Collections;

using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.Commands
{

	public sealed class AdapterFactory	// Allow no inheritance
	{
		/// <summary>
		/// Marked serializable so a wrapper can be stored and later turned back into an
		/// IAttachedDisplayList through AsAttached.
		/// </summary>
		[Serializable]
		private class AttachedAdapter : IAttachedDisplayList, IDeviceAdapter
		{
			/// <summary>
			/// Set once in the constructor and never null after it; every pass-through property
			/// reads from it.
			/// </summary>
			private IDeviceAdapter		_value;

			public AttachedAdapter( IDeviceAdapter adapter )
			{
				if ( adapter == null )
					throw new ArgumentNullException( "adapter" );
				_value = adapter;
				// Must run after _value is assigned, because the check reads Displays through this
				// wrapper; it throws, so an unusable adapter never gets a wrapper.
				AdapterFactory.EnsureValid( this );
			}
			public override string ToString()
			{
				return _value + " (Attached)";
			}
			/// <summary>
			/// Equality and hash both come from the wrapped adapter, so they agree with each other;
			/// another wrapper is compared by the adapter it wraps.
			/// </summary>
			public override bool Equals(object src)
			{
				AttachedAdapter other = src as AttachedAdapter;
				// A bare adapter is handed straight to the wrapped adapter's Equals, so a wrapper
				// can compare equal to the adapter it wraps.
				return _value.Equals( other != null ? other._value : src );
			}
			public override int GetHashCode()
			{
				return _value.GetHashCode();
			}

			#region IAdapter
		    bool IDeviceAdapter.Valid
		    {
		        // Recomputed on every read rather than stored.
		        get { return AdapterFactory.IsUsable( this ); }
		    }
		    string IDeviceAdapter.UniqueId
		    {
		        get { return _value.UniqueId; }
		    }
		    IDesktopDevice[] IDeviceAdapter.Displays
		    {
		        get { return _value.Displays; }
		    }
		    string IDeviceAdapter.Description
		    {
		        get { return _value.Description; }
		    }
		    string IDeviceAdapter.PlugAndPlayId
		    {
		        get { return _value.PlugAndPlayId; }
		    }
		    string IDeviceAdapter.VendorId
		    {
		        get { return _value.VendorId; }
		    }
		    string IDeviceAdapter.DeviceId
		    {
		        get { return _value.DeviceId; }
		    }
		    string IDeviceAdapter.SubSysId
		    {
		        get { return _value.SubSysId; }
		    }
		    string IDeviceAdapter.Rev
		    {
		        get { return _value.Rev; }
		    }
		    string IDeviceAdapter.DeviceKey
		    {
		        get { return _value.DeviceKey; }
		    }
		    AdapterFamily IDeviceAdapter.AdapterFamily
		    {
		        get { return _value.AdapterFamily; }
		    }

			#endregion

			#region IAdapterEx
			IDesktopDisplay[] IAttachedDisplayList.AttachedDisplays
			{
				get
				{
					// Re-checked here, so reading the list throws if the adapter stops passing the
					// usability check.
					AdapterFactory.EnsureValid( this );
					System.Collections.ArrayList alist = new System.Collections.ArrayList();
					foreach( IDesktopDevice each in _value.Displays )
					{
						if ( each.AttachedToDesktop )
						{
							// Displays not attached to the desktop are skipped, and the attached
							// ones keep the order in which Displays lists them.
							alist.Add( DisplayProvider.CreateAttached( each ) );
						}
					}
					return (IDesktopDisplay[])alist.ToArray( typeof(IDesktopDisplay) );
				}
			}
			#endregion
		}

		/// <summary>
		/// With the class sealed and its only constructor private, callers can use only the static
		/// members.
		/// </summary>
		private AdapterFactory()
		{}

		#region Validity check
		internal static bool IsUsable( IAttachedDisplayList adapter )
		{
			// The && short-circuits, so HasAttachedDisplay runs only for adapters that
			// AdapterProvider.IsValid accepts.
			return AdapterProvider.IsValid( (IDeviceAdapter)adapter ) && HasAttachedDisplay( (IDeviceAdapter)adapter );
		}
		internal static void EnsureValid( IAttachedDisplayList adapter )
		{
			if ( false == IsUsable( adapter ) )
			{
				// The message uses the wrapper's ToString, which is the adapter text followed by "
				// (Attached)".
				throw new ApplicationException( "Invalid adapter: " + adapter );
			}
		}
		#endregion
		#region Explicit conversion
		/// <summary>
		/// Return all adapters of the local machine that have a display attached to the desktop
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public static IAttachedDisplayList[] GetAttachedAdapters()
		{
			System.Collections.ArrayList alist = new System.Collections.ArrayList();
			foreach( IDeviceAdapter eachAdapter in AdapterProvider.GetAdapters() )
			{
				bool isAttached = false;
				// This is the same test HasAttachedDisplay makes, so the constructor's check can
				// fail only on AdapterProvider.IsValid; that exception leaves this method and no
				// partial list is returned.
				foreach( IDesktopDevice eachDisplay in eachAdapter.Displays )
				{
					if ( eachDisplay.AttachedToDesktop )
					{
						isAttached = true;
						break;
					}
				}
				if ( isAttached )
				{
					alist.Add( CreateAttached( eachAdapter ) );
				}
			}
			return (IAttachedDisplayList[])alist.ToArray( typeof( IAttachedDisplayList ) );
		}
		public static IAttachedDisplayList CreateAttached( IDeviceAdapter adapter )
		{
			return new AttachedAdapter( adapter );
		}
		public static IAttachedDisplayList AsAttached( object data )
		{
			if ( data == null )
			{
				throw new ArgumentNullException( "data" );
			}
			// Exact type match, so anything else, including a bare IDeviceAdapter, falls through
			// to the exception.
			if ( data.GetType().Equals( typeof( AttachedAdapter ) ) )
			{
				return (IAttachedDisplayList)data;
			}
			throw new ApplicationException( "Unknown serialized type" );
		}
		#endregion

		#region Validity check
		public static bool HasAttachedDisplay( IDeviceAdapter adapter )
		{
			if ( adapter == null )
				throw new ArgumentNullException( "adapter" );
			// Returns at the first attached display; an adapter with an empty Displays array gives
			// false.
			foreach( IDesktopDevice each in adapter.Displays )
			{
				if ( each.AttachedToDesktop )
					return true;
			}
			return false;
		}
		#endregion
	}
}
