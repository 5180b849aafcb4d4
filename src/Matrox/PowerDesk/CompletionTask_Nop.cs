using System;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// CompletionTask for no-ops.
	/// </summary>
	[Serializable()]
	public class CompletionTask_Nop : CompletionTask
	{
		/// <summary>
		/// Only task ID 0 is accepted; any other ID throws ArgumentException, in both constructors.
		/// </summary>
		public CompletionTask_Nop( Display display, gcDrvCompletionTask task )
			: base( display, task )
		{
			// Task must indeed be a "no-op" task 
			if ( task.lTaskID != (int)CompletionTaskId.Nop )
			{
				throw new ArgumentException( "Task ID does not denote a \"no-op\" task.", "task" );
			}
		}

		public CompletionTask_Nop( string displayName, gcDrvCompletionTask task )
			: base( displayName, task )
		{
			// Task must indeed be a "no-op" task 
			if ( task.lTaskID != (int)CompletionTaskId.Nop )
			{
				throw new ArgumentException( "Task ID does not denote a \"no-op\" task.", "task" );
			}
		}

		/// <summary>
		/// Get whether this task requires user prompting.
		/// </summary>
		public override bool NeedsPrompting
		{
			get
			{
				// Execute always succeeds without acting, so the user is never asked and
				// Description stays empty.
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
				return String.Empty;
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
			// This is a no-op
			return true;
		}
	}
}
