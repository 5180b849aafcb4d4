using System;
using System.Collections;
using System.Runtime.Remoting;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Notifications is in charge of managing the multiple handler, an event may have.
    ///	It's not working for static delegate right now, so don't try to use it like this
    ///	XML::getInstance().ElementChanged += new ElementChangedHandler( XMLUpdated );
	/// </summary>
	public class Notifications
	{
		/// <summary>
		/// Key passed to Singleton.GetInstance to find the shared instance.
		/// </summary>
		private const string NotificationsId = "Notifications.Singleton";

		#region Class NotificationsSingleton : MarshalByRefObject

		/// <summary>
		/// Handlers are stored by notification type, then by instance, with one combined delegate
		/// per pair. Adding the same handler twice registers it twice, and it will then run twice
		/// per Notify.
		/// </summary>
		private class NotificationsSingleton : MarshalByRefObject
		{
			public void Add( object type, object instance, Delegate handler )
			{
				// Create the notification list for the notification type if neccessary
				if( mHandlers[type] == null )
				{
					mHandlers[type] = new Hashtable();
				}

				Hashtable instanceTable = (Hashtable)mHandlers[type];
				instanceTable[instance] = Delegate.Combine( (Delegate)instanceTable[instance], handler );
			}

			/// <summary>
			/// Does nothing for an unknown type. Removing the last handler leaves null, which
			/// Notify treats as no handlers.
			/// </summary>
			public void Remove( object type, object instance, Delegate handler )
			{
				Hashtable instanceTable = (Hashtable)mHandlers[type];
                // Try and remove the handler
                if (instanceTable != null && instanceTable.ContainsKey(instance))
				    instanceTable[instance] = Delegate.Remove( (Delegate)instanceTable[instance], handler );
			}

			/// <summary>
			/// Only the handlers registered for this exact type and instance run. args must match
			/// the delegate parameters. A throwing handler stops the rest of its chain. The
			/// exception arrives wrapped in TargetInvocationException, is logged, and is not
			/// rethrown.
			/// </summary>
			public void Notify( object type, object instance, object[] args )
			{
				Hashtable instanceTable = (Hashtable)mHandlers[type];
                if (instanceTable != null && instanceTable[instance] != null)
                {
                    try
                    {
                        ((Delegate)instanceTable[instance]).DynamicInvoke(args);
                    }
                    catch (Exception e)
                    {
                        // log it out, to be sure
                        DiagnosticLog.LogException(e);
                    }
                }
			}

			Hashtable mHandlers = new Hashtable();
		}

		#endregion

		static NotificationsSingleton sSingleton = null;

		public static void Add( object type, object instance, Delegate handler )
		{
			GetSingleton().Add( type, instance, handler );
		}

		public static void Remove( object type, object instance, Delegate handler )
		{
			GetSingleton().Remove( type, instance, handler );
		}

		public static void Notify( object type, object instance, object[] args )
		{
			GetSingleton().Notify( type, instance, args );
		}

		private static NotificationsSingleton GetSingleton()
		{
			if( sSingleton == null )
			{
				// local cast
				sSingleton = (NotificationsSingleton) Singleton.GetInstance( NotificationsId,
					new SingletonCreator(CreateNotification), new object[1] );
			}

			return sSingleton;
		}

		/// <summary>
		/// args is ignored.
		/// </summary>
		public static MarshalByRefObject CreateNotification( object[] args )
		{
			return new NotificationsSingleton();
		}
	}
}
