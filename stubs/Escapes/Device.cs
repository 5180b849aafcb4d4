// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// This file holds the simulated board's state for the process; the escape classes read and
// change it, and Board (the test panel) resets it and makes the device raise notifications.
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// The simulated board: one board with three outputs, reached through three display names.
	/// Output 0 drives a CRT monitor on \\.\DISPLAY1, output 1 a flat panel on \\.\DISPLAY2 and
	/// output 2 a TV used by \\.\DISPLAY3. Board-wide state (adapter attributes, outputs, TV
	/// standard, feature instances) is shared by the three names, since the callers reach the
	/// board through whichever display comes first; display attributes, ProcAmps, notification
	/// queues, window tracking, monitor ranges and transactions are kept per display name.
	/// Every access takes the Sync lock, as the notification thread calls in concurrently.
	/// </summary>
	internal sealed class Device
	{
		private Device()
		{
		}

		internal static readonly object Sync = new object();

		internal static readonly string[] DisplayNames = { @"\\.\DISPLAY1", @"\\.\DISPLAY2", @"\\.\DISPLAY3" };

		#region Board identity

		internal const int EngineID = 0x102B0527;
		internal const int ProductID = 0x0100;
		internal const int ChipRevision = 0x01;
		internal const int SubsysID = 0x0840102B;
		internal const int DeviceNumber = 0x0527;
		internal const int OutputCount = 3;
		internal const string SerialNumber = "SIM-0001-0001";
		internal const string DeviceName = "Triple-head board (simulated)";
		// Bit 1 PanelLink, bit 2 TVTuner, bit 4 DualHead.
		internal const int OnBoardFeatures = 1 | 4;
		internal const int AddOnFeatures = 0;

		internal const string PackageVersion = "1.0.0.1";
		internal const string DisplayDriver = "boarddd.dll";
		internal const string DisplayKernel = "boardmp.sys";
		internal const string DirectXDriver = "boardd3d.dll";

		internal const string BiosVersion = "1.1.004";
		// Bit 0 sync on green, 0x08 PAL TV output, 0x00 composite/S-video cable.
		internal const int BiosFeatures = 0x01 | 0x08;

		internal const int MemorySize = 128 * 1024 * 1024;
		// 0x100 = DDR SDRAM.
		internal const int MemoryType = 0x100;

		// Output capabilities: 1 overlay, 2 gamma ramp, 4 usable for the desktop, 8 usable for
		// features. Output properties: 2 feature busy, 4 video running.
		private static readonly int[] sCapabilities = { 1 | 2 | 4 | 8, 1 | 2 | 4 | 8, 4 | 8 };
		private static readonly int[] sRamDacAnalog = { 400, 400, 27 };
		private static readonly int[] sRamDacDigital = { 165, 165, 0 };
		// Monitor types: 1 unknown, 2 CRT, 3 TV, 4 flat panel. Flag 1: adjustable.
		private static readonly int[] sMonitorTypes = { 2, 4, 3 };
		private static readonly int[] sMonitorFlags = { 1, 0, 0 };
		// Vertical refresh limits of each monitor (also written in its EDID); none for the TV.
		private static readonly int[] sMinRefresh = { 50, 56, 0 };
		private static readonly int[] sMaxRefresh = { 85, 75, 0 };
		private static readonly byte[][] sEdids = {
			Edid.Build(1, "SIM CRT 19", "A00000001", true, 30, 96, sMinRefresh[0], sMaxRefresh[0]),
			Edid.Build(2, "SIM PANEL 17", "B00000002", false, 31, 81, sMinRefresh[1], sMaxRefresh[1]),
			new byte[0] };

		internal static int Capabilities(int output)
		{
			CheckOutput(output);
			return sCapabilities[output];
		}

		internal static int RamDacAnalog(int output)
		{
			CheckOutput(output);
			return sRamDacAnalog[output];
		}

		internal static int RamDacDigital(int output)
		{
			CheckOutput(output);
			return sRamDacDigital[output];
		}

		internal static int MonitorType(int output)
		{
			CheckOutput(output);
			return sMonitorTypes[output];
		}

		internal static int MonitorFlags(int output)
		{
			CheckOutput(output);
			return sMonitorFlags[output];
		}

		internal static byte[] MonitorEdid(int output)
		{
			CheckOutput(output);
			return (byte[])sEdids[output].Clone();
		}

		internal static bool IsTVOutput(int output)
		{
			return output == 2;
		}

		#endregion

		#region Display names

		/// <summary>
		/// Returns the board's spelling of a display name, or null when the name is not one of the
		/// board's displays. Device names compare without regard to case.
		/// </summary>
		internal static string Find(string displayName)
		{
			if (displayName == null)
				return null;
			foreach (string name in DisplayNames)
			{
				if (string.Compare(name, displayName, StringComparison.OrdinalIgnoreCase) == 0)
					return name;
			}
			return null;
		}

		/// <summary>
		/// The query escapes fail for a device that is not on this board, as the driver does not
		/// answer for it.
		/// </summary>
		internal static string Require(string displayName)
		{
			string name = Find(displayName);
			if (name == null)
				throw new ArgumentException("The driver does not handle this device: " + displayName, "displayName");
			return name;
		}

		internal static void CheckOutput(int output)
		{
			if (output < 0 || output >= OutputCount)
				throw new ArgumentOutOfRangeException("outputIndex", output, "The board has no such output");
		}

		/// <summary>
		/// The outputs that drive a display's desktop. Each display has its own output, except
		/// in the two merged desktop modes, where outputs 0 and 1 both drive \\.\DISPLAY1 and
		/// \\.\DISPLAY2 has none. Feature destinations are not listed: they show the desktop of
		/// another display, not their own.
		/// </summary>
		internal static int[] DisplayOutputs(string displayName)
		{
			int display = Array.IndexOf(DisplayNames, Require(displayName));
			lock (Sync)
			{
				DisplaySetup setup = (DisplaySetup)sAdapterValues[AdapterIds.DisplaySetup];
				bool merged = setup.iNumLayouts == 1 && setup.oLayouts[0].iWidth == 2;
				if (merged && display == 0)
					return new int[] { 0, 1 };
				if (merged && display == 1)
					return new int[0];
				return new int[] { display };
			}
		}

		#endregion

		#region Power-on state

		private static Hashtable sAdapterValues;
		private static int[] sTVStandards;
		private static Rectangle[] sVisibleAreas;
		private static bool[] sVideoRunning;
		private static Hashtable sDisplays;
		private static Hashtable sFeatures;
		private static ArrayList sFeatureOrder;
		private static ArrayList[] sStacks;
		private static uint sNextHandle;
		private static ArrayList sWithdrawnFeatures;

		static Device()
		{
			PowerOn();
		}

		/// <summary>
		/// Puts the board in its power-on state. Events mapped by MapUserEvent stay mapped, since
		/// they belong to the process and not to the board.
		/// </summary>
		internal static void PowerOn()
		{
			lock (Sync)
			{
				sAdapterValues = AdapterIds.Defaults();
				sTVStandards = new int[OutputCount];
				// The TV output starts with the standard that the BIOS reports.
				sTVStandards[2] = (BiosFeatures & 0x1C) == 0x04 ? TVStandards.NTSC : TVStandards.PAL;
				sVisibleAreas = new Rectangle[OutputCount];
				sVideoRunning = new bool[OutputCount];
				sDisplays = new Hashtable();
				foreach (string name in DisplayNames)
					sDisplays[name] = new DisplayState();
				sFeatures = new Hashtable();
				sFeatureOrder = new ArrayList();
				sStacks = new ArrayList[OutputCount];
				for (int i = 0; i < OutputCount; i++)
					sStacks[i] = new ArrayList();
				sNextHandle = 0x101;
				sWithdrawnFeatures = new ArrayList();
			}
		}

		#endregion

		#region Adapter, display and output state

		internal static Hashtable AdapterValues
		{
			get { return sAdapterValues; }
		}

		internal static int TVStandard(int output)
		{
			CheckOutput(output);
			lock (Sync)
			{
				return sTVStandards[output];
			}
		}

		internal static void SetTVStandard(int output, int standard)
		{
			lock (Sync)
			{
				sTVStandards[output] = standard;
			}
		}

		internal static Rectangle VisibleArea(int output)
		{
			CheckOutput(output);
			lock (Sync)
			{
				return sVisibleAreas[output];
			}
		}

		internal static void SetVisibleArea(int output, Rectangle area)
		{
			lock (Sync)
			{
				sVisibleAreas[output] = area;
			}
		}

		internal static void SetVideoRunning(int output, bool running)
		{
			CheckOutput(output);
			lock (Sync)
			{
				sVideoRunning[output] = running;
			}
		}

		internal static void WithdrawFeature(int type)
		{
			lock (Sync)
			{
				sWithdrawnFeatures.Add(type);
			}
		}

		internal static bool FeatureWithdrawn(int type)
		{
			lock (Sync)
			{
				return sWithdrawnFeatures.Contains(type);
			}
		}

		/// <summary>
		/// Bit 2 while an enabled feature other than the desktop shows on the output; bit 4
		/// while video plays on it.
		/// </summary>
		internal static int OutputProperties(int output)
		{
			CheckOutput(output);
			lock (Sync)
			{
				int properties = sVideoRunning[output] ? 4 : 0;
				foreach (FeatureInstance feature in sFeatures.Values)
				{
					if (feature.Enabled && feature.Type != FeatureTypes.Desktop && (feature.Destinations & (1 << output)) != 0)
						properties |= 2;
				}
				return properties;
			}
		}

		internal static DisplayState Display(string displayName)
		{
			string name = Require(displayName);
			lock (Sync)
			{
				return (DisplayState)sDisplays[name];
			}
		}

		internal static int MinRefresh(int output)
		{
			return sMinRefresh[output];
		}

		internal static int MaxRefresh(int output)
		{
			return sMaxRefresh[output];
		}

		/// <summary>
		/// The TV frame for the output's current standard: 720x480 for NTSC and PAL60, 720x576
		/// for PAL; empty for an output that is not a TV output.
		/// </summary>
		internal static Rectangle TVFrame(int output)
		{
			if (!IsTVOutput(output))
				return Rectangle.Empty;
			if (TVStandard(output) == TVStandards.PAL)
				return new Rectangle(0, 0, 720, 576);
			return new Rectangle(0, 0, 720, 480);
		}

		#endregion

		#region Features

		internal static FeatureInstance Feature(uint handle)
		{
			lock (Sync)
			{
				return (FeatureInstance)sFeatures[handle];
			}
		}

		internal static uint[] FeatureHandles()
		{
			lock (Sync)
			{
				return (uint[])sFeatureOrder.ToArray(typeof(uint));
			}
		}

		/// <summary>
		/// Creates an instance for a valid combination and puts it on top of each destination's
		/// stack; returns 0 when the type or a combination is not supported.
		/// </summary>
		internal static uint CreateFeature(int type, int sources, int destinations)
		{
			if (!FeatureTypes.IsValidCombination(type, sources, destinations))
				return 0;
			lock (Sync)
			{
				FeatureInstance feature = new FeatureInstance(sNextHandle++, type, sources, destinations);
				sFeatures[feature.Handle] = feature;
				sFeatureOrder.Add(feature.Handle);
				PlaceOnStacks(feature, 0, destinations);
				return feature.Handle;
			}
		}

		/// <summary>
		/// Moves an instance to new outputs; a destination it keeps keeps its stack position, a
		/// new one gets it on top.
		/// </summary>
		internal static void MoveFeature(FeatureInstance feature, int sources, int destinations)
		{
			lock (Sync)
			{
				int old = feature.Destinations;
				feature.Sources = sources;
				feature.Destinations = destinations;
				for (int i = 0; i < OutputCount; i++)
				{
					if ((old & (1 << i)) != 0 && (destinations & (1 << i)) == 0)
						sStacks[i].Remove((int)feature.Handle);
				}
				PlaceOnStacks(feature, old, destinations);
			}
		}

		private static void PlaceOnStacks(FeatureInstance feature, int except, int destinations)
		{
			for (int i = 0; i < OutputCount; i++)
			{
				if ((destinations & (1 << i)) != 0 && (except & (1 << i)) == 0)
					sStacks[i].Insert(0, (int)feature.Handle);
			}
		}

		/// <summary>
		/// Puts the instance first in the stack of each output of the mask that is one of its
		/// destinations, and returns the mask of those outputs.
		/// </summary>
		internal static int BringToTop(uint handle, int combination)
		{
			lock (Sync)
			{
				FeatureInstance feature = (FeatureInstance)sFeatures[handle];
				if (feature == null)
					return 0;
				int brought = 0;
				for (int i = 0; i < OutputCount; i++)
				{
					int bit = 1 << i;
					if ((combination & bit) != 0 && (feature.Destinations & bit) != 0)
					{
						sStacks[i].Remove((int)handle);
						sStacks[i].Insert(0, (int)handle);
						brought |= bit;
					}
				}
				return brought;
			}
		}

		/// <summary>
		/// A copy of an output's stack: boxed int handles, top first.
		/// </summary>
		internal static ArrayList Stack(int output)
		{
			CheckOutput(output);
			lock (Sync)
			{
				return new ArrayList(sStacks[output]);
			}
		}

		#endregion

		#region Notifications

		// Notification ids as the callers decode them.
		internal const int CompletionTasksPending = 1;
		internal const int Panning = 2;
		internal const int FeaturesChanged = 3;
		internal const int HardwareCapabilitiesChanged = 4;

		// Events mapped by MapUserEvent, by the handle handed back to the caller.
		private static Hashtable sMappedEvents = new Hashtable();
		private static uint sNextKernelHandle = 0x2000;

		private sealed class MappedEvent
		{
			public string Display;
			public EventWaitHandle Event;
		}

		/// <summary>
		/// Queues a notification id for a display (once while it is pending) and signals the
		/// events mapped for it.
		/// </summary>
		internal static void Notify(string displayName, int notification)
		{
			lock (Sync)
			{
				DisplayState display = Display(displayName);
				if (!display.Notifications.Contains(notification))
					display.Notifications.Add(notification);
				Signal(Find(displayName));
			}
		}

		internal static void QueueTask(string displayName, gcDrvCompletionTask task)
		{
			lock (Sync)
			{
				Display(displayName).Tasks.Add(task);
				Notify(displayName, CompletionTasksPending);
			}
		}

		/// <summary>
		/// Records a change of a feature instance for a display; changes of one instance are
		/// merged until the list is read.
		/// </summary>
		internal static void QueueFeatureChange(string displayName, uint handle, int changes)
		{
			if (changes == 0)
				return;
			lock (Sync)
			{
				DisplayState display = Display(displayName);
				object pending = display.FeatureChanges[handle];
				if (pending == null)
					display.FeatureChangeOrder.Add(handle);
				else
					changes |= (int)pending;
				display.FeatureChanges[handle] = changes;
				Notify(displayName, FeaturesChanged);
			}
		}

		private static void Signal(string displayName)
		{
			foreach (MappedEvent mapped in sMappedEvents.Values)
			{
				if (mapped.Display == displayName)
					mapped.Event.Set();
			}
		}

		/// <summary>
		/// Keeps the caller's event and returns the handle the board knows it by.
		/// </summary>
		/// <remarks>
		/// The caller passes the low 32 bits of its event's handle. Under Windows that is the
		/// whole kernel handle. Under Mono a wait handle is a pointer into the runtime's handle
		/// table, so the high bits are taken from a handle made here at the same moment (the
		/// table's handles lie close together), choosing the nearest of the three candidates
		/// around it. The event is then set through an EventWaitHandle that wraps that value
		/// without owning it, which is what EventWaitHandle.Set does for the caller's own object.
		/// The value must therefore be the handle of a live event of this process.
		/// </remarks>
		internal static uint MapEvent(string displayName, uint userEvent)
		{
			string name = Require(displayName);
			if (userEvent == 0)
				return 0;

			EventWaitHandle signal = new EventWaitHandle(false, EventResetMode.AutoReset);
			long reference = signal.SafeWaitHandle.DangerousGetHandle().ToInt64();
			long value = (reference & ~0xFFFFFFFFL) | userEvent;
			if (Math.Abs(value - 0x100000000L - reference) < Math.Abs(value - reference))
				value -= 0x100000000L;
			else if (Math.Abs(value + 0x100000000L - reference) < Math.Abs(value - reference))
				value += 0x100000000L;
			signal.SafeWaitHandle = new SafeWaitHandle(new IntPtr(value), false);

			lock (Sync)
			{
				MappedEvent mapped = new MappedEvent();
				mapped.Display = name;
				mapped.Event = signal;
				uint kernelHandle = sNextKernelHandle;
				sNextKernelHandle += 4;
				sMappedEvents[kernelHandle] = mapped;
				// Notifications queued before the mapping are announced at once.
				if (Display(name).Notifications.Count != 0)
					signal.Set();
				return kernelHandle;
			}
		}

		internal static bool UnmapEvent(uint kernelHandle)
		{
			lock (Sync)
			{
				MappedEvent mapped = (MappedEvent)sMappedEvents[kernelHandle];
				if (mapped == null)
					return false;
				sMappedEvents.Remove(kernelHandle);
				mapped.Event.Close();
				return true;
			}
		}

		#endregion
	}

	/// <summary>
	/// What the board keeps for one display name.
	/// </summary>
	internal sealed class DisplayState
	{
		// Display attributes by the callers' display settings id value.
		public Hashtable Attributes = DisplayIds.Defaults();
		// ProcAmp current values, by category * 100 + type.
		public Hashtable ProcAmps = new Hashtable();

		public ArrayList Notifications = new ArrayList();
		public ArrayList Tasks = new ArrayList();
		public Hashtable FeatureChanges = new Hashtable();
		public ArrayList FeatureChangeOrder = new ArrayList();

		public int TrackedProcess;
		public string WindowListProcess = "";
		public gcWindowData[] WindowList = new gcWindowData[0];
		public bool WindowTracking;

		public MonitorRange[] MonitorRanges = new MonitorRange[0];
		public int ConfigurationApplies;

		public int OpenTransactions;
	}

	internal static class TVStandards
	{
		public const int NTSC = 1;
		public const int PAL = 2;
		public const int PAL60 = 3;
	}
}
