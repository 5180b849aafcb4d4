using System;
using System.ComponentModel;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Win32Wrapper;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// CompletionTask for system reboot.
	/// </summary>
	[Serializable()]
	public class CompletionTask_Reboot : CompletionTask
	{
		/// <summary>
		/// Only task ID 5 is accepted.
		/// </summary>
		public CompletionTask_Reboot( Display display, gcDrvCompletionTask task )
			: base( display, task )
		{
			// Task must indeed be a "reboot" task 
			if ( task.lTaskID != (int)CompletionTaskId.Reboot )
			{
				throw new ArgumentException( "Task ID does not denote a \"reboot\" task.", "task" );
			}
		}

		public CompletionTask_Reboot( string displayName, gcDrvCompletionTask task )
			: base( displayName, task )
		{
			// Task must indeed be a "reboot" task 
			if ( task.lTaskID != (int)CompletionTaskId.Reboot )
			{
				throw new ArgumentException( "Task ID does not denote a \"reboot\" task.", "task" );
			}
		}

		/// <summary>
		/// Get whether this task requires user prompting.
		/// </summary>
		public override bool NeedsPrompting
		{
			get
			{
				// Always prompts, because Execute calls Win32Ex.ExitWindows and ends the session,
				// so the user must approve first.
				return true;
			}
		}

		/// <summary>
		/// Get the description of this task.
		/// </summary>
		public override string Description
		{
			get
			{
				return ResourceStore.Instance.GetString( "CompletionTask.Reboot" );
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
			return Win32Ex.ExitWindows();
		}
	}
}
