/*
 * Runs completion tasks that the hardware notification plugin reports outside any apply. On Start
 * it subscribes to CompletionTasksPending, and each event runs its tasks in order until one fails,
 * with no prompting, no reboot split and no saved file.
 */
using System;

using Matrox.PowerDesk.Plugins;
using Matrox.PowerDesk.DriverNotify;

namespace Matrox.PowerDesk.Tasks
{
	internal class AutonomousCompletionTasks : MarshalByRefObject, IStartable
	{
		#region LifeTime

        bool IStartable.Initialize()
		{
            return true;
        }

        bool IStartable.Start()
        {
            HardwareNotifications hwNotify = (HardwareNotifications)PluginInstances.GetPlugin(typeof(HardwareNotifications));
            hwNotify.CompletionTasksPending += new HardwareNotifications.CompletionTasksPendingHandler(TaskRequest);
            return true;
        }

        void IStartable.Stop()
        {
        }

		#endregion

        
        private void TaskRequest(object sender, CompletionTaskEventArgs e)
        {
            // A failed task stops the loop, and the remaining tasks in that event are dropped.
            foreach (ICompletionTask task in e.CompletionTasks)
            {
                if (!task.Execute())
                    return;
            }
            return;
        }         
	}
}
