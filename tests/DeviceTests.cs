/*
 * Tests for the device layer, each run against the displays that Machine.Reset sets up: DISPLAY1
 * and DISPLAY2 on the desktop and DISPLAY3, the TV output, detached. The tests enumerate displays
 * and adapters and read what the board reports: BIOS, memory, outputs and monitors, plus the
 * monitor ranges the registry gives. They then change modes, the primary display and attachment,
 * and check the resulting layout. Each test starts from Machine.Reset except the events test,
 * which only sends window messages. Tests that change the layout reset again before returning.
 */
using System;
using System.Drawing;
using System.Threading;
using Microsoft.Win32;
using Xunit;

using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Win32Wrapper;

namespace Matrox.PowerDesk.Tests
{
	/// <summary>
	/// xUnit runs the tests of one collection one after another. FeatureTests is in the same "Host"
	/// collection, so no two tests change the shared displays, registry and board at the same time.
	/// </summary>
	[Collection("Host")]
	public class DeviceTests
	{
		/// <summary>
		/// Looks a display up by name and takes its attached view, which is where Mode, Area,
		/// WorkArea and Primary are read below.
		/// </summary>
		private static IAttachedDisplay Attached(string name)
		{
			return AttachedDisplay.FromDisplay(Display.FromName(name));
		}

		[Fact]
		public void DisplaysAreEnumeratedWithoutTheMirroringDevice()
		{
			Machine.Reset();
			IDisplay[] displays = Display.All;

			// Only three names come back, numbered from DISPLAY1, with desktop indexes 0 to 2;
			// DISPLAY3 is listed although it is not on the desktop.
			Assert.Equal(new string[] { @"\\.\DISPLAY1", @"\\.\DISPLAY2", @"\\.\DISPLAY3" }, Array.ConvertAll(displays, d => d.Name));
			Assert.Equal(new int[] { 0, 1, 2 }, Array.ConvertAll(displays, d => d.DesktopIndex));
			Assert.Equal(new bool[] { true, true, false }, Array.ConvertAll(displays, d => d.AttachedToDesktop));
			// Assert.Same shows that FromName returns the very object held in Display.All.
			Assert.Same(displays[2], Display.FromName(@"\\.\DISPLAY3"));
			// The mirroring device of the test name is neither valid nor found: FromName throws
			// ArgumentException for it rather than returning null.
			Assert.False(Display.IsValid(@"\\.\DISPLAYV1"));
			Assert.Throws<ArgumentException>(delegate() { Display.FromName(@"\\.\DISPLAYV1"); });
			Assert.Equal(60, displays[0].AvailableModes.Length);
			// The raw list holds more entries than the 60 modes offered.
			Assert.True(displays[0].AvailableRawModes.Length > displays[0].AvailableModes.Length);
		}

		[Fact]
		public void AdapterGroupsItsDisplaysByAdapterIndex()
		{
			Machine.Reset();
			// Assert.Single both checks that there is exactly one adapter and returns it.
			IAdapter adapter = Assert.Single(Adapter.All);

			// The displays share the serial number: one adapter, ordered by their AdapterIndex.
			Assert.Equal(new int[] { 0, 1, 2 }, Array.ConvertAll(adapter.Displays, d => d.AdapterDisplayIndex));
			Assert.Equal(@"\\.\DISPLAY2", adapter.Displays[1].Name);
			// The identifiers are compared as the strings the adapter reports; they are not
			// decoded here.
			Assert.Equal("102B", adapter.VendorId);
			Assert.Equal("0527", adapter.DeviceId);
			Assert.Equal("0A1E", adapter.SubSysId);
			Assert.Equal("03", adapter.Rev);
			Assert.Equal(AdapterFamily.Parhelia, adapter.AdapterFamily);

			// All three displays count as Matrox displays, but the attached adapter lists only the
			// two attached ones.
			Assert.True(MatroxAdapter.IsMatrox(adapter));
			Assert.Equal(3, MatroxDisplay.All.Length);
			IAttachedAdapter attached = Assert.Single(AttachedAdapter.All);
			Assert.Equal(new string[] { @"\\.\DISPLAY1", @"\\.\DISPLAY2" }, Array.ConvertAll(attached.AttachedDisplays, d => d.Name));
			Assert.Equal(2, MatroxAttachedDisplay.All.Length);
		}

