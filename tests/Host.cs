using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Win32Wrapper;

// A plug-in that needs a newer PowerDesk than the library's 8.0: the plug-in scan must leave it out.
[assembly: Matrox.PowerDesk.Plugins.PowerDeskRequiredVersion("9.0")]

namespace Matrox.PowerDesk.Tests
{
	/// <summary>
	/// Runs PowerDesk.exe's own Main on an STA thread, as the program starts, once for all the
	/// tests: the channel, the SingletonThread, the services and the message loop.
	/// </summary>
	public sealed class HostFixture : IDisposable
	{
		public static int HostThreadId;
		private Thread mHost;

		public HostFixture()
		{
			mHost = new Thread(delegate() { HostThreadId = Thread.CurrentThread.ManagedThreadId; Program.Main(new string[0]); });
			mHost.SetApartmentState(ApartmentState.STA);
			mHost.IsBackground = true;
			mHost.Start();
			// The host answers once Main runs its message loop, after all services have started.
			// Until it has registered its channels and its control, asking the singletons from here
			// would fail inside their mutex or overwrite the control this thread shares with the host.
			for (int attempt = 0; ; attempt++)
			{
				Thread.Sleep(100);
				try
				{
					if (ChannelServices.RegisteredChannels.Length < 2
						|| Singleton.GetInstance("PowerDesk.SingletonThread.Control", null, null) == null)
					{
						throw new InvalidOperationException("the host has not registered its control yet");
					}
					SingletonThread.Invoke(new MethodInvoker(delegate() { }), null);
					break;
				}
				catch (Exception)
				{
					if (attempt > 300)
					{
						throw;
					}
				}
			}
			Machine.HostWindow = Machine.StubGetSessionNotificationWindow();
		}

		public void Dispose()
		{
			SingletonThread.Invoke(new MethodInvoker(Application.ExitThread), null);
			mHost.Join(10000);
		}
	}

	[CollectionDefinition("Host")]
	public class HostCollection : ICollectionFixture<HostFixture>
	{
	}

	/// <summary>
	/// The simulated machine: the state of the Windows and driver stand-ins, and what Windows
	/// would send to the host's windows.
	/// </summary>
	public static class Machine
	{
		public const int WM_DISPLAYCHANGE = 0x007E;
		public const int WM_WTSSESSION_CHANGE = 0x02B1;
		public const int WTS_SESSION_LOCK = 0x7;

		/// <summary>
		/// The host's hidden system-events window, the one it registered for session notifications.
		/// </summary>
		public static IntPtr HostWindow;

		[DllImport("libwin32stub.so")]
		private static extern void StubReset();

		[DllImport("libwin32stub.so")]
		public static extern int StubGetExitWindowsRequest(out int flags, out int granted);

		[DllImport("libwin32stub.so")]
		public static extern IntPtr StubGetSessionNotificationWindow();

		[DllImport("libwin32stub.so", CharSet = CharSet.Ansi)]
		public static extern int StubGetLastHtmlHelp(System.Text.StringBuilder file, int fileCap, System.Text.StringBuilder topic, int topicCap);

		/// <summary>
		/// Both stand-ins back to their start state, and the host told of the display change.
		/// </summary>
		public static void Reset()
		{
			StubReset();
			Board.Reset();
			SendToHost(WM_DISPLAYCHANGE, 0);
		}

		/// <summary>
		/// Where the Windows stand-in has the cursor.
		/// </summary>
		public static Point WindowsCursor()
		{
			Win32.POINTL position;
			Win32Windows.GetCursorPos(out position);
			return new Point(position.x, position.y);
		}

		/// <summary>
		/// Sends a message to the host's hidden system-events window, on the host's thread, as
		/// Windows does.
		/// </summary>
		public static void SendToHost(int message, int wParam)
		{
			Win32Stub.WindowMessages.Send(HostWindow, message, new IntPtr(wParam), IntPtr.Zero);
		}

		/// <summary>
		/// Answers the next message box the program shows by clicking the named button, as the
		/// user does; the returned function gives the text it showed.
		/// </summary>
		public static Func<string> AnswerMessageBox(string button)
		{
			string shown = null;
			Thread user = new Thread(delegate() {
				for (int i = 0; i < 200 && shown == null; i++)
				{
					Thread.Sleep(50);
					foreach (Form form in Application.OpenForms)
					{
						FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
						if (text == null || !form.Visible)
							continue;
						shown = (string)text.GetValue(form);
						form.Invoke(new MethodInvoker(delegate() {
							foreach (Control control in form.Controls)
								if (control is Button && control.Text.Replace("&", "") == button)
									((Button)control).PerformClick();
						}));
						break;
					}
				}
			});
			user.IsBackground = true;
			user.Start();
			return delegate() { user.Join(); return shown; };
		}

		/// <summary>
		/// Waits until the condition holds, or fails the test after a few seconds.
		/// </summary>
		public static void WaitFor(Func<bool> condition, string what)
		{
			for (int i = 0; i < 100 && !condition(); i++)
			{
				Thread.Sleep(50);
			}
			Assert.True(condition(), "timed out waiting for " + what);
		}
	}
}
