/*
 * Drives the hardware-notification service and the driver's task requests through the simulated
 * machine. Each test starts from Machine.Reset, then queues panning, capability or completion-task
 * events on the Board stub, or writes an installer request into the registry. Machine.WaitFor then
 * polls until the effect shows up on the cursor, a display mode, a counter or the listeners.
 * Handlers added to the shared service are removed in finally blocks, and most tests reset the
 * machine again at the end, so later tests see neither stale listeners nor changed modes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.DriverNotify;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Plugins;
using Matrox.PowerDesk.Settings;

namespace Matrox.PowerDesk.Tests
{
	/// <summary>
	/// xUnit runs the classes of one collection one at a time, so these tests never overlap with
	/// the others that share the same simulated machine and plugin instances.
	/// </summary>
	[Collection("Host")]
	public class ServiceTests
	{
		/// <summary>
		/// Looked up in the plugin registry on every read, so each use reaches the service the host
		/// runs rather than a copy the test builds.
		/// </summary>
		private static HardwareNotifications Service
		{
			get { return (HardwareNotifications)PluginInstances.GetPlugin(typeof(HardwareNotifications)); }
		}

		[Fact]
		public void DriverEventsOfEachDisplayReachTheListeners()
		{
			Machine.Reset();
			PanningEventArgs panned = null;
			// Two panning handlers are counted apart so the test can show that removing one of
			// them leaves the other still called.
			int pans = 0, otherPans = 0, capabilityChanges = 0;
			HardwareNotifications.PanningEventHandler onPanning = delegate(object sender, PanningEventArgs e) { panned = e; pans++; };
			HardwareNotifications.PanningEventHandler onOtherPanning = delegate(object sender, PanningEventArgs e) { otherPans++; };
			HardwareNotifications.HardwareCapabilitiesChangedEventHandler onCapabilities = delegate() { capabilityChanges++; };
			// These subscriptions outlive the test unless the finally block removes them, because
			// the service is shared by the whole collection.
			Service.Panning += onPanning;
			Service.Panning += onOtherPanning;
			Service.HardwareCapabilitiesChanged += onCapabilities;
			try
			{
				// A display's events are relayed in order, so the capability change comes last.
				Board.QueuePanning(@"\\.\DISPLAY2", new Rectangle(1400, 100, 640, 480));
				Board.QueueHardwareCapabilitiesChanged(@"\\.\DISPLAY2");
				// The test waits on the capability counter rather than the panning one: since
				// DISPLAY2's events come in order, by the time the count reaches 1 the panning has
				// already been delivered.
				Machine.WaitFor(() => capabilityChanges == 1, "panning");
				Assert.Equal(new Rectangle(1400, 100, 640, 480), panned.VisibleArea);
				Assert.Equal(@"\\.\DISPLAY2", panned.AttDisplay.Name);
				Assert.Equal(1, pans);
				Assert.Equal(1, otherPans);

				// After this, only onPanning hears the next pan, so pans goes to 2 while otherPans
				// stays at 1.
				Service.Panning -= onOtherPanning;
				Board.QueuePanning(@"\\.\DISPLAY2", new Rectangle(1300, 50, 640, 480));
				Board.QueueHardwareCapabilitiesChanged(@"\\.\DISPLAY2");
				Machine.WaitFor(() => capabilityChanges == 2, "panning again");
				Assert.Equal(2, pans);
				Assert.Equal(1, otherPans);

				// A display attached later gets its watcher on the display change.
				Display.FromName(@"\\.\DISPLAY3").AttachedToDesktop = true;
				// Attaching DISPLAY3 adds a third watcher, and its capability event then raises
				// the counter from 2 to 3.
				Assert.Equal(3, Service.DisplaysNotification.Length);
				Board.QueueHardwareCapabilitiesChanged(@"\\.\DISPLAY3");
				Machine.WaitFor(() => capabilityChanges == 3, "capabilities changed");
			}
			finally
			{
				Service.Panning -= onPanning;
				Service.Panning -= onOtherPanning;
				Service.HardwareCapabilitiesChanged -= onCapabilities;
				Machine.Reset();
			}
		}

		[Fact]
		public void TasksTheDriverAsksForAreExecuted()
		{
			Machine.Reset();
			int flags, granted;
			// A snapshot of the stub's restart-request count, because that count is not cleared
			// between tests; flags and granted are ignored here.
			int reboots = Machine.StubGetExitWindowsRequest(out flags, out granted);

			Board.QueueCompletionTask(@"\\.\DISPLAY2", Board.CompletionTask((int)CompletionTaskId.SetCursorPosition, 1, 0, 0, 0, 0, 30, 40));
			// The task's (30,40) is relative to DISPLAY2, so (1310,40) means the display starts at
			// x = 1280.
			Machine.WaitFor(() => Machine.WindowsCursor() == new Point(1310, 40), "the cursor placed on DISPLAY2");
			Board.QueueCompletionTask(@"\\.\DISPLAY2", Board.CompletionTask((int)CompletionTaskId.ModeChange, 1, 800, 600, 16, 60, 0, 0));
			IAttachedDisplay second = AttachedDisplay.FromDisplay(Display.FromName(@"\\.\DISPLAY2"));
			Machine.WaitFor(() => second.Mode.Size == new Size(800, 600), "the mode change");
			Assert.Equal(16, second.Mode.PixelDepth);
			Board.QueueCompletionTask(@"\\.\DISPLAY1", Board.CompletionTask((int)CompletionTaskId.Reboot, 0, 0, 0, 0, 0, 0, 0));
			// Passes once exactly one more restart request than the snapshot has been recorded.
			Machine.WaitFor(() => Machine.StubGetExitWindowsRequest(out flags, out granted) == reboots + 1, "the restart request");
			Machine.Reset();
		}

		[Fact]
		public void PanLockKeepsTheCursorInTheVisibleArea()
		{
			Machine.Reset();
			Board.QueuePanning(@"\\.\DISPLAY1", new Rectangle(100, 100, 640, 480));
			// The cursor is placed from the singleton thread at (1000,900), well outside the
			// 640x480 area panned to at (100,100).
			SingletonThread.Invoke(new MethodInvoker(delegate() { System.Windows.Forms.Cursor.Position = new Point(1000, 900); }), null);

			Board.QueueCompletionTask(@"\\.\DISPLAY1", Board.CompletionTask(7, 0, 0, 0, 0, 0, 0, 0));
			// The last pixel of the visible area is 100 + 640 - 1 = 739 across and 100 + 480 - 1 =
			// 579 down.
			Machine.WaitFor(() => System.Windows.Forms.Cursor.Position == new Point(739, 579), "the cursor clamped to the last pixel");
			Machine.Reset();
		}

		[Fact]
		public void WindowsOfTheTrackedProcessAreSentRelativeToTheirDisplay()
		{
			Machine.Reset();
			Board.RequestWindowTracking(@"\\.\DISPLAY1", Process.GetCurrentProcess().Id);
			Machine.WaitFor(() => Board.WindowTrackingEnabled(@"\\.\DISPLAY1"), "window tracking on");

			gcWindowData[] windows = Board.WindowList(@"\\.\DISPLAY1");
			Assert.Equal(Process.GetCurrentProcess().ProcessName, Board.WindowListProcess(@"\\.\DISPLAY1"));
			// The application window with its child, and the tool window mapped onto DISPLAY2;
			// buttons, tooltips, empty windows and other processes' windows are left out.
			Assert.Contains(windows, w => w.pRectWindow.left == 100 && w.pRectWindow.top == 100 && w.pRectWindow.right == 900);
			Assert.Contains(windows, w => w.pRectWindow.left == 110 && w.pRectWindow.top == 140);
			Assert.Contains(windows, w => w.pRectWindow.left == 120 && w.pRectWindow.top == 200 && w.pRectWindow.right == 620);
			// With exactly three entries, no other window of this process was sent.
			Assert.Equal(3, windows.Length);

			// Process id 0 turns tracking off again for DISPLAY1.
			Board.RequestWindowTracking(@"\\.\DISPLAY1", 0);
			Machine.WaitFor(() => !Board.WindowTrackingEnabled(@"\\.\DISPLAY1"), "window tracking off");
		}

		[Fact]
		public void SetupTasksActOnceOnTheInstallerRequest()
		{
			Machine.Reset();
			IStartable setup = (IStartable)PluginInstances.GetPlugin(typeof(Tasks.SetupTasks));
			RegistryKey request = Registry.LocalMachine.CreateSubKey(MatroxKeys.SetupTasks);
			// One more than the processed count, so the service treats this request as new.
			int count = 1 + (int)UserSharedSettings.GetSettingsEditor().GetSetting("SetupTasksProcessedCount", 0);
			request.SetValue("RequestCount", count);
			// Each size is packed as two 16-bit halves; for example, (1152 << 16) | 900 =
			// 75,498,372.
			request.SetValue("AttachPrimaryDisplays", (1152 << 16) | 900);
			request.SetValue("AttachSecondaryDisplays", (1024 << 16) | 768);
			request.SetValue("EnableMerge", 1);
			try
			{
				Assert.True(setup.Initialize());
				// The nearest modes: 1152x864 on the first display, 1024x768 beside it on the others.
				Assert.Equal(new Size(1152, 864), AttachedDisplay.FromDisplay(Display.FromName(@"\\.\DISPLAY1")).Mode.Size);
				Assert.Equal(new Rectangle(2304, 0, 1024, 768), AttachedDisplay.FromDisplay(Display.FromName(@"\\.\DISPLAY3")).Area);
				Assert.Equal(new Size(1024, 768), AttachedDisplay.FromDisplay(Display.FromName(@"\\.\DISPLAY2")).Mode.Size);
				Assert.Equal(DesktopMode.Merge2, PowerDeskCompatibleAdapterSettings.FromAdapter(PowerDeskCompatibleAdapter.All[0]).DesktopMode);
				// Recording the request count as processed is what makes the second Initialize
				// below do nothing.
				Assert.Equal(count, UserSharedSettings.GetSettingsEditor().GetSetting("SetupTasksProcessedCount"));

				// Processed already: a second start leaves the machine alone.
				Machine.Reset();
				// The reset detached DISPLAY3 again, and it stays detached because the request
				// count has not changed.
				Assert.True(setup.Initialize());
				Assert.False(Display.FromName(@"\\.\DISPLAY3").AttachedToDesktop);
			}
			finally
			{
				// Removing the request key keeps the installer request from being handled by any
				// later start.
				Registry.LocalMachine.DeleteSubKeyTree(MatroxKeys.SetupTasks);
				Machine.Reset();
			}
		}
	}
}