		[Fact]
		public void CompatibleAdapterDecodesTheBoardBiosAndMemory()
		{
			Machine.Reset();
			IPowerDeskCompatibleAdapter adapter = Assert.Single(PowerDeskCompatibleAdapter.All);

			Assert.Equal(AdapterType.Parhelia, adapter.AdapterType);
			Assert.Equal(@"\\.\DISPLAY1", adapter.SafeDisplay.Name);
			// Only the two attached displays are compatible displays here; once DISPLAY3 is
			// attached, the count becomes 3.
			Assert.Equal(new string[] { @"\\.\DISPLAY1", @"\\.\DISPLAY2" }, Array.ConvertAll(PowerDeskCompatibleDisplay.All, d => d.Name));
			Assert.Equal(new AdapterFeature[] { AdapterFeature.DualHead, AdapterFeature.PanelLink }, adapter.OnBoardFeatures);
			Assert.Empty(adapter.AddOnFeatures);
			Assert.True(adapter.Bios.SyncOnGreen);
			Assert.Equal(BiosTVOutput.PAL, adapter.Bios.BiosTVOutput);
			Assert.Equal(BiosTVCableType.CompositeSVHS, adapter.Bios.BiosTVCableType);
			Assert.Equal(MemoryType.SDRAM_DDR, adapter.Memory.Type);
			// 128 MiB in bytes, 134,217,728.
			Assert.Equal(128 * 1024 * 1024, adapter.Memory.Size);
			Assert.NotEqual("", adapter.DisplayDriverFileName);
			Assert.False(adapter.SafeDisplay.DirectXFullScreenInProgress);
		}

		[Fact]
		public void OutputsReportTheirCapabilitiesAndAttachment()
		{
			Machine.Reset();
			IPowerDeskCompatibleAdapter adapter = PowerDeskCompatibleAdapter.All[0];
			IOutput[] outputs = adapter.Outputs;

			Assert.Equal(3, outputs.Length);
			// There is one output per display; the outputs' attachment follows that of their
			// displays, so output 2, the TV output, is off the desktop and has no overlay.
			Assert.Equal(new bool[] { true, true, false }, Array.ConvertAll(outputs, o => o.AttachedToDesktop));
			Assert.True(outputs[0].OverlayPresent && outputs[0].GammaRampPresent && outputs[0].UsableForFeatures);
			Assert.False(outputs[2].OverlayPresent);
			Assert.True(outputs[0].RamDac.MaxAnalogFrequency > outputs[2].RamDac.MaxAnalogFrequency);
			// DISPLAY2 drives output 1 alone, and the adapter's attached output 1 leads back to
			// the same display.
			Assert.Equal(new int[] { 1 }, Array.ConvertAll(PowerDeskCompatibleDisplay.All[1].AttachedOutputs, o => o.Index));
			Assert.Equal(PowerDeskCompatibleDisplay.All[1], adapter.AttachedOutputs[1].PowerDeskCompatibleDisplay);
			// Index 3 is past the three outputs; the call throws ApplicationException, not
			// ArgumentException.
			Assert.Throws<ApplicationException>(delegate() { Output.FromAdapter(adapter, 3); });
		}

