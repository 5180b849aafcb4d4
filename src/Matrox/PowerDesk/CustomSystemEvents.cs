using System;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;

using Matrox.PowerDesk.Win32Wrapper;


namespace Matrox.PowerDesk
{
	/// <summary>
	/// Raises the system events we are interested in.
	/// </summary>
	public class CustomSystemEvents : System.MarshalByRefObject
	{
		/// <summary>
		/// This is the single shared instance. Every static event below adds and removes its
		/// handlers here, so it must be set before any subscription; the static constructor does
		/// that.
		/// </summary>
		private static CustomSystemEvents sEvents;
		private CustomSystemEventsNativeWindow mWindow;

		/// <summary>
		/// This delegate shouldn't be used. It is defined to avoid name confusion
		/// with the DisplayChanged event.
		/// </summary>
		public static event EventHandler DeviceChanged
		{
			add { sEvents.DeviceChangedInternal += value; }
			remove { sEvents.DeviceChangedInternal -= value; }
		}

		/// <summary>
		/// This event is raised before the DisplayChanged event. Use it if you have
		/// to perform something before any other part of the application metadata
		/// are updated after a DisplayChange.
		/// </summary>
		public static event EventHandler FirstChanceDisplayChanged
		{
			add { sEvents.FirstChanceDisplayChangedInternal += value; }
			remove { sEvents.FirstChanceDisplayChangedInternal -= value; }
		}

		/// <summary>
		/// This event is raised after the FirstChanceDisplayChanged event once all
		/// the internals of PowerDesk that must be updated have been.
		/// </summary>
		public static event EventHandler DisplayChanged
		{
			add { sEvents.DisplayChangedInternal += value; }
			remove { sEvents.DisplayChangedInternal -= value; }
		}

		/// <summary>
		/// This event is raised when a user connects.
		/// </summary>
		public static event EventHandler UserConnect
		{
			add { sEvents.UserConnectInternal += value; }
			remove { sEvents.UserConnectInternal -= value; }
		}

		/// <summary>
		/// This event is raised when a user disconnects.
		/// </summary>
		public static event EventHandler UserDisconnect
		{
			add { sEvents.UserDisconnectInternal += value; }
			remove { sEvents.UserDisconnectInternal -= value; }
		}

		/// <summary>
		/// This event is raised when a user logs on.
		/// </summary>
		public static event EventHandler UserLogOn
		{
			add { sEvents.UserLogOnInternal += value; }
			remove { sEvents.UserLogOnInternal -= value; }
		}

		/// <summary>
		/// This event is raised when a user logs off.
		/// </summary>
		public static event EventHandler UserLogOff
		{
			add { sEvents.UserLogOffInternal += value; }
			remove { sEvents.UserLogOffInternal -= value; }
		}

		/// <summary>
		/// This event is raised when a session lock.
		/// </summary>
		public static event EventHandler SessionLock
		{
			add { sEvents.SessionLockInternal += value; }
			remove { sEvents.SessionLockInternal -= value; }
		}

		/// <summary>
		/// This event is raised when a session unlock.
		/// </summary>
		public static event EventHandler SessionUnlock
		{
			add { sEvents.SessionUnlockInternal += value; }
			remove { sEvents.SessionUnlockInternal -= value; }
		}

		static CustomSystemEvents()
		{
			// The instance comes from Singleton under the full type name, with
			// CreateEventsInternal as the factory and a one-element argument array.
			sEvents = Singleton.GetInstance(typeof(CustomSystemEvents).ToString(), new SingletonCreator(CustomSystemEvents.CreateEventsInternal), new object[1]) as CustomSystemEvents;
		}

		public static MarshalByRefObject CreateEventsInternal(object[] args)
		{
			return new CustomSystemEvents();
		}

		/// <summary>
		/// Lets code in this assembly raise the same two-stage display-change sequence that a real
		/// WM_DISPLAYCHANGE raises.
		/// </summary>
		internal static void OnDisplayChange()
		{
			sEvents.OnDisplayChanged();
		}

		internal CustomSystemEvents()
		{
			// This hidden window receives the broadcast device and display messages. With default
			// CreateParams it has no parent, and its messages arrive on the thread that runs this
			// constructor. That thread must pump messages, or no event fires.
			mWindow = new CustomSystemEventsNativeWindow(this);
			// The handle must exist before the session registration below. Registration only runs
			// on Windows 5.1 or later; on older versions no session events are raised.
			// An empty caption rather than none: the X11 window system of Mono refuses a null one.
			mWindow.CreateHandle(new CreateParams() { Caption = String.Empty });

			// Register to receive session change notifications for this session only
			if (System.Environment.OSVersion.Version.CompareTo(new System.Version(5, 1)) >= 0)
				Win32System.WTSRegisterSessionNotification(mWindow.Handle, Win32System.WTS_NOTIFY.FOR_THIS_SESSION);
		}

		/// <summary>
		/// This delegate shouldn't be used. It is defined to avoid name confusion
		/// with the DisplayChanged event.
		/// </summary>
		public event EventHandler DeviceChangedInternal;

