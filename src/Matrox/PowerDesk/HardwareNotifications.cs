using System;
using System.Collections;
using Matrox.PowerDesk.DriverNotify;
using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// summary HardwareNotification: Monitor the kernel for devices state changes
	///                               and supply appropriate control/notification 
	///                               to consumers
	/// </summary>
	///
	public class HardwareNotifications : MarshalByRefObject, IStartable
	{
		//
		// Relay notifications coming from hardware from individual display to listener
		// Currently only which display is active has changed
		//
		public delegate void HardwareCapabilitiesChangedEventHandler();
		/// <summary>
		/// Stays null while nobody is registered; UpdateDisplayNotifications checks this to decide
		/// whether a new display gets wired to the relay.
		/// </summary>
		private HardwareCapabilitiesChangedEventHandler mHardwareCapabilitiesChangedHandlers;

		//
		// Relay notification regarding panning
		//
		public delegate void PanningEventHandler ( object sender, PanningEventArgs args );
		private PanningEventHandler mPanningHandlers;

		//
		// Relay notification regarding completion of a scheduled task
		//
		internal delegate void CompletionTasksPendingHandler (object sender, CompletionTaskEventArgs args);
		private CompletionTasksPendingHandler mCompletionTasksPendingHandlers;

		/// <summary>
		/// Keyed by the display object, so each display gets exactly one notification object;
		/// entries are added but never removed here.
		/// </summary>
		private Hashtable mDisplayNotifications = new Hashtable();
		//
		// Initialization
		//
		public HardwareNotifications()
		{
		}

		//
		// Propeties
		//
		public DisplayNotifications[] DisplaysNotification
		{
			get
			{
				// Returns a snapshot copy, so callers may enumerate it while a display change adds
				// entries to the table.
				DisplayNotifications[] notifications = new DisplayNotifications[mDisplayNotifications.Count];
				mDisplayNotifications.Values.CopyTo(notifications,0);
				return notifications;
			}
		}
		//
		// Event handler handling display state/configuration changes
		//
		private void DisplayChanged(object sender,EventArgs args)
		{
			UpdateDisplayNotifications();
		}
		//
		// Build a list of notification objects, one for each compatible display
		//
		private void UpdateDisplayNotifications()
		{
			// Only adds displays not yet in the table; displays that disappear keep their
			// notification objects.
			foreach ( IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All )
			{
				foreach ( IPowerDeskCompatibleDisplay display in adapter.PowerDeskCompatibleDisplays )
				{
					//
					// Create notification object instance for display not already in the list
					//
					if (!mDisplayNotifications.ContainsKey(display))
					{
						DisplayNotifications notification = new DisplayNotifications(display);
						// Setup event handler if required
						if (mPanningHandlers != null)
						{
							// New displays are wired only for events that already have listeners,
							// matching what the add accessors did for existing displays.
							notification.Panning += new DisplayNotifications.DisplayPanningHandler(DisplayPanningEventHandler);						
						}
						if (mHardwareCapabilitiesChangedHandlers != null)
						{
							notification.HardwareCapabilitiesChanged += new DisplayNotifications.HardwareCapabilitiesChangedHandler(DisplayHardwareCapabilitiesChangedEventHandler);
						}
						if (mCompletionTasksPendingHandlers != null)
						{
							notification.CompletionTasksPending += new DisplayNotifications.CompletionTasksPendingHandler(CompletionTasksPendingEventHandler);
						}
						mDisplayNotifications.Add(display,notification);
					}
				}
			}
		}
		//
		// Register for panning notifications
		//
		public event PanningEventHandler Panning
		{
			add
			{
				// The first listener hooks the relay on every display; later listeners share it.
				if (mPanningHandlers==null)
				{
					// Add event notification for individual display		
					foreach ( DisplayNotifications displayNotification in mDisplayNotifications.Values )
					{
						displayNotification.Panning += new DisplayNotifications.DisplayPanningHandler(DisplayPanningEventHandler);						
					}
				}
				mPanningHandlers += value;
			}
			remove
			{
				mPanningHandlers -= value;
				// The per-display relays are unhooked when the last listener leaves.
				if (mPanningHandlers==null)
				{
					// Remove individual event for each display if no registration
					foreach ( DisplayNotifications displayNotification in mDisplayNotifications.Values )
					{
						displayNotification.Panning -= new DisplayNotifications.DisplayPanningHandler(DisplayPanningEventHandler);						
					}
				}
			}
		}
		//
		// Trigger panning event for listeners
		//
		private void OnPanning(object sender,PanningEventArgs args)
		{
			if (mPanningHandlers!=null)
			{
				mPanningHandlers(sender,args);
			}
		}
		//
		// Relay individual display panning event to all listeners
		//
		private void DisplayPanningEventHandler ( object sender, PanningEventArgs args )
		{
			// Listeners see this object as the sender, not the individual display's notification
			// object.
			OnPanning(this, args);
		}
		//
		// Register for hardware capabilities notification 
		//
		public event HardwareCapabilitiesChangedEventHandler HardwareCapabilitiesChanged
		{
			add
			{
				// Same add/remove bookkeeping as Panning: one relay per display while anyone
				// listens.
				if (mHardwareCapabilitiesChangedHandlers==null)
				{
					// Add event notification for individual display		
					foreach ( DisplayNotifications displayNotification in mDisplayNotifications.Values )
					{
						displayNotification.HardwareCapabilitiesChanged += new DisplayNotifications.HardwareCapabilitiesChangedHandler(DisplayHardwareCapabilitiesChangedEventHandler);						
					}
				}
				mHardwareCapabilitiesChangedHandlers += value;
			}
			remove
			{
				mHardwareCapabilitiesChangedHandlers -= value;
				if (mHardwareCapabilitiesChangedHandlers==null)
				{
					// Remove individual event for each display if no registration
					foreach ( DisplayNotifications displayNotification in mDisplayNotifications.Values )
					{
						displayNotification.HardwareCapabilitiesChanged -= new DisplayNotifications.HardwareCapabilitiesChangedHandler(DisplayHardwareCapabilitiesChangedEventHandler);						
					}
				}
			}
		}
		//
		// Relay individual display hardware capabilities changed event to all listeners
		//
		private void DisplayHardwareCapabilitiesChangedEventHandler ()
		{
			if (mHardwareCapabilitiesChangedHandlers !=null)
			{
				// No sender or arguments are passed, so listeners cannot tell which display
				// changed.
				mHardwareCapabilitiesChangedHandlers ();
			}
		}

		internal event CompletionTasksPendingHandler CompletionTasksPending
		{
			add
			{
				// Same add/remove bookkeeping as Panning, with this object passed as sender by the
				// relay.
				if (mCompletionTasksPendingHandlers==null)
				{
					// Add event notification for individual display		
					foreach ( DisplayNotifications displayNotification in mDisplayNotifications.Values )
					{
						displayNotification.CompletionTasksPending += new DisplayNotifications.CompletionTasksPendingHandler(CompletionTasksPendingEventHandler);						
					}
				}
				mCompletionTasksPendingHandlers += value;
			}
			remove
			{
				mCompletionTasksPendingHandlers -= value;
				if (mCompletionTasksPendingHandlers==null)
				{
					// Remove individual event for each display if no registration
					foreach ( DisplayNotifications displayNotification in mDisplayNotifications.Values )
					{
						displayNotification.CompletionTasksPending -= new DisplayNotifications.CompletionTasksPendingHandler(CompletionTasksPendingEventHandler);						
					}
				}
			}
		}
		//
		// Completion of a scheduled task
		//
		private void OnCompletionTasksPending(object sender,CompletionTaskEventArgs args)
		{
			if (mCompletionTasksPendingHandlers !=null)
			{
				mCompletionTasksPendingHandlers(sender,args);
			}
		}
		//
		// Relay individual display completion tasks pending event to all listeners
		//
		private void CompletionTasksPendingEventHandler(object sender,CompletionTaskEventArgs args)
		{
			OnCompletionTasksPending(this,args);
		}

		#region IStartable Members
		//
		// Initialize component
		//
		public bool Initialize()
		{

			// Create notification object for individual displays
			UpdateDisplayNotifications();
			// Add event handler for significant display state/configuration changes 
			CustomSystemEvents.DisplayChanged += new EventHandler(DisplayChanged);

			return true;
		}
		//
		// Start the component
		//
		public bool Start()
		{
			return true;
		}
		//
		// Stop the component
		//
		public void Stop()
		{
			foreach ( DisplayNotifications displayNotification in mDisplayNotifications.Values )
			{
				// The table is not cleared, so the disposed objects are still returned by
				// DisplaysNotification after Stop.
				displayNotification.Dispose();
			}
			// A new delegate over the same method compares equal, so this removes the handler
			// added in Initialize.
			CustomSystemEvents.DisplayChanged  -= new EventHandler(DisplayChanged);
		}
		#endregion
	} // Class HardwareNotification
} // Namespace Matrox.PowerDesk
