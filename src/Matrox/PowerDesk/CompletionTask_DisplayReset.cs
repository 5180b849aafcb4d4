using System;
using System.ComponentModel;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// CompletionTask for Display reset.
	/// </summary>
	[Serializable()]
	public class CompletionTask_DisplayReset : CompletionTask
	{
		/// <summary>
		/// Only task ID 1 is accepted. Execute resets by forcing the output's current mode again
		/// and returns that call's result.
		/// </summary>
		public CompletionTask_DisplayReset( Display display, gcDrvCompletionTask task )
			: base( display, task )
		{
			// Task must indeed be a "reset display" task 
			if ( task.lTaskID != (int)CompletionTaskId.ResetDisplay )
			{
				throw new ArgumentException( "Task ID does not denote a \"reset display\" task.", "task" );
			}
		}

		public CompletionTask_DisplayReset( string displayName, gcDrvCompletionTask task )
			: base( displayName, task )
		{
			// Task must indeed be a "reset display" task 
			if ( task.lTaskID != (int)CompletionTaskId.ResetDisplay )
			{
				throw new ArgumentException( "Task ID does not denote a \"reset display\" task.", "task" );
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
			// Retrieve adapter from its display name
			Adapter adapter = Adapter.FromDisplay( Display.FromName( mDisplayName ) );

			// Adapter not attached to desktop? Nothing to reset...
			if ( ! adapter.AttachedToDesktop )
			{
				// A detached adapter or output is skipped and still counts as success, so the task
				// does not fail the list.
				return true;
			}

			// Access to the output for which to get/set modes
			Output output = Output.FromAdapter( adapter.AttachedAdapter, mTask.poTaskInfo.ulOutputIndex );

			// Output not attached to desktop? Nothing to reset...
			if ( ! output.AttachedToDesktop )
			{
				return true;
			}

			// Get reference to attached display
			AttachedDisplay display = output.AttachedOutput.AttachedDisplay;

			// Create mode change
			ModeChange modeChange = new ModeChange( display.Mode );

			// Forcefully change mode
			return display.ForceChangeMode( modeChange );
		}
	}
}
