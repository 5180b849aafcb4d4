// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// Board is the device's test panel: it resets the simulated board and makes it do what only
// the hardware or the driver would start.
using System;
using System.Drawing;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// The simulated board's test panel. Display names are \\.\DISPLAY1 to \\.\DISPLAY3; a
	/// notification queued here sets the events mapped for that display.
	/// </summary>
	public static class Board
	{
		/// <summary>
		/// Puts the board back in its power-on state: settings, features, queues, window
		/// tracking and monitor ranges. Events mapped with MapUserEvent stay mapped.
		/// </summary>
		public static void Reset()
		{
			Device.PowerOn();
		}

		/// <summary>
		/// Builds a completion task as the driver fills it in: its id (CompletionTaskId, or 7, 9,
		/// 10), the output it concerns, a display mode and a cursor position.
		/// </summary>
		public static gcDrvCompletionTask CompletionTask(int taskId, int outputIndex, int width, int height,
			int bitsPerPixel, int refreshRate, int cursorX, int cursorY)
		{
			gcDrvCompletionTask.Mode mode = new gcDrvCompletionTask.Mode(width, height, bitsPerPixel, refreshRate);
			gcDrvCompletionTask.TaskInfo info = new gcDrvCompletionTask.TaskInfo(outputIndex,
				new gcDrvCompletionTask.Change(mode), new gcDrvCompletionTask.CursorPos(cursorX, cursorY));
			return new gcDrvCompletionTask(taskId, info);
		}

		/// <summary>
		/// Queues a completion task for a display and raises CompletionTasksPending.
		/// </summary>
		public static void QueueCompletionTask(string displayName, gcDrvCompletionTask task)
		{
			if (task == null)
				throw new ArgumentNullException("task");
			Device.QueueTask(displayName, task);
		}

		/// <summary>
		/// Pans a display: sets the visible area of its first output and raises Panning.
		/// </summary>
		public static void QueuePanning(string displayName, Rectangle visibleArea)
		{
			int[] outputs = Device.DisplayOutputs(displayName);
			if (outputs.Length == 0)
				throw new InvalidOperationException("The display has no output");
			Device.SetVisibleArea(outputs[0], visibleArea);
			Device.Notify(displayName, Device.Panning);
		}

		/// <summary>
		/// Starts or stops video playing on an output.
		/// </summary>
		public static void SetVideoRunning(int outputIndex, bool running)
		{
			Device.SetVideoRunning(outputIndex, running);
		}

		/// <summary>
		/// Makes the board answer that it lacks a feature type (FeatureType values), until Reset.
		/// </summary>
		public static void WithdrawFeature(int featureType)
		{
			Device.WithdrawFeature(featureType);
		}

		/// <summary>
		/// Raises HardwareCapabilitiesChanged for a display.
		/// </summary>
		public static void QueueHardwareCapabilitiesChanged(string displayName)
		{
			Device.Notify(displayName, Device.HardwareCapabilitiesChanged);
		}

		/// <summary>
		/// Makes the driver ask for the windows of a process: WindowTrack reports the id and a
		/// completion task 9 (start window tracking) is queued. An id of 0 ends the request and
		/// queues task 10 (stop window tracking).
		/// </summary>
		public static void RequestWindowTracking(string displayName, int processId)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				display.TrackedProcess = processId;
			}
			Device.QueueTask(displayName, CompletionTask(processId != 0 ? 9 : 10, 0, 0, 0, 0, 0, 0, 0));
		}

		/// <summary>
		/// The process name given with the last window list sent for a display ("" if none).
		/// </summary>
		public static string WindowListProcess(string displayName)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				return display.WindowListProcess;
			}
		}

		/// <summary>
		/// A copy of the last window list sent for a display (empty if none).
		/// </summary>
		public static gcWindowData[] WindowList(string displayName)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				gcWindowData[] list = new gcWindowData[display.WindowList.Length];
				for (int i = 0; i < list.Length; i++)
					list[i] = display.WindowList[i].Copy();
				return list;
			}
		}

		/// <summary>
		/// The last value WndObjectSetup.Enable sent for a display.
		/// </summary>
		public static bool WindowTrackingEnabled(string displayName)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				return display.WindowTracking;
			}
		}

		/// <summary>
		/// A copy of the monitor ranges last sent for a display (empty if none).
		/// </summary>
		public static MonitorRange[] MonitorRanges(string displayName)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				return (MonitorRange[])display.MonitorRanges.Clone();
			}
		}

		/// <summary>
		/// How many times ForceConfigurationApply was sent for a display since power-on.
		/// </summary>
		public static int ConfigurationApplies(string displayName)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				return display.ConfigurationApplies;
			}
		}
	}
}
