using System;
using System.ComponentModel;
using Matrox.PowerDesk.Escapes;
using Win32 = Matrox.PowerDesk.Win32Wrapper.Win32;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// CompletionTask for cursor position setting.
	/// </summary>
	[Serializable()]
	public class CompletionTask_SetCursorPosition : CompletionTask
	{
		/// <summary>
		/// Only task ID 6 is accepted.
		/// </summary>
		public CompletionTask_SetCursorPosition( Display display, gcDrvCompletionTask task )
			: base( display, task )
		{
			// Task must indeed be a "setCursorPosition" task 
			if ( task.lTaskID != (int)CompletionTaskId.SetCursorPosition )
			{
				throw new ArgumentException( "Task ID does not denote a \"Set Cursor Position\" task.", "task" );
			}
		}

		public CompletionTask_SetCursorPosition( string displayName, gcDrvCompletionTask task )
			: base( displayName, task )
		{
			// Task must indeed be a "setCursorPosition" task 
			if ( task.lTaskID != (int)CompletionTaskId.SetCursorPosition )
			{
				throw new ArgumentException( "Task ID does not denote a \"Set Cursor Position\" task.", "task" );
			}
		}

		/// <summary>
		/// Get whether this task requires user prompting.
		/// </summary>
		public override bool NeedsPrompting
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Get the description of this task.
		/// </summary>
		/// <remarks>
		/// As no user-prompting is required, this method returns an empty string.
		/// </remarks>
		public override string Description
		{
			get
			{
				return "";
			}
		}

		/// <summary>  
		/// Executes this task.
		/// </summary>
		/// <returns>
		/// True if successfully executed, false otherwise.
		/// </returns>
		public override bool Execute()
		{
			// Manage to get display from windows display name
			Display windowsDisplayNonAttached = Display.FromName(mDisplayName);

			// Display not attached to desktop? Nothing to do...
			if ( ! windowsDisplayNonAttached.AttachedToDesktop )
			{
				// A detached display counts as success, with the cursor left where it is.
				return true;
			}

			// Get a reference to the attached display
			AttachedDisplay attachedDisplay = windowsDisplayNonAttached.AttachedDisplay;

			// Task coordinates are relative to the display; adding its area's top-left turns them
			// into desktop coordinates. Example: area left 1280, top 0 and task (100,50) give
			// (1380,50).
			return Win32.SetCursorPos(
				mTask.poTaskInfo.poCursorPos.ulXPos + attachedDisplay.Area.Left,
				mTask.poTaskInfo.poCursorPos.ulYPos + attachedDisplay.Area.Top
				);
		}
	}
}
