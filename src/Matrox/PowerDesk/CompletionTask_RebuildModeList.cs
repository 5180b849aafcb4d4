using System;
using System.ComponentModel;
using Matrox.PowerDesk.Escapes;
using Win32 = Matrox.PowerDesk.Win32Wrapper.Win32;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// CompletionTask for mode list rebuilding.
	/// </summary>
	[Serializable()]
	public class CompletionTask_RebuildModeList : CompletionTask
	{
		/// <summary>
		/// Only task ID 3 is accepted; a detached display is skipped and reported as success.
		/// </summary>
		public CompletionTask_RebuildModeList( Display display, gcDrvCompletionTask task )
			: base( display, task )
		{
			// Task must indeed be a "rebuildModeList" task 
			if ( task.lTaskID != (int)CompletionTaskId.RebuildModeList )
			{
				throw new ArgumentException( "Task ID does not denote a \"rebuild mode list\" task.", "task" );
			}
		}

		public CompletionTask_RebuildModeList( string displayName, gcDrvCompletionTask task )
			: base( displayName, task )
		{
			// Task must indeed be a "rebuildModeList" task 
			if ( task.lTaskID != (int)CompletionTaskId.RebuildModeList )
			{
				throw new ArgumentException( "Task ID does not denote a \"rebuild mode list\" task.", "task" );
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
			// There is no point rebuilding the mode list if the display is not attached.
			Display windowsDisplayNonAttached = Display.FromName(mDisplayName);
			if (!windowsDisplayNonAttached.AttachedToDesktop)
			{
				return true;
			}
			
			// Rebuild the list
			int i = 0;
			Win32.DEVMODE devMode = new Win32.DEVMODE();
			// dmSize must hold the structure size before EnumDisplaySettingsEx is called, or the
			// call fails.
			devMode.dmSize = (short)System.Runtime.InteropServices.Marshal.SizeOf( devMode );

			// Walks every mode index until the call returns false; the returned modes are
			// discarded, the walk itself is the rebuild.
			while ( Win32.EnumDisplaySettingsEx( mDisplayName, i++, ref devMode, 0 ) )
			{
			}
			// Index 0 makes the system reload the device's cached mode information.
			Win32.EnumDisplaySettingsEx( mDisplayName, 0, ref devMode, 0 );
      
			// Always true once the display is attached; the enumeration results are not checked.
			return true;
		}
	}
}
