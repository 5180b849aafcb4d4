/*
 * Confirms and runs completion tasks, and carries unfinished ones across a reboot. Prompt shows
 * one Yes/No box listing only the tasks that need prompting, and Complete runs tasks in order.
 * When a reboot task is followed by more tasks, Complete saves the rest to a file in the current
 * PowerDesk user directory before rebooting. Deserialize later reads that file back once and
 * removes it.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using Matrox.Escapes;
using Escapes.QueryStrings;
using Win32Wrapper;
namespace Matrox.PowerDesk
{
	///<summary>
	/// 
	/// This class is used to handle the completion tasks in two ways.
	/// 
	/// 1. Prompt the user if the tasks is manner.
	///
	/// 2. Complete the task.
	///
	///</summary>

	public class CompletionTasksHandler : ICompletionTasksHandler
	{
		#region Serialization
		public static void Serialize (CompletionTask[] tasks)
		{
			// The file is overwritten on each call through FileMode.Create; Deserialize reads the
			// same path.
			string fileName = UserSharedDirectories.CurrentPowerDesk.FullName 
				+ @"\CompletionTasks.dat";

			FileStream fs = new FileStream (fileName , FileMode.Create);
			BinaryFormatter formatter = new BinaryFormatter();

			formatter.Serialize (fs, tasks);
			fs.Close();
		}

		public static CompletionTask[] Deserialize ()
		{
			string fileName = UserSharedDirectories.CurrentPowerDesk.FullName 
				+ @"\CompletionTasks.dat";
			
			CompletionTask[] tasks = new CompletionTask[0];
			
			// With no file, the empty array is returned, so callers never get null.
			if (File.Exists (fileName))
			{
				FileStream fs = new FileStream (fileName, FileMode.Open);
				BinaryFormatter formatter = new BinaryFormatter();

				formatter.Binder = new Settings.StoredTypesBinder();
				try
				{
					tasks = (CompletionTask[]) formatter.Deserialize (fs);
				}
				finally
				{
					// The file is deleted even when deserialization throws, so saved tasks are
					// read at most once.
					fs.Close();

					// delete the file
					File.Delete (fileName);
				}
			}
			return tasks;
		}
		#endregion

		public bool Prompt (CompletionTask[] tasks
			, IWin32Window parentWindow)
		{
			bool promptNeeded = false;
			// Starts true, so when no task needs prompting the method returns true without showing
			// any box.
			bool msgResult = true;

			// put Text for MsgBox into string
			string msgText = Resource.GetString ("CompletionTask.PromptTitle")
						+ Environment.NewLine
						+ Environment.NewLine;
			string bullet=Resource.GetString("CompletionTask.Bullet");

			foreach(CompletionTask task in tasks)
			{

				promptNeeded |= task.NeedsPrompting;
				if (task.NeedsPrompting)
				{
					msgText	+= Environment.NewLine + bullet
						+ task.Description;
				}
			}

		
			if(promptNeeded)
			{
				msgText	+= Environment.NewLine + Environment.NewLine
						+ Resource.GetString("Message.Text.ConfirmTasks");
			
				string msgCaption = Resource.GetString("Message.Caption.Warning");
				// Without a parent window the box is shown unowned; otherwise it is owned by
				// parentWindow.
				if (parentWindow == null)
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
						parentWindow, 
						msgText, 
						msgCaption,
						MessageBoxButtons.YesNo
					) == DialogResult.Yes;
				}

			}
			return msgResult;

		}

		public bool Prompt (CompletionTask[] tasks)
		{
			return this.Prompt (tasks, null);
		}
   
		public bool Complete (CompletionTask[] tasks)
		{
			bool success = true;
			for (int i=0; i < tasks.Length; i++)
			{
				// Only a reboot task that is not last triggers saving; a reboot in last place runs
				// like any other task. Example: for [A, Reboot, B, C], A runs, then B and C are
				// serialized, then Reboot runs and its result is returned.
				if (tasks [i] is CompletionTask_Reboot && i < tasks.Length-1)
				{
					ArrayList serializedTasks = new ArrayList ();
					for (int j=i+1; j < tasks.Length; j++)
					{
						serializedTasks.Add (tasks [j]);
					}
					Serialize ((CompletionTask[]) serializedTasks.ToArray (typeof (CompletionTask)));
					return tasks [i].Execute ();
				}
				// Once one task fails, the loop stops and later tasks do not run.
				success&= tasks[i].Execute ();
				if (!success)
				{
					break;
				}
			}

			return success;

		}


	}
	
}
