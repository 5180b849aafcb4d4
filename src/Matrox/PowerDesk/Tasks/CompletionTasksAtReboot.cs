/*
 * During plugin initialization, runs the tasks that were saved for after a reboot through
 * Applier.ExecutePostRebootTasks. Start and Stop do nothing.
 */
using System;

namespace Matrox.PowerDesk.Tasks
{
	internal class CompletionTasksAtReboot : MarshalByRefObject, IStartable
	{
		#region LifeTime

        bool IStartable.Initialize()
		{
			Applier.ExecutePostRebootTasks();
            return true;
		}

		#endregion
        #region IStartable implementation
        bool IStartable.Start()
        {
            return true;
        }

        void IStartable.Stop()
        {
        }

        #endregion
        
    }
}
