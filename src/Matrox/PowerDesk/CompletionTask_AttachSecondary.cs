using System;
using System.ComponentModel;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// CompletionTask for second display setup.
	/// </summary>
	[Serializable()]
	public class CompletionTask_AttachSecondary : CompletionTask
	{
		/// <summary>
		/// Only task ID 8 is accepted. Execute attaches every display of the adapter that owns this
		/// task's display.
		/// </summary>
		public CompletionTask_AttachSecondary( Display display, gcDrvCompletionTask task )
			: base( display, task )
		{
			// Task must indeed be a "RVS_SETUP_SECONDARY" task 
			if ( task.lTaskID != (int)CompletionTaskId.AttachSiblingsDisplays )
			{
				throw new ArgumentException( "Task ID does not denote a \"attach secondary display\" task.", "task" );
			}
		}

		public CompletionTask_AttachSecondary( string displayName, gcDrvCompletionTask task )
			: base( displayName, task )
		{
			// Task must indeed be a "RVS_SETUP_SECONDARY" task 
			if ( task.lTaskID != (int)CompletionTaskId.AttachSiblingsDisplays )
			{
				throw new ArgumentException( "Task ID does not denote a \"attach secondary display\" task.", "task" );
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
			// Stays false if anything throws; otherwise true only when every display of the
			// adapter ends up attached, checked in a second pass after all attach attempts.
			bool success = false;
			try
			{
				Display display = Display.FromName( mDisplayName );
				Adapter adapter = display.Adapter;
				foreach ( Display disp in adapter.Displays )
				{
					// Only detached displays are set, so attached ones are left untouched.
					if( !disp.AttachedToDesktop )
					{						
						disp.AttachedToDesktop = true;
					}
				}
				success = true;
				foreach ( Display disp in adapter.Displays )
				{
					success = success && disp.AttachedToDesktop;
				}

			}
			catch( Exception )
			{            
			}

			return success;
		}
	}
}
