using System;
using System.Drawing;
using System.ComponentModel;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// CompletionTask for display mode change.
	/// </summary>
	[Serializable()]
	public class CompletionTask_ModeChange : CompletionTask
	{
		/// <summary>
		/// Target mode read from the driver task; fields not specified in it are ignored when
		/// compared to the current mode.
		/// </summary>
		private ModeChange	mModeChange;

		/// <summary>
		/// Only task ID 2 is accepted; width, height, pixel depth and refresh rate come from the
		/// task's mode block.
		/// </summary>
		public CompletionTask_ModeChange( Display display, gcDrvCompletionTask task )
			: base( display, task )
		{
			// Task must indeed be a "display mode change" task 
			if ( task.lTaskID != (int)CompletionTaskId.ModeChange )
			{
				throw new ArgumentException( "Task ID does not denote a \"display mode change\" task.", "task" );
			}

			// Extract mode change information
			mModeChange = new ModeChange(
				new Size( task.poTaskInfo.poChange.poMode.iDisplayWidth, task.poTaskInfo.poChange.poMode.iDisplayHeight ),
				task.poTaskInfo.poChange.poMode.iPixelDepth,
				task.poTaskInfo.poChange.poMode.iRefreshRate
				);
		}

		public CompletionTask_ModeChange( string displayName, gcDrvCompletionTask task )
			: base( displayName, task )
		{
			// Task must indeed be a "display mode change" task 
			if ( task.lTaskID != (int)CompletionTaskId.ModeChange )
			{
				throw new ArgumentException( "Task ID does not denote a \"display mode change\" task.", "task" );
			}

			// Extract mode change information
			mModeChange = new ModeChange(
				new Size( task.poTaskInfo.poChange.poMode.iDisplayWidth, task.poTaskInfo.poChange.poMode.iDisplayHeight ),
				task.poTaskInfo.poChange.poMode.iPixelDepth,
				task.poTaskInfo.poChange.poMode.iRefreshRate
				);
		}

		/// <summary>
		/// Equal when the base members match and the descriptions match. The description depends on
		/// the display's current mode, so the result can change once the mode changes.
		/// </summary>
		public override bool Equals( object o )
		{
			//check base class members
			if ( base.Equals( o ) )
			{
				CompletionTask otherTask = o as CompletionTask;
				//Check the description which actually has the mode change information
				if( otherTask.Description.Equals( this.Description ) )
				{
					return true;
				}
			}			 		
			return false;
		}

		public override int GetHashCode()
		{
			// Built from the same parts Equals compares; integer overflow simply wraps in the
			// default unchecked context.
			return mTask.lTaskID.GetHashCode() + mDisplayName.GetHashCode() + Description.GetHashCode();
		}

		/// <summary>
		/// Get whether this task requires user prompting.
		/// </summary>
		public override bool NeedsPrompting
		{
			get
			{
				// Manage to get display from windows display name
				Display windowsDisplay = Display.FromName( mDisplayName );
				
				// Display not attached to desktop? No need for prompting...
				if ( ! windowsDisplay.AttachedToDesktop )
				{
					return false;
				}

				// Get a reference to the attached display
				AttachedDisplay display = windowsDisplay.AttachedDisplay;

				bool changeSize, changeBpp, changeRefresh;

				CompareModeChangeToMode( display.Mode, mModeChange, out changeSize, out changeBpp, out changeRefresh );

				// A size or pixel depth change needs approval; a refresh-rate-only change does
				// not.
				if ( ! changeSize )
				{
					return changeBpp;
				}
			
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
				// Manage to get display from windows display name
				Display windowsDisplay = Display.FromName( mDisplayName );

				// Display not attached to desktop? No need for prompting..
				if ( ! windowsDisplay.AttachedToDesktop )
				{
					return "";
				}

				// Get a reference to the attached display
				AttachedDisplay display = windowsDisplay.AttachedDisplay;

				// Description of needed mode change
				bool changeSize, changeBpp, changeRefresh;
				// Empty when the requested mode already matches the current one.
				if ( ! CompareModeChangeToMode( display.Mode, mModeChange, out changeSize, out changeBpp, out changeRefresh ) )
				{
					return "";
				}

				string modeChangeDescription = "";
				// The three-way case must come before the pairs, or a full change would match a
				// pair format and lose a field.
				if ( changeSize && changeBpp && changeRefresh )
				{
					string modeFormat = ResourceStore.Instance.GetString( "CompletionTask.ChangeMode.Format.WidthHeightBppRefresh" );
					modeChangeDescription = String.Format( modeFormat, 
						mModeChange.Size.Width,
						mModeChange.Size.Height,
						mModeChange.PixelDepth,
						mModeChange.Frequency
						);
				}
				else if ( changeSize && changeBpp )
				{
					string modeFormat = ResourceStore.Instance.GetString( "CompletionTask.ChangeMode.Format.WidthHeightBpp" );
					modeChangeDescription = String.Format( modeFormat, 
						mModeChange.Size.Width,
						mModeChange.Size.Height,
						mModeChange.PixelDepth
						);
				}
				else if ( changeSize && changeRefresh )
				{
					string modeFormat = ResourceStore.Instance.GetString( "CompletionTask.ChangeMode.Format.WidthHeightRefresh" );
					modeChangeDescription = String.Format( modeFormat, 
						mModeChange.Size.Width,
						mModeChange.Size.Height,
						mModeChange.Frequency
						);
				}
				else if ( changeBpp && changeRefresh )
				{
					string modeFormat = ResourceStore.Instance.GetString( "CompletionTask.ChangeMode.Format.BppRefresh" );
					modeChangeDescription = String.Format( modeFormat, 
						mModeChange.PixelDepth,
						mModeChange.Frequency
						);
				}
				else if ( changeBpp )
				{
					string modeFormat = ResourceStore.Instance.GetString( "CompletionTask.ChangeMode.Format.Bpp" );
					modeChangeDescription = String.Format( modeFormat, 
						mModeChange.PixelDepth
						);
				}
				else if ( changeRefresh )
				{
					string modeFormat = ResourceStore.Instance.GetString( "CompletionTask.ChangeMode.Format.Refresh" );
					modeChangeDescription = String.Format( modeFormat, 
						mModeChange.Frequency
						);
				}
				else if ( changeSize )
				{
					string modeFormat = ResourceStore.Instance.GetString( "CompletionTask.ChangeMode.Format.WidthHeight" );
					modeChangeDescription = String.Format( modeFormat, 
						mModeChange.Size.Width,
						mModeChange.Size.Height
						);
				}

				// Format complete change definition
				string modeChangeFormat = ResourceStore.Instance.GetString( "CompletionTask.ChangeMode.Format.ForDisplay" );
				// The final text names the desktop index the change applies to.
				string modeChangeString = String.Format( modeChangeFormat, display.DesktopIndex, modeChangeDescription );

				// Send back complete change definition
				return modeChangeString;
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
			Display windowsDisplay = Display.FromName( mDisplayName );

			// Display not attached to desktop? Nothing to change...
			if ( ! windowsDisplay.AttachedToDesktop )
			{
				return true;
			}

			// Get a reference to the attached display
			AttachedDisplay display = windowsDisplay.AttachedDisplay;

			// Forcefully change size, bpp, and frequency
			if ( display.ForceChangeMode( mModeChange ) )
			{
				// The first attempt changes everything at once. If it fails and a refresh rate was
				// given, the retry keeps size and depth and drops the rate; with no rate given,
				// the failure is final.
				return true;
			}
			else
			{
				// Can't change bpp AND refresh rate at the same time. So change those in turn if frequency
				// was specified
				if ( mModeChange.FrequencySpecified )
				{
					ModeChange newModeChangeRequest = new ModeChange( mModeChange.Size, mModeChange.PixelDepth );
					return display.ForceChangeMode( newModeChangeRequest );
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Each flag is true only for a specified field that differs from the current mode; the
		/// result says whether any flag is set.
		/// </summary>
		private bool CompareModeChangeToMode( Mode mode, ModeChange modeChange, out bool changeSize, out bool changeBpp, out bool changeFrequency )
		{
			changeSize = modeChange.SizeSpecified && ! mode.Size.Equals( modeChange.Size );
			changeBpp = modeChange.PixelDepthSpecified && ! ( mode.PixelDepth == modeChange.PixelDepth );
			changeFrequency = modeChange.FrequencySpecified && !( mode.Frequency == modeChange.Frequency );

			// No change needed if we don't change size, bpp, frequency or any combination thereoff...
			return ( changeSize || changeBpp || changeFrequency );
		}
	}
}
