/*
 * Applies IApplicable objects in two passes with a confirmation step between them. The static
 * Apply overloads wrap single state or attributes appliers in the proxy classes, build an instance
 * and call Process. Process first runs the base processing with TestMode set. It then asks the
 * user to confirm the resulting tasks and the tasks at reboot, and only on success runs the base
 * processing again with TestMode cleared. If the user declines, every dirty attributes applier is
 * reset.
 */
using System;
using System.Windows.Forms;
using Matrox.Escapes;
using Win32Wrapper;

namespace Matrox.PowerDesk
{
   	public class PromptApplier : Applier
	{
		private IWin32Window mParentWindow;

		#region Constructor
		public static bool Apply (IApplicable	applicable)
		{
			PromptApplier applier = new PromptApplier (applicable);
			return applier.Process ();
		}

		public static bool Apply (IApplicable[] applicables)
		{
			PromptApplier applier = new PromptApplier (applicables);
			return applier.Process ();
		}

		/// <summary>
		/// The proxy constructors throw ArgumentNullException for a null applier, before any
		/// processing.
		/// </summary>
		public static bool Apply (IStateApplier stateApplier)
		{
			return PromptApplier.Apply (new ApplicableStateProxy (stateApplier));
		}

		public static bool Apply (IAttributesApplier attribApplier)
		{
			return PromptApplier.Apply (new ApplicableAttributesProxy (attribApplier));
		}

  		public static bool Apply (IApplicable	applicable, IWin32Window parentWindow)
		{
			PromptApplier applier = new PromptApplier (applicable, parentWindow);
			return applier.Process ();
		}

		public static bool Apply (IApplicable[] applicables, IWin32Window parentWindow)
		{
			PromptApplier applier = new PromptApplier (applicables, parentWindow);
			return applier.Process ();
		}
		protected PromptApplier (
			IApplicable applicable) 
			: this (applicable, null)
		{
		}

		protected PromptApplier (
			IApplicable applicable
			, IWin32Window parentWindow)
			: base (applicable)
		{
			mParentWindow = parentWindow;
		}

		protected PromptApplier (IApplicable[] applicables) 
			: this (applicables, null)
		{
		}

		protected PromptApplier (IApplicable[] applicables
			, IWin32Window parentWindow)
			: base (applicables)
		{
			if (applicables == null)
			{
				throw new ArgumentNullException ("applicables");
			}
			mParentWindow = parentWindow;
		}
		#endregion

		protected override bool Process () 
		{
			// The first base pass runs in test mode; because of the short-circuit, the user is
			// only asked if that pass succeeds.
			this.TestMode = true;
			// step 1 : testing attribs
			if (base.Process () && this.ConfirmResults ())
			// user has finaly confirmed attrib appliers
			{
				// Test mode is cleared only after confirmation, so the second pass runs with it
				// off.
				this.TestMode = false;
				return base.Process ();
			}	
			else
			{
				// retrived whole failed
				return false;
			}
		}
		private bool ConfirmResults ()
		{
			bool promptNeeded = false;
			bool msgResult = true;

			// put Text for MsgBox into string
			string msgText = Resource.GetString ("CompletionTask.PromptTitle")
				+ Environment.NewLine;
			string bullet=Resource.GetString("CompletionTask.Bullet");

			foreach(CompletionTask task in this.ResultingTasks)
			{
				// check if this is a duplicate
				if (msgText.IndexOf (task.Description)==-1)
				{
					promptNeeded |= task.NeedsPrompting;
					if (task.NeedsPrompting)
					{
						msgText	+= Environment.NewLine + bullet
							+ task.Description;
					}
				}
			}
			// Tasks at reboot are listed in the same box, with the same substring-based duplicate
			// check.
			foreach (CompletionTask task in this.TasksAtReboot)
			{
				// check if this is a duplicate
				if (msgText.IndexOf(task.Description)==-1)
				{
					promptNeeded |= task.NeedsPrompting;
					if (task.NeedsPrompting)
					{
						msgText	+= Environment.NewLine +bullet
							+ task.Description;
					}
				}
			}

		
			if(promptNeeded)
			{
				msgText	+= Environment.NewLine + Environment.NewLine
						+ Resource.GetString("Message.Text.ConfirmTasks");
			
				string msgCaption = Resource.GetString("Message.Caption.Warning");
				if (mParentWindow == null)
				{
					msgResult = MessageBox.Show 
					(
						msgText, 
						msgCaption,
						MessageBoxButtons.YesNo
					) == DialogResult.Yes;
				}
				else
				{
					msgResult = MessageBox.Show 
					(
						mParentWindow, 
						msgText, 
						msgCaption,
						MessageBoxButtons.YesNo
					) == DialogResult.Yes;
				}

			}

			// On a No answer, dirty attributes appliers across all applicables are reset. Proxies
			// for state appliers expose an empty array, so they contribute nothing here.
			if(msgResult == false)
				//reset the attributesAppliers that has been modified by user
			{
				foreach (IApplicable applicable in this.mApplicables)
				{
					foreach (IAttributesApplier applier in applicable.AttributesAppliers)
					{
						if (applier.Dirty)
						{
							applier.Reset();
						}
					}
				}
			}

			// True when the user answered Yes or when no listed task needed prompting.
			return msgResult;
		}
	}
}