		[Fact]
		public void MonitorInfoComesFromTheEdidAndRangesFromTheRegistry()
		{
			Machine.Reset();
			IOutput[] outputs = PowerDeskCompatibleAdapter.All[0].Outputs;
			IPowerDeskCompatibleMonitor crt = outputs[0].PowerDeskCompatibleMonitor;
			IPowerDeskCompatibleMonitor tv = outputs[2].PowerDeskCompatibleMonitor;

			Assert.Equal(MonitorType.CRT, crt.Type);
			Assert.True(crt.Adjustable && crt.DDCCompliant && crt.GTFCompliant);
			Assert.NotEqual("Unknown", crt.Model);
			Assert.Equal(MonitorType.TV, tv.Type);
			// No EDID: the Strings resource answers.
			Assert.Equal("Unknown", tv.Model);
			Assert.Equal("Unknown", tv.SerialNumber);

			// The ranges read from the registry go to the board, and Board.MonitorRanges reads
			// back what the board received.
			PowerDeskCompatibleMonitor.SetAllMonitorRange();
			MonitorRange[] ranges = Board.MonitorRanges(@"\\.\DISPLAY1");
			MonitorRange mode = Array.Find(ranges, r => r.iWidth == 1280 && r.iHeight == 1024);
			// "30.0-96.0,50.0-85.0" in the monitor's MODES key.
			Assert.Equal(new int[] { 30, 96, 50, 85 }, new int[] { mode.iMinHoriFreq, mode.iMaxHoriFreq, mode.iMinVertiFreq, mode.iMaxVertiFreq });
			Assert.NotEmpty(Board.MonitorRanges(@"\\.\DISPLAY2"));
			// The TV monitor refuses SetMonitorRange with InvalidOperationException.
			Assert.Throws<InvalidOperationException>(delegate() { tv.SetMonitorRange(); });

			// The board counts configuration applies; the count read before and after
			// ForceConfigurationApply differs by exactly one.
			int applies = Board.ConfigurationApplies(@"\\.\DISPLAY1");
			crt.ForceConfigurationApply();
			Assert.Equal(applies + 1, Board.ConfigurationApplies(@"\\.\DISPLAY1"));
		}

		[Fact]
		public void MonitorRangesRoundFractionsOutward()
		{
			Machine.Reset();
			// Adds a 1920x1200 mode to the monitor key. The finally block deletes it even when an
			// assertion fails, so later tests never see it.
			RegistryKey modes = Registry.LocalMachine.CreateSubKey(
				@"System\CurrentControlSet\Control\Class\{4D36E96E-E325-11CE-BFC1-08002BE10318}\0001\MODES\1920,1200");
			modes.SetValue("Mode1", "55.50-65.10,59.5");
			modes.Close();
			try
			{
				PowerDeskCompatibleAdapter.All[0].Outputs[1].PowerDeskCompatibleMonitor.SetMonitorRange();
				MonitorRange range = Array.Find(Board.MonitorRanges(@"\\.\DISPLAY2"), r => r.iWidth == 1920);
				// Worked example: the horizontal range 55.50-65.10 becomes 55 to 66, with the
				// minimum rounded down and the maximum rounded up; the single vertical value 59.5
				// becomes both bounds, 59 and 60.
				Assert.Equal(new int[] { 55, 66, 59, 60 }, new int[] { range.iMinHoriFreq, range.iMaxHoriFreq, range.iMinVertiFreq, range.iMaxVertiFreq });
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(
					@"System\CurrentControlSet\Control\Class\{4D36E96E-E325-11CE-BFC1-08002BE10318}\0001\MODES\1920,1200");
			}
		}