		/// <summary>
		/// This event is raised before the DisplayChanged event. Use it if you have
		/// to perform something before any other part of the application metadata
		/// are updated after a DisplayChange.
		/// </summary>
		public event EventHandler FirstChanceDisplayChangedInternal;

		/// <summary>
		/// This event is raised after the FirstChanceDisplayChanged event once all
		/// the internals of PowerDesk that must be updated have been.
		/// </summary>
		public event EventHandler DisplayChangedInternal;

		/// <summary>
		/// This event is raised when a user connects.
		/// </summary>
		public event EventHandler UserConnectInternal;

		/// <summary>
		/// This event is raised when a user disconnects.
		/// </summary>
		public event EventHandler UserDisconnectInternal;

		/// <summary>
		/// This event is raised when a user logs on.
		/// </summary>
		public event EventHandler UserLogOnInternal;

		/// <summary>
		/// This event is raised when a user logs off.
		/// </summary>
		public event EventHandler UserLogOffInternal;

		/// <summary>
		/// This event is raised when a session lock.
		/// </summary>
		public event EventHandler SessionLockInternal;

		/// <summary>
		/// This event is raised when a session unlock.
		/// </summary>
		public event EventHandler SessionUnlockInternal;

		private void WndProc(ref Message m)
		{
			// Every message, handled or not, falls through to DefWndProc at the end, so default
			// processing, including destruction, still takes place.
			switch (m.Msg)
			{
				case Win32.WM_DEVICECHANGE: // Called once a device has been added and is available, once a device has been removed
					OnDeviceChanged();
					break;

				case Win32.WM_DISPLAYCHANGE: // Called once the display has changed (resolution change...)
					OnDisplayChanged();
					break;

				case Win32.WM_WTSSESSION_CHANGE:
					// WParam carries the session change code. Codes not listed here raise nothing.
					switch ((int) m.WParam)
					{
						// Connect
						case Win32.WTS_CONSOLE_CONNECT:
						// Console and remote connections both raise UserConnect, so handlers
						// cannot tell them apart.
						case Win32.WTS_REMOTE_CONNECT:
							OnUserConnect();
							break;

						// Disconnect
						case Win32.WTS_CONSOLE_DISCONNECT:
						case Win32.WTS_REMOTE_DISCONNECT:
							OnUserDisconnect();
							break;

						// LogOn
						case Win32.WTS_SESSION_LOGON:
							OnUserLogOn();
							break;

						// LogOff
						case Win32.WTS_SESSION_LOGOFF:
							OnUserLogOff();
							break;


						// Lock
						case Win32.WTS_SESSION_LOCK:
							OnSessionLock();
							break;

						// Unlock
						case Win32.WTS_SESSION_UNLOCK:
							OnSessionUnlock();
							break;
					}
					break;

				// Unregistering uses the same version check as registering, so it is only
				// attempted where registration took place.
				case Win32.WM_DESTROY: // Called once before the window is destroyed
					// Unregister session change notifications
					if (System.Environment.OSVersion.Version.CompareTo(new System.Version(5, 1)) >= 0)
						Win32System.WTSUnRegisterSessionNotification(m.HWnd);
					break;
			}
			mWindow.DefWndProc(ref m);
		}

		/// <summary>
		/// Routes every message from the NativeWindow override back to the owning instance's
		/// WndProc.
		/// </summary>
		private class CustomSystemEventsNativeWindow : NativeWindow
		{
			private CustomSystemEvents mReference;

			public CustomSystemEventsNativeWindow(CustomSystemEvents reference)
			{
				mReference = reference;
			}

			protected override void WndProc(ref Message m)
			{
				mReference.WndProc(ref m);
			}
		}

		/// <summary>
		/// Each raiser passes this instance as sender and an empty EventArgs. With no subscribers,
		/// nothing happens.
		/// </summary>
		private void OnDeviceChanged()
		{
			if (DeviceChangedInternal != null)
				DeviceChangedInternal(this, new EventArgs());
		}

		/// <summary>
		/// All FirstChanceDisplayChanged handlers finish before any DisplayChanged handler runs.
		/// The two events' documented contract depends on this order.
		/// </summary>
		private void OnDisplayChanged()
		{
			if (FirstChanceDisplayChangedInternal != null)
				FirstChanceDisplayChangedInternal(this, new EventArgs());

			if (DisplayChangedInternal != null)
				DisplayChangedInternal(this, new EventArgs());
		}

		private void OnUserConnect()
		{
			if (UserConnectInternal != null)
				UserConnectInternal(this, new EventArgs());
		}

		private void OnUserDisconnect()
		{
			if (UserDisconnectInternal != null)
				UserDisconnectInternal(this, new EventArgs());
		}

		private void OnUserLogOn()
		{
			if (UserLogOnInternal != null)
				UserLogOnInternal(this, new EventArgs());
		}

		private void OnUserLogOff()
		{
			if (UserLogOffInternal != null)
				UserLogOffInternal(this, new EventArgs());
		}

		private void OnSessionLock()
		{
			if (SessionLockInternal != null)
				SessionLockInternal(this, new EventArgs());
		}

		private void OnSessionUnlock()
		{
			if (SessionUnlockInternal != null)
				SessionUnlockInternal(this, new EventArgs());
		}
	}
}
