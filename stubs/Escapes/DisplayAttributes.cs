// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// Display attributes, kept per display name.
using System;
using System.Collections;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// Display attribute ids (the callers' display settings id values 1 to 6) and their
	/// power-on values. Alternate fill of polygons is fixed by the driver, so it is reported but
	/// cannot change; ids 7 and up are not supported.
	/// </summary>
	internal static class DisplayIds
	{
		public const int LargeCursors = 1;
		public const int ColorCursors = 2;
		public const int AlphaCursors = 3;
		public const int DeviceBitmapCaching = 4;
		public const int AlternateFillPolygons = 5;
		public const int Portrait = 6;

		public static readonly int[] Supported = { 1, 2, 3, 4, 5, 6 };
		public static readonly int[] Adjustable = { 1, 2, 3, 4, 6 };

		public static Hashtable Defaults()
		{
			Hashtable values = new Hashtable();
			values[LargeCursors] = false;
			values[ColorCursors] = true;
			values[AlphaCursors] = true;
			values[DeviceBitmapCaching] = true;
			values[AlternateFillPolygons] = false;
			values[Portrait] = false;
			return values;
		}
	}

	public class FindSupportedDisplayAttributes
	{
		private Array mSupported;

		public FindSupportedDisplayAttributes(string displayName)
		{
			Device.Require(displayName);
			mSupported = (int[])DisplayIds.Supported.Clone();
		}

		public Array SupportedAttributes
		{
			get { return mSupported; }
		}
	}

	public class FindAdjustableDisplayAttributes
	{
		private Array mAdjustable;

		public FindAdjustableDisplayAttributes(string displayName)
		{
			Device.Require(displayName);
			mAdjustable = (int[])DisplayIds.Adjustable.Clone();
		}

		public Array AdjustableAttributes
		{
			get { return mAdjustable; }
		}
	}

	/// <summary>
	/// Reads the committed attributes of a display; every value is filled, whatever ids are asked.
	/// </summary>
	public class GetDisplayAttributes
	{
		private Hashtable mValues;

		public GetDisplayAttributes(string displayName, Array ids)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				mValues = (Hashtable)display.Attributes.Clone();
			}
		}

		public bool LargeCursors { get { return (bool)mValues[DisplayIds.LargeCursors]; } }
		public bool ColorCursors { get { return (bool)mValues[DisplayIds.ColorCursors]; } }
		public bool AlphaCursors { get { return (bool)mValues[DisplayIds.AlphaCursors]; } }
		public bool DeviceBitmapCaching { get { return (bool)mValues[DisplayIds.DeviceBitmapCaching]; } }
		public bool AlternateFillPolygons { get { return (bool)mValues[DisplayIds.AlternateFillPolygons]; } }
		public bool Portrait { get { return (bool)mValues[DisplayIds.Portrait]; } }
	}

	/// <summary>
	/// Stages display attributes; Test checks, Apply commits all or none. Staging an attribute
	/// the board does not let change fails both. Staged values stay after Apply until Reset.
	/// </summary>
	public class SetDisplayAttributes
	{
		private string mDisplay;
		private Hashtable mStaged = new Hashtable();
		private gcDrvCompletionTask[] mTasks = new gcDrvCompletionTask[0];

		public SetDisplayAttributes(string displayName)
		{
			mDisplay = Device.Require(displayName);
		}

		public bool LargeCursors { set { mStaged[DisplayIds.LargeCursors] = value; } }
		public bool ColorCursors { set { mStaged[DisplayIds.ColorCursors] = value; } }
		public bool AlphaCursors { set { mStaged[DisplayIds.AlphaCursors] = value; } }
		public bool DeviceBitmapCaching { set { mStaged[DisplayIds.DeviceBitmapCaching] = value; } }
		public bool AlternateFillPolygons { set { mStaged[DisplayIds.AlternateFillPolygons] = value; } }
		public bool Portrait { set { mStaged[DisplayIds.Portrait] = value; } }

		public bool Test()
		{
			if (!Check())
				return false;
			AskForTasks();
			return true;
		}

		public bool Apply()
		{
			DisplayState display = Device.Display(mDisplay);
			lock (Device.Sync)
			{
				if (!Check())
					return false;
				AskForTasks();
				foreach (DictionaryEntry entry in mStaged)
					display.Attributes[entry.Key] = entry.Value;
				return true;
			}
		}

		public bool Reset()
		{
			mStaged.Clear();
			return true;
		}

		public gcDrvCompletionTask[] CompletionTasks
		{
			get { return mTasks; }
		}

		private bool Check()
		{
			foreach (int id in mStaged.Keys)
			{
				if (Array.IndexOf(DisplayIds.Adjustable, id) == -1)
					return false;
			}
			return true;
		}

		/// <summary>
		/// A new cursor size, colour or alpha asks Windows to reset the cursor shape.
		/// </summary>
		private void AskForTasks()
		{
			DisplayState display = Device.Display(mDisplay);
			bool cursor = false;
			foreach (int id in new int[] { DisplayIds.LargeCursors, DisplayIds.ColorCursors, DisplayIds.AlphaCursors })
				cursor |= mStaged.ContainsKey(id) && !mStaged[id].Equals(display.Attributes[id]);
			mTasks = cursor
				? new gcDrvCompletionTask[] { Board.CompletionTask((int)CompletionTaskId.ResetCursorShape, 0, 0, 0, 0, 0, 0, 0) }
				: new gcDrvCompletionTask[0];
		}
	}
}