		[Fact]
		public void ModeIsTestedChangedAndReadBack()
		{
			Machine.Reset();
			IAttachedDisplay second = Attached(@"\\.\DISPLAY2");

			// TestMode only checks the mode: after both calls DISPLAY2 is still at 1280x1024, and
			// the unlisted size 1000x700 is refused.
			Assert.True(second.TestMode(new ModeChange(new Size(1024, 768), 16)));
			Assert.False(second.TestMode(new ModeChange(new Size(1000, 700), 16)));
			Assert.Equal(new Size(1280, 1024), second.Mode.Size);

			Assert.True(second.ChangeMode(new ModeChange(new Size(1024, 768), 16, 75)));
			Mode mode = second.Mode;
			Assert.Equal(new Size(1024, 768), mode.Size);
			Assert.Equal(16, mode.PixelDepth);
			Assert.Equal(75, mode.Frequency);
			// DISPLAY2 stays right of DISPLAY1's 1280 pixels; its size follows the new mode.
			Assert.Equal(new Rectangle(1280, 0, 1024, 768), second.Area);
			// An unlisted size makes ChangeMode return false instead of throwing.
			Assert.False(second.ChangeMode(new ModeChange(new Size(1000, 700))));

			Assert.True(second.ForceChangeMode(new ModeChange(new Size(1024, 768), 16, 75)));
			Assert.Equal(new Size(1024, 768), second.Mode.Size);
			// Leaves the default layout for whatever test runs next.
			Machine.Reset();
		}

		[Fact]
		public void NearestValidModeFitsInsideTheRequest()
		{
			Machine.Reset();
			IDisplay display = Display.FromName(@"\\.\DISPLAY1");

			ModeChange request = new ModeChange(new Size(1100, 900), 16);
			ModeChange.FindNearestValidModeChange(display, ref request);
			// Worked example: 1100x900 gives 1024x768, a listed mode no larger than the request in
			// either dimension, and the requested 16 bits are kept.
			Assert.Equal(new Size(1024, 768), request.Size);
			Assert.Equal(16, request.PixelDepth);

			// Without a depth the search takes up to 32 bits; with too small a size nothing fits.
			ModeChange sizeOnly = new ModeChange(new Size(1280, 1024));
			ModeChange.FindNearestValidModeChange(display, ref sizeOnly);
			Assert.Equal(32, sizeOnly.PixelDepth);
			ModeChange tiny = new ModeChange(new Size(320, 200));
			Assert.Throws<ApplicationException>(delegate() { ModeChange.FindNearestValidModeChange(display, ref tiny); });
			ModeChange noSize = new ModeChange(new Mode());
			// The two refusals differ: a size that nothing fits throws ApplicationException, and a
			// request with no size throws ArgumentException.
			Assert.Throws<ArgumentException>(delegate() { ModeChange.FindNearestValidModeChange(display, ref noSize); });
		}

		[Fact]
		public void PrimaryMovesAndKeepsTheWorkAreaInset()
		{
			Machine.Reset();
			IAttachedDisplay first = Attached(@"\\.\DISPLAY1");
			IAttachedDisplay second = Attached(@"\\.\DISPLAY2");

			Assert.Equal(@"\\.\DISPLAY1", AttachedDisplay.PrimaryDisplay.Name);
			// The primary's work area loses 30 pixels at the top: 1024 - 30 = 994 rows from y =
			// 30. A secondary display's work area is its whole area.
			Assert.Equal(new Rectangle(0, 30, 1280, 994), first.WorkArea);
			Assert.Equal(second.Area, second.WorkArea);
			// Primary cannot be cleared directly; it moves only when another display is made
			// primary.
			Assert.Throws<ApplicationException>(delegate() { second.Primary = false; });

			second.Primary = true;
			Assert.True(second.Primary);
			Assert.False(first.Primary);
			// The primary sits at the origin, with the taskbar.
			Assert.Equal(new Point(0, 0), second.Area.Location);
			Assert.Equal(30, second.WorkArea.Top);
			Assert.Equal(@"\\.\DISPLAY2", AttachedDisplay.PrimaryDisplay.Name);
			// The new layout is saved: a display attached next applies it and lands right of it.
			Display.FromName(@"\\.\DISPLAY3").AttachedToDesktop = true;
			// DISPLAY1 keeps its place left of DISPLAY2, now at x = -1280. DISPLAY3 lands at 1280,
			// just past DISPLAY2's width.
			Assert.Equal(new Point(-1280, 0), first.Area.Location);
			Assert.Equal(new Point(1280, 0), Attached(@"\\.\DISPLAY3").Area.Location);
			Machine.Reset();
		}

