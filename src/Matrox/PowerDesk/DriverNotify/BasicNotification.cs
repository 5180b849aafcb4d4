/*
 * Event argument types for driver notifications. BasicNotification carries the attached display
 * the notification concerns, and CompletionTaskEventArgs adds the completion tasks to pass on.
 * Both constructors reject null. The task array is stored as the same reference, so receivers see
 * the caller's array.
 */
using Matrox.PowerDesk.Devices;
using System;

namespace Matrox.PowerDesk.DriverNotify
{
    /// <summary>
    /// 	Event data for a driver notification on an attached display.
    /// </summary>
    public class BasicNotification : System.EventArgs
    {
        private IAttachedDisplay mAttachedDisplay = null;

        public BasicNotification(IAttachedDisplay attachedDisplay)
        {
            if (attachedDisplay == null)
            {
                throw new ArgumentNullException("attachedDisplay");
            }

            // Because the constructor rejects null, AttDisplay never returns null.
            mAttachedDisplay = attachedDisplay;
        }

        public IAttachedDisplay AttDisplay
        {
            get
            {
                return mAttachedDisplay;
            }
        }
    }

    /// <summary>
    /// Class related to completion task
    /// </summary>
    internal class CompletionTaskEventArgs : BasicNotification
    {
        private ICompletionTask[] mCompletionTasksArray;

        public CompletionTaskEventArgs(IAttachedDisplay attachedDisplay, ICompletionTask[] completionTasks)
            : base(attachedDisplay)
        {
            if (completionTasks == null)
            {
                throw new ArgumentNullException("completionTasks");
            }

            // The array is not copied, so changes to it by the raiser or a receiver are seen by
            // every holder.
            mCompletionTasksArray = completionTasks;
        }

        public ICompletionTask[] CompletionTasks
        {
            get
            {
                return mCompletionTasksArray;
            }
        }
    }
}
