// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// Completion tasks, the notifications the driver raises through a mapped event, and
// transactions.
using System;
using System.Collections;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// Completion task ids; 7 (pan lock), 9 (start window tracking) and 10 (stop window
	/// tracking) have no name here.
	/// </summary>
	public enum CompletionTaskId
	{
		Nop = 0,
		ResetDisplay = 1,
		ModeChange = 2,
		RebuildModeList = 3,
		ResetCursorShape = 4,
		Reboot = 5,
		SetCursorPosition = 6,
		AttachSiblingsDisplays = 8
	}

	/// <summary>
	/// Work the driver asks the caller to do. Built only by the board (see Board).
	/// </summary>
	[Serializable]
	public class gcDrvCompletionTask
	{
		public readonly int lTaskID;
		public readonly TaskInfo poTaskInfo;

		[Serializable]
		public class TaskInfo
		{
			public readonly int ulOutputIndex;
			public readonly Change poChange;
			public readonly CursorPos poCursorPos;

			internal TaskInfo(int outputIndex, Change change, CursorPos cursorPosition)
			{
				ulOutputIndex = outputIndex;
				poChange = change;
				poCursorPos = cursorPosition;
			}
		}

		[Serializable]
		public class Change
		{
			public readonly Mode poMode;

			internal Change(Mode mode)
			{
				poMode = mode;
			}
		}

		[Serializable]
		public class Mode
		{
			public readonly int iDisplayWidth;
			public readonly int iDisplayHeight;
			public readonly int iPixelDepth;
			public readonly int iRefreshRate;

			internal Mode(int width, int height, int bitsPerPixel, int refreshRate)
			{
				iDisplayWidth = width;
				iDisplayHeight = height;
				iPixelDepth = bitsPerPixel;
				iRefreshRate = refreshRate;
			}
		}

		[Serializable]
		public class CursorPos
		{
			public readonly int ulXPos;
			public readonly int ulYPos;

			internal CursorPos(int x, int y)
			{
				ulXPos = x;
				ulYPos = y;
			}
		}

		internal gcDrvCompletionTask(int taskId, TaskInfo taskInfo)
		{
			lTaskID = taskId;
			poTaskInfo = taskInfo;
		}
	}

	/// <summary>
	/// Hands over the notification ids pending for a display (1 completion tasks pending,
	/// 2 panning, 3 features changed, 4 hardware capabilities changed) and clears them.
	/// </summary>
	public class GetNotificationList
	{
		private int[] mNotifications;

		public GetNotificationList(string displayName)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				mNotifications = (int[])display.Notifications.ToArray(typeof(int));
				display.Notifications.Clear();
			}
		}

		public int[] Notifications
		{
			get { return mNotifications; }
		}
	}

	/// <summary>
	/// Hands over the completion tasks pending for a display and clears them.
	/// </summary>
	public class GetEventsCompletionTasks
	{
		private gcDrvCompletionTask[] mTasks;

		public GetEventsCompletionTasks(string displayName)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				mTasks = (gcDrvCompletionTask[])display.Tasks.ToArray(typeof(gcDrvCompletionTask));
				display.Tasks.Clear();
			}
		}

		public gcDrvCompletionTask[] CompletionTasks
		{
			get { return mTasks; }
		}
	}

	/// <summary>
	/// Hands over the feature changes pending for a display, one entry per instance with its
	/// change flags merged, and clears them.
	/// </summary>
	public class GetFeaturesChanges
	{
		private global::gcFeatureChanges[] mChanges;

		public GetFeaturesChanges(string displayName)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				mChanges = new global::gcFeatureChanges[display.FeatureChangeOrder.Count];
				for (int i = 0; i < mChanges.Length; i++)
				{
					uint handle = (uint)display.FeatureChangeOrder[i];
					mChanges[i] = new global::gcFeatureChanges(handle, (int)display.FeatureChanges[handle]);
				}
				display.FeatureChangeOrder.Clear();
				display.FeatureChanges.Clear();
			}
		}

		public global::gcFeatureChanges[] Changes
		{
			get { return mChanges; }
		}
	}

	/// <summary>
	/// Maps the caller's event so the driver can set it when notifications are pending for the
	/// display; see Device.MapEvent for how the event is found again.
	/// </summary>
	public class MapUserEvent
	{
		private string mDisplay;

		public MapUserEvent(string displayName)
		{
			mDisplay = Device.Require(displayName);
		}

		/// <summary>
		/// Keeps the event and writes the driver's handle for it (never 0 on success).
		/// </summary>
		public unsafe bool Map(uint userEvent, uint* kernelHandle)
		{
			uint handle = Device.MapEvent(mDisplay, userEvent);
			if (kernelHandle != null)
				*kernelHandle = handle;
			return handle != 0;
		}

		public bool Unmap(uint kernelHandle)
		{
			return Device.UnmapEvent(kernelHandle);
		}
	}

	/// <summary>
	/// Groups the changes of one apply. The board applies each escape at once, so a
	/// transaction only counts how deep it is open; Begin without End is harmless.
	/// </summary>
	public class Transaction
	{
		private string mDisplay;

		public Transaction(string displayName)
		{
			mDisplay = Device.Require(displayName);
		}

		public void Begin()
		{
			DisplayState display = Device.Display(mDisplay);
			lock (Device.Sync)
			{
				display.OpenTransactions++;
			}
		}

		public void End()
		{
			DisplayState display = Device.Display(mDisplay);
			lock (Device.Sync)
			{
				if (display.OpenTransactions > 0)
					display.OpenTransactions--;
			}
		}
	}
}

/// <summary>
/// A change of one feature instance: its handle and FeatureChanges flags.
/// </summary>
[Serializable]
public class gcFeatureChanges
{
	public readonly uint hFeature;
	public readonly int fChanges;

	internal gcFeatureChanges(uint handle, int changes)
	{
		hFeature = handle;
		fChanges = changes;
	}
}
