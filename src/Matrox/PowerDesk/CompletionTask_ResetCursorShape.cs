using System;
using System.ComponentModel;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// CompletionTask for cursor shape reset.
	/// </summary>
	[Serializable()]
	public class CompletionTask_ResetCursorShape : CompletionTask
	{
		/// <summary>
		/// Only task ID 4 is accepted. Unlike the other tasks, a detached display makes Execute
		/// return false.
		/// </summary>
		public CompletionTask_ResetCursorShape( Display display, gcDrvCompletionTask task )
			: base( display, task )
		{
			// Task must indeed be a "resetCursorShape" task 
			if ( task.lTaskID != (int)CompletionTaskId.ResetCursorShape )
			{
				throw new ArgumentException( "Task ID does not denote a \"Reset Cursor Shape\" task.", "task" );
			}
		}

		public CompletionTask_ResetCursorShape( string displayName, gcDrvCompletionTask task )
			: base( displayName, task )
		{
			// Task must indeed be a "resetCursorShape" task 
			if ( task.lTaskID != (int)CompletionTaskId.ResetCursorShape )
			{
				throw new ArgumentException( "Task ID does not denote a \"Reset Cursor Shape\" task.", "task" );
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
			try
			{
				// Check if the display is attached to the desktop
				if ( AttachedDisplay.IsValid( mDisplayName ) )
				{
					// Open resetHardwareCursor so that the user has no choice but to run it
					FormCursorShapeReset formCursorShapeReset = new FormCursorShapeReset( AttachedDisplay.FromName( mDisplayName ) );
					// Modal, so Execute blocks until the dialog closes, and returns true whatever
					// the user did there.
					formCursorShapeReset.ShowDialog();
					formCursorShapeReset.Dispose();
				}
				else
				{
					//The display device isn't attached to the desktop, we can't reset the cursor
					return false;
				}
			}
			catch( Exception )
			{
				// Any exception, including one from the dialog, reports failure.
				return false;
			}
			return true;
		}
	}
}