		[Fact]
		public void NearestDisplayIsFoundByContainmentOverlapOrDistance()
		{
			Machine.Reset();

			// The first rectangle lies wholly within DISPLAY2 (x 1280 to 2560). The second
			// overlaps DISPLAY1 by 80 pixels and DISPLAY2 by 220, so the larger overlap wins. The
			// third touches neither display, so the nearest one, DISPLAY1, wins.
			Assert.Equal(@"\\.\DISPLAY2", AttachedDisplay.FromRectNearest(new Rectangle(1300, 10, 100, 100)).Name);
			Assert.Equal(@"\\.\DISPLAY2", AttachedDisplay.FromRectNearest(new Rectangle(1200, 10, 300, 100)).Name);
			Assert.Equal(@"\\.\DISPLAY1", AttachedDisplay.FromRectNearest(new Rectangle(-500, 2000, 10, 10)).Name);
		}

		[Fact]
		public void DisplayIsAttachedBesideTheOthersAndDetached()
		{
			Machine.Reset();
			IDisplay tv = Display.FromName(@"\\.\DISPLAY3");

			tv.AttachedToDesktop = true;
			Assert.True(tv.AttachedToDesktop);
			IAttachedDisplay attached = Array.Find(AttachedDisplay.All, d => d.Name == @"\\.\DISPLAY3");
			// No registry mode: the first listed mode of at least 800x600, right of DISPLAY2.
			Assert.Equal(new Rectangle(2560, 0, 800, 600), attached.Area);
			Assert.Equal(3, PowerDeskCompatibleDisplay.All.Length);

			tv.AttachedToDesktop = false;
			Assert.False(tv.AttachedToDesktop);
			Assert.Equal(2, AttachedDisplay.All.Length);

			// With an explicit mode and place; an empty size is refused.
			Assert.False(tv.AttachToDesktop(new ModeChange(Size.Empty)));
			// The point (0, 1024) puts the TV just below DISPLAY1, whose height is 1024.
			Assert.True(tv.AttachToDesktop(new ModeChange(new Size(1024, 768), 32), new Point(0, 1024)));
			Assert.Equal(new Rectangle(0, 1024, 1024, 768), AttachedDisplay.FromDisplay(tv).Area);
			Machine.Reset();
		}

		[Fact]
		public void SystemEventsFollowTheWindowMessages()
		{
			// Each handler appends its name, so the final string checks both which events fired
			// and their order.
			string seen = "";
			EventHandler first = delegate { seen += "first;"; };
			EventHandler display = delegate { seen += "display;"; };
			EventHandler unlock = delegate { seen += "unlock;"; };
			EventHandler device = delegate { seen += "device;"; };
			CustomSystemEvents.FirstChanceDisplayChanged += first;
			CustomSystemEvents.DisplayChanged += display;
			CustomSystemEvents.SessionUnlock += unlock;
			CustomSystemEvents.DeviceChanged += device;
			try
			{
				// A display change raises FirstChanceDisplayChanged before DisplayChanged. Session
				// code 99 raises nothing, so "unlock;" appears only once.
				Machine.SendToHost(Machine.WM_DISPLAYCHANGE, 0);
				Machine.SendToHost(Machine.WM_WTSSESSION_CHANGE, Win32.WTS_SESSION_UNLOCK);
				Machine.SendToHost(Machine.WM_WTSSESSION_CHANGE, 99);
				Machine.SendToHost(Win32.WM_DEVICECHANGE, 0);
			}
			finally
			{
				// The events are static; unhooking in finally keeps a failing test from leaving
				// handlers behind for later tests.
				CustomSystemEvents.FirstChanceDisplayChanged -= first;
				CustomSystemEvents.DisplayChanged -= display;
				CustomSystemEvents.SessionUnlock -= unlock;
				CustomSystemEvents.DeviceChanged -= device;
			}
			Assert.Equal("first;display;unlock;device;", seen);
		}
	}
}
