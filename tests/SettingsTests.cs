/*
 * Checks how staged adapter, display, output and proc-amp settings reach the simulated driver
 * through Applier, and how completion tasks are built from driver data and run. A setting written
 * on a settings object is held there until Applier.Apply commits it. Re-reading with FromAdapter,
 * FromDisplay or FromOutput shows the committed value, and the settings-changed event counts how
 * often a commit was announced. Tasks that need a restart are saved to a file in the user's
 * PowerDesk folder and run by the reboot plugins at the next Initialize. Every test begins with
 * Machine.Reset, so each starts from the same default board state.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Win32Wrapper;

namespace Matrox.PowerDesk.Tests
{
	/// <summary>
	/// xUnit serializes the tests of one collection, so these tests never run while other tests are
	/// changing the same simulated board.
	/// </summary>
	[Collection("Host")]
	public class SettingsTests
	{
		/// <summary>
		/// The first adapter of the simulated machine; every adapter test here works on this one.
		/// </summary>
		private static IPowerDeskCompatibleAdapter Board0
		{
			get { return PowerDeskCompatibleAdapter.All[0]; }
		}

		/// <summary>
		/// The file that holds the tasks waiting for a restart; the tests check for it, delete it
		/// or fill it by hand.
		/// </summary>
		private static string PostRebootFile
		{
			get { return UserSharedDirectories.CurrentPowerDesk.FullName + "\\CompletionTasks.dat"; }
		}

		/// <summary>
		/// Returns the stub's running count of restart requests. The count is not reset between
		/// tests, so callers compare against a snapshot taken before the action.
		/// </summary>
		private static int Reboots()
		{
			int flags, granted;
			return Machine.StubGetExitWindowsRequest(out flags, out granted);
		}

		[Fact]
		public void AdapterSettingsAreAppliedThroughTheApplierAndAnnounced()
		{
			Machine.Reset();
			IPowerDeskCompatibleAdapterSettings settings = PowerDeskCompatibleAdapterSettings.FromAdapter(Board0);
			int changes = 0;
			AdapterSettingsChangeHandler changed = delegate(object sender) { changes++; };
			settings.AdapterSettingsChanged += changed;

			// Registration can be read but not changed, which is why setting it below throws
			// InvalidOperationException.
			Assert.True(settings.IsSupported(PowerDeskCompatibleAdapterSettingsId.Registration));
			Assert.False(settings.IsAdjustable(PowerDeskCompatibleAdapterSettingsId.Registration));
			settings.BusMastering = false;
			settings.AGPSpeed = AGPSpeed.AGP_2x;
			settings.DXFullScreenAntiAliasing = DXFullScreenAntiAliasing.Force4X;
			// Staged only: the board still reports the committed values.
			Assert.True(settings.BusMastering);
			// Apply commits the three staged values together, and the handler sees them as one
			// change.
			Assert.True(Applier.Apply(settings));

			IPowerDeskCompatibleAdapterSettings reread = PowerDeskCompatibleAdapterSettings.FromAdapter(Board0);
			Assert.False(reread.BusMastering);
			Assert.Equal(AGPSpeed.AGP_2x, reread.AGPSpeed);
			Assert.Equal(DXFullScreenAntiAliasing.Force4X, reread.DXFullScreenAntiAliasing);
			Assert.Equal(DXFullScreenAntiAliasing.Use4X, reread.DefaultDXFullScreenAntiAliasing);
			// Exactly one event for three changed properties: the event is raised per commit, not
			// per property.
			Assert.Equal(1, changes);
			settings.AdapterSettingsChanged -= changed;
		}

		[Fact]
		public void AdapterSettingsRefuseWhatTheBoardDoesNotOffer()
		{
			Machine.Reset();
			IPowerDeskCompatibleAdapterSettings settings = PowerDeskCompatibleAdapterSettings.FromAdapter(Board0);

			// The setter rejects a setting that is supported but not adjustable.
			Assert.Throws<InvalidOperationException>(delegate() { settings.Registration = false; });
			// An AGP speed the board does not offer is rejected with ArgumentException; the same
			// happens below for Merge3.
			Assert.Throws<ArgumentException>(delegate() { settings.AGPSpeed = AGPSpeed.AGP_1x; });
			Assert.DoesNotContain(DesktopMode.Merge3, settings.SupportedDesktopModes);
			Assert.Throws<ArgumentException>(delegate() { settings.DesktopMode = DesktopMode.Merge3; });

			// A value the driver refuses fails the apply and commits nothing, not even the others.
			settings.BusMastering = false;
			// The driver refuses a gamma of 99, so the whole Apply fails.
			settings.DesktopTextAntiAliasingGamma = 99;
			Assert.False(Applier.Apply(settings));
			// The fresh read shows that BusMastering, though valid on its own, was not committed
			// either.
			Assert.True(PowerDeskCompatibleAdapterSettings.FromAdapter(Board0).BusMastering);
		}

		[Fact]
		public void DesktopModeRoundTripsThroughTheDisplaySetup()
		{
			Machine.Reset();
			foreach (DesktopMode mode in Enum.GetValues(typeof(DesktopMode)))
			{
				// Every DesktopMode value must map to a display setup and back unchanged, or the
				// mode read back after Apply would differ from the one set.
				Assert.Equal(mode, DesktopModeConverter.FromDisplaySetup(DesktopModeConverter.FromDesktopMode(mode)));
			}
			IPowerDeskCompatibleAdapterSettings settings = PowerDeskCompatibleAdapterSettings.FromAdapter(Board0);
			// MultiDisplayFeatureOnThird is the mode the board reports after Machine.Reset.
			Assert.Equal(DesktopMode.MultiDisplayFeatureOnThird, settings.DesktopMode);

			settings.DesktopMode = DesktopMode.Merge2;
			Assert.True(Applier.Apply(settings));
			Assert.Equal(DesktopMode.Merge2, PowerDeskCompatibleAdapterSettings.FromAdapter(Board0).DesktopMode);
			// The committed DisplaySetup equals the converter's value for Merge2.
			Assert.Equal(DesktopModeConverter.FromDesktopMode(DesktopMode.Merge2), PowerDeskCompatibleAdapterSettings.FromAdapter(Board0).DisplaySetup);
			Machine.Reset();
		}

		[Fact]
		public void DisplaySettingsAreAppliedPerDisplay()
		{
			Machine.Reset();
			IPowerDeskCompatibleDisplay second = PowerDeskCompatibleDisplay.All[1];
			IPowerDeskCompatibleDisplaySettings settings = PowerDeskCompatibleDisplaySettings.FromDisplay(second);
			int changes = 0;
			DisplaySettingsChangeHandler changed = delegate(object sender) { changes++; };
			settings.DisplaySettingsChanged += changed;

			settings.Portrait = true;
			settings.DeviceBitmapCaching = false;
			// Only the second display's settings are staged, so only that display should change.
			Assert.True(Applier.Apply(settings));
			settings.DisplaySettingsChanged -= changed;

			IPowerDeskCompatibleDisplaySettings reread = PowerDeskCompatibleDisplaySettings.FromDisplay(second);
			Assert.True(reread.Portrait);
			Assert.False(reread.DeviceBitmapCaching);
			// The first display stays in landscape, which shows the portrait setting was not
			// applied board-wide.
			Assert.False(PowerDeskCompatibleDisplaySettings.FromDisplay(PowerDeskCompatibleDisplay.All[0]).Portrait);
			Assert.Equal(1, changes);
			// Setting a value the display does not let you adjust throws, and the throw comes at
			// once, not at Apply.
			Assert.Throws<InvalidOperationException>(delegate() { settings.AlternateFillPolygons = true; });
		}

		[Fact]
		public void TvStandardIsSetOnTheTvOutputOnly()
		{
			Machine.Reset();
			// On this board, Outputs[2] is the TV output and Outputs[0] a monitor.
			IOutputSettings tv = OutputSettings.FromOutput(Board0.Outputs[2]);
			IOutputSettings monitor = OutputSettings.FromOutput(Board0.Outputs[0]);
			int changes = 0;
			OutputSettingsChangeHandler changed = delegate(object sender) { changes++; };
			tv.OutputSettingsChanged += changed;

			Assert.Equal(TVStandard.PAL, tv.TVStandard);
			// Only NTSC and PAL are offered, so PAL60 is refused by the setter below.
			Assert.Equal(new TVStandard[] { TVStandard.NTSC, TVStandard.PAL }, tv.SupportedTVStandards);
			Assert.Throws<ArgumentException>(delegate() { tv.TVStandard = TVStandard.PAL60; });
			tv.TVStandard = TVStandard.NTSC;
			Assert.True(Applier.Apply(tv));
			tv.OutputSettingsChanged -= changed;

			Assert.Equal(TVStandard.NTSC, OutputSettings.FromOutput(Board0.Outputs[2]).TVStandard);
			Assert.Equal(1, changes);
			Assert.False(monitor.IsSupported(OutputSettingsId.TVStandard));
			// On an output without the setting, even reading it throws.
			Assert.Throws<InvalidOperationException>(delegate() { TVStandard standard = monitor.TVStandard; });
		}

		[Fact]
		public void ProcAmpValuesReachTheDriver()
		{
			Machine.Reset();
			IProcAmp[] video = ProcAmp.GetSupported(Board0, ProcAmpCategory.VideoOnMonitor);
			// The brightness control is used as the example; its Default, Increment and Maximum
			// drive the values below.
			IProcAmp brightness = Array.Find(video, p => p.Type == ProcAmpType.Brightness);

			Assert.DoesNotContain(video, p => p.Type == ProcAmpType.AntiFlicker);
			Assert.Equal(video.Length, ProcAmp.GetAdjustable(Board0, ProcAmpCategory.VideoOnMonitor).Length);
			Assert.Contains(ProcAmp.GetSupported(Board0, ProcAmpCategory.DesktopOnTV), p => p.Type == ProcAmpType.AntiFlicker);

			// One step above the default, so the value sent differs from what the reset left.
			int target = brightness.Default + brightness.Increment;
			brightness.Current = target;
			// A fresh GetSupported list is read at the same index, which assumes the list keeps
			// its order between calls.
			Assert.Equal(target, ProcAmp.GetSupported(Board0, ProcAmpCategory.VideoOnMonitor)[Array.IndexOf(video, brightness)].Current);
			// Out of range: the driver keeps the value it had.
			brightness.Current = brightness.Maximum + 1;
			// Maximum + 1 is out of range, and reading back still gives the step set before.
			Assert.Equal(target, brightness.Current);
		}

		[Fact]
		public void SeveralApplicablesAreTestedThenAppliedTogether()
		{
			Machine.Reset();
			IPowerDeskCompatibleAdapterSettings adapter = PowerDeskCompatibleAdapterSettings.FromAdapter(Board0);
			IPowerDeskCompatibleDisplaySettings display = PowerDeskCompatibleDisplaySettings.FromDisplay(PowerDeskCompatibleDisplay.All[0]);
			int done = 0;
			ApplierEventHandler onDone = delegate() { done++; };
			Applier.Done += onDone;

			adapter.OverlaySupport = OverlaySupport.Off;
			display.DeviceBitmapCaching = false;
			// Test checks without committing; with reset, the staged values are dropped.
			Assert.True(Applier.Test(new object[] { adapter, display }, false));
			Assert.Equal(OverlaySupport.On, PowerDeskCompatibleAdapterSettings.FromAdapter(Board0).OverlaySupport);
			Assert.True(Applier.Apply(new object[] { adapter, display }));
			Assert.Equal(OverlaySupport.Off, PowerDeskCompatibleAdapterSettings.FromAdapter(Board0).OverlaySupport);
			Assert.False(PowerDeskCompatibleDisplaySettings.FromDisplay(PowerDeskCompatibleDisplay.All[0]).DeviceBitmapCaching);

			adapter.OverlaySupport = OverlaySupport.On;
			// With reset true, the staged On is dropped after the check, so the Apply that follows
			// has nothing new to commit and the board stays Off.
			Assert.True(Applier.Test(adapter, true));
			Assert.True(Applier.Apply(adapter));
			Assert.Equal(OverlaySupport.Off, PowerDeskCompatibleAdapterSettings.FromAdapter(Board0).OverlaySupport);
			// Two Done events over the two Tests and two Applies; Working is false once they have
			// finished.
			Assert.Equal(2, done);
			Assert.False(Applier.Working);
			Applier.Done -= onDone;
		}

		/// <summary>
		/// A task of no part of the library.
		/// </summary>
		[Serializable]
		private class ForeignTask : ICompletionTask
		{
			/// <summary>
			/// Static, so it still records a run after a task instance deserialized from the file
			/// has gone.
			/// </summary>
			public static bool Executed;
			public bool NeedsPrompting { get { return false; } }
			public string Description { get { return ""; } }
			public bool Reboots { get { return false; } }
			/// <summary>
			/// Sets the flag, so any run of this task would show up in the assertion later.
			/// </summary>
			public bool Execute() { Executed = true; return true; }
		}

		[Fact]
		public void TasksAfterARebootWaitForTheNextStart()
		{
			Machine.Reset();
			// Deleting first makes the File.Exists check below show a file created by this test,
			// not one left by another; File.Delete does not throw when the file is missing.
			File.Delete(PostRebootFile);
			IPowerDeskCompatibleAdapterSettings settings = PowerDeskCompatibleAdapterSettings.FromAdapter(Board0);
			int reboots = Reboots();

			// The layout change asks for a display reset and a mode-list rebuild; the 10-bit frame
			// buffer for a restart, then a display reset.
			settings.DesktopMode = DesktopMode.SingleNoFeature;
			settings.DX10BitsFrameBuffer = DX10BitsFrameBuffer.On;
			Assert.True(Applier.Apply(settings));

			int flags, granted;
			Assert.Equal(reboots + 1, Machine.StubGetExitWindowsRequest(out flags, out granted));
			// The restart is asked for as a reboot that also forces hung applications to close,
			// and the stub reports the privilege as granted.
			Assert.Equal((int)Win32System.ExitWindowsType.Reboot | (int)Win32System.ExitWindowsOverride.ForceIfHung, flags);
			Assert.Equal(1, granted);
			Assert.True(File.Exists(PostRebootFile));

			// The next start runs them once: the second copy of the service finds nothing.
			Assert.True(((IStartable)Plugins.PluginInstances.GetPlugin(typeof(Tasks.CompletionTasksAtReboot))).Initialize());
			// The reboot-task plugin deletes the file after running it, so the tasks run once.
			Assert.False(File.Exists(PostRebootFile));
			// The second reboot plugin still starts successfully when there is no task file.
			Assert.True(((IStartable)Plugins.PluginInstances.GetPlugin(typeof(TasksAtReboot))).Initialize());

			// A task file that holds a type of no part of the library is dropped unread.
			using (FileStream stream = File.Create(PostRebootFile))
				new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new ICompletionTask[] { new ForeignTask() });
			// The file is built by hand with BinaryFormatter, holding an array with a ForeignTask
			// from this test assembly.
			Assert.True(((IStartable)Plugins.PluginInstances.GetPlugin(typeof(Tasks.CompletionTasksAtReboot))).Initialize());
			// Not executed, and the file is deleted anyway, so the task is never kept for a later
			// start.
			Assert.False(ForeignTask.Executed);
			Assert.False(File.Exists(PostRebootFile));
			Machine.Reset();
		}

		[Fact]
		public void PromptAndApplyAsksBeforeARestart()
		{
			Machine.Reset();
			File.Delete(PostRebootFile);
			IPowerDeskCompatibleAdapterSettings settings = PowerDeskCompatibleAdapterSettings.FromAdapter(Board0);
			int reboots = Reboots();

			settings.Desktop10bits = Desktop10bits.On;
			// Sets the next message box answer in the stub and returns a function that gives the
			// text that was shown.
			Func<string> shown = Machine.AnswerMessageBox("No");
			Assert.False(Applier.PromptAndApply(settings));
			// The prompt lists the restart as a bullet; carriage returns are removed so the
			// comparison does not depend on line endings.
			Assert.Equal("Applying these changes will also:\n\n - Restart the computer\n\nDo you want to continue?", shown().Replace("\r", ""));
			// Refused: nothing applied, and the staged value is dropped.
			Assert.Equal(Desktop10bits.Off, PowerDeskCompatibleAdapterSettings.FromAdapter(Board0).Desktop10bits);
			// IsDirty is false, so nothing stays staged on the object after the refusal.
			Assert.False(((IApplier)settings).IsDirty);

			settings.Desktop10bits = Desktop10bits.On;
			shown = Machine.AnswerMessageBox("Yes");
			Assert.True(Applier.PromptAndApply(settings));
			Assert.NotNull(shown());
			Assert.Equal(Desktop10bits.On, PowerDeskCompatibleAdapterSettings.FromAdapter(Board0).Desktop10bits);
			// Accepting the prompt applies the setting and asks for exactly one restart.
			Assert.Equal(reboots + 1, Reboots());
			// Removes the task file left for the next start, so it does not run during later
			// tests.
			File.Delete(PostRebootFile);
			Machine.Reset();
		}

		[Fact]
		public void DriverTasksAreBuiltForEveryKnownId()
		{
			Machine.Reset();
			IDisplay first = PowerDeskCompatibleDisplay.All[0];

			// Board.CompletionTask packs the task id, output and values; here 1024x768 at 16 bits
			// and 60 Hz on output 1.
			ICompletionTask change = CompletionTask.FromDriverData(first, Board.CompletionTask((int)CompletionTaskId.ModeChange, 1, 1024, 768, 16, 60, 0, 0));
			Assert.True(change.NeedsPrompting);
			// This description names only the size and depth, not the 60 Hz given.
			Assert.Equal("Change the mode of display 1 to 1024 x 768, 16 bits per pixel", change.Description);
			// Here the description names only the 75 Hz refresh, not the 1280x1024 size or 32-bit
			// depth.
			Assert.Equal("Change the mode of display 1 to 75 Hz",
				CompletionTask.FromDriverData(first, Board.CompletionTask((int)CompletionTaskId.ModeChange, 1, 1280, 1024, 32, 75, 0, 0)).Description);
			Assert.False(CompletionTask.FromDriverData(first, Board.CompletionTask((int)CompletionTaskId.SetCursorPosition, 0, 0, 0, 0, 0, 1, 1)).NeedsPrompting);
			Assert.True(CompletionTask.FromDriverData(first, Board.CompletionTask((int)CompletionTaskId.Reboot, 0, 0, 0, 0, 0, 0, 0)).Reboots);
			// Of the known ids, only Reboot reports that it reboots; each of these five reports
			// false.
			foreach (int id in new int[] { (int)CompletionTaskId.Nop, (int)CompletionTaskId.ResetDisplay, (int)CompletionTaskId.RebuildModeList, (int)CompletionTaskId.ResetCursorShape, (int)CompletionTaskId.AttachSiblingsDisplays })
			{
				Assert.False(CompletionTask.FromDriverData(first, Board.CompletionTask(id, 0, 0, 0, 0, 0, 0, 0)).Reboots);
			}

			// Output 2 shows no desktop, an unknown id has no task.
			Assert.Throws<ApplicationException>(delegate() { CompletionTask.FromDriverData(first, Board.CompletionTask((int)CompletionTaskId.ModeChange, 2, 800, 600, 32, 60, 0, 0)); });
			// The raw value 7 is passed because the test needs an id outside the enum.
			Assert.Throws<ArgumentException>(delegate() { CompletionTask.FromDriverData(first, Board.CompletionTask(7, 0, 0, 0, 0, 0, 0, 0)); });
			// A null array is rejected before any task is built.
			Assert.Throws<ArgumentNullException>(delegate() { CompletionTask.FromDriverData(first, (gcDrvCompletionTask[])null); });
		}

		[Fact]
		public void DriverTasksChangeTheModeAndPlaceTheCursor()
		{
			Machine.Reset();
			IDisplay second = PowerDeskCompatibleDisplay.All[1];

			Assert.True(CompletionTask.FromDriverData(second, Board.CompletionTask((int)CompletionTaskId.SetCursorPosition, 1, 0, 0, 0, 0, 100, 50)).Execute());
			Win32.POINTL cursor;
			Win32Windows.GetCursorPos(out cursor);
			// The (100,50) given to the second display ends up at (1380,50), so that display
			// starts at x = 1280 and the position is relative to it.
			Assert.Equal(new Point(1380, 50), new Point(cursor.x, cursor.y));

			// No 85 Hz at 1600x1200: the mode is set without the refresh rate.
			Assert.True(CompletionTask.FromDriverData(second, Board.CompletionTask((int)CompletionTaskId.ModeChange, 1, 1600, 1200, 16, 85, 0, 0)).Execute());
			// The mode is read back through AttachedDisplay to check what the display now runs at.
			Mode mode = AttachedDisplay.FromDisplay(second).Mode;
			Assert.Equal(new Size(1600, 1200), mode.Size);
			Assert.Equal(16, mode.PixelDepth);
			// Resetting the display keeps the 1600x1200 mode just set.
			Assert.True(CompletionTask.FromDriverData(second, Board.CompletionTask((int)CompletionTaskId.ResetDisplay, 0, 0, 0, 0, 0, 0, 0)).Execute());
			Assert.Equal(new Size(1600, 1200), AttachedDisplay.FromDisplay(second).Mode.Size);
			Assert.True(CompletionTask.FromDriverData(second, Board.CompletionTask((int)CompletionTaskId.RebuildModeList, 1, 0, 0, 0, 0, 0, 0)).Execute());

			// The siblings of the display are attached to the desktop.
			Assert.True(CompletionTask.FromDriverData(PowerDeskCompatibleDisplay.All[0], Board.CompletionTask((int)CompletionTaskId.AttachSiblingsDisplays, 0, 0, 0, 0, 0, 0, 0)).Execute());
			// Run on the first display, the task attaches DISPLAY3, which Machine.Reset leaves
			// detached.
			Assert.True(Display.FromName(@"\\.\DISPLAY3").AttachedToDesktop);
			Machine.Reset();
		}
	}
}
