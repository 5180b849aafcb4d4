/*
 * Runs a background thread for each display. The thread maps a user-mode AutoResetEvent to the
 * driver through MapUserEvent, then waits on that event and on a stop event. When the driver
 * signals, it fetches the pending notification list and handles each id: panning raises Panning
 * with the output's visible area, and hardware changes raise HardwareCapabilitiesChanged. Feature
 * changes go to Feature, deferred while Applier is working, and completion tasks are either run
 * here or passed on through CompletionTasksPending. The constructor blocks until mapping is tried;
 * Dispose or the finalizer stop the thread, wait for it to unmap, and then close the events.
 */
using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Features;
using System;
using System.Collections;
using System.Threading;

namespace Matrox.PowerDesk
{
    /// <summary>
    /// 	Watches the display driver's notifications for a display and raises the matching events.
    /// </summary>
    public class DisplayNotifications: MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Handlers of these events run on the watcher thread, not on the thread that subscribed.
        /// </summary>
        public delegate void DisplayPanningHandler(object sender, Matrox.PowerDesk.DriverNotify.PanningEventArgs args);
        public delegate void HardwareCapabilitiesChangedHandler();

        internal delegate void CompletionTasksPendingHandler( object sender, Matrox.PowerDesk.DriverNotify.CompletionTaskEventArgs args );

        /// <summary>
        /// Values must match the ids in the driver's notification list: NoOp 0,
        /// CompletionTasksPending 1, Panning 2, FeaturesChanged 3, HardwareCapabilitiesChanged 4.
        /// Any other id is ignored.
        /// </summary>
        private enum NotificationId
        {
            NoOp = 0,
            CompletionTasksPending,
            Panning,
            FeaturesChanged,
            HardwareCapabilitiesChanged,
        }

        private IPowerDeskCompatibleDisplay mDisplay = null;

        /// <summary>
        /// Its handle is passed to the driver when mapped, and the driver's signals wake the
        /// watcher thread.
        /// </summary>
        private AutoResetEvent mDriverEvent = new AutoResetEvent(false);
        // Kernel-space handle of the driver event, filled in when the event
        // is mapped for the driver
        private uint mDriverEventInKernelSpace = 0;
        private Thread mDriverEventThread = null;
        /// <summary>
        /// Setting this makes the watcher thread leave its wait loop and unmap.
        /// </summary>
        private AutoResetEvent mStopEvent = new AutoResetEvent(false);
        // Used to synchronize the thread creation
        private AutoResetEvent mThreadSyncEvent = new AutoResetEvent(false);


        public DisplayNotifications( IPowerDeskCompatibleDisplay display )
        {
            mDisplay = display;
            mDriverEvent.Reset();
            mStopEvent.Reset();

            mDriverEventThread = new Thread( new ThreadStart( this.DriverEventThreadMethod ) );
            // The thread holds this object, so it must not hold the process when the owner
            // drops the object without Dispose.
            mDriverEventThread.IsBackground = true;

            // The wait returns once the thread has finished Map, so mDriverEventInKernelSpace has
            // been written before it is tested.
            mDriverEventThread.Start();
            mThreadSyncEvent.WaitOne();
            // Zero means mapping did not produce a kernel handle. Cleanup then stops the
            // still-running thread before the exception is thrown.
            if( mDriverEventInKernelSpace == 0 )
            {
                Cleanup();
                throw new ApplicationException( "Unable to cretae display driver event watcher thread." );
            }
        }

        ~DisplayNotifications()
        {
            Cleanup();
        }

        public void Dispose()
        {
            Cleanup();
            // Without this, the finalizer would run Cleanup again.
            GC.SuppressFinalize( this );
        }

        private void Cleanup()
        {
            // The stop request is followed by a wait for the thread's final signal, so the handles
            // are closed only after the thread has unmapped and stopped using them. Dispose must
            // not be called from an event handler, because that handler runs on this same thread
            // and the wait would never end.
            if( mDriverEventThread != null && mDriverEventThread.IsAlive )
            {
                mStopEvent.Set();
                mThreadSyncEvent.WaitOne();
            }

            mDriverEvent.Close();
            mStopEvent.Close();
            mThreadSyncEvent.Close();
        }

        private void DriverEventThreadMethod()
        {
            MapUserEvent driverEventMapper = new MapUserEvent( mDisplay.Name );
            unsafe
            {
                // fixed pins the field, so Map can write the kernel handle through the pointer
                // without the garbage collector moving this object.
                fixed( uint* kernelEventPointer = &this.mDriverEventInKernelSpace )
                {
                    driverEventMapper.Map( ( uint )mDriverEvent.Handle.ToInt32(), kernelEventPointer );
                }
            }

            // Releases the constructor, whether or not mapping succeeded.
            mThreadSyncEvent.Set();

            // WaitAny returns the lowest index when both events are signaled, so a pending driver
            // notification is handled before the stop request.
            AutoResetEvent[] eventsToWaitFor = { mDriverEvent, mStopEvent };
            bool keepWaiting = true;
            do
            {
                int index = AutoResetEvent.WaitAny( eventsToWaitFor );
                switch( index )
                {
                    case 0:              // The driver event is signaled
                        ProcessDriverNotificationList();
                        break;
                    case 1:              // The stop event is signaled
                        keepWaiting = false;
                        break;
                }
            }
            while( keepWaiting );

            // The driver event is unmapped before the final signal, which is the one Cleanup waits
            // for.
            driverEventMapper.Unmap( mDriverEventInKernelSpace );
            mDriverEventInKernelSpace = 0;
            mThreadSyncEvent.Set();
        }

        private void ProcessDriverNotificationList()
        {
            GetNotificationList notifQuery = new GetNotificationList( mDisplay.Name );
            int[] notifications = ( int[] )notifQuery.Notifications;
            // All pending ids come from one query and are handled in list order on this thread.
            foreach( int notificationId in notifications )
            {
                switch( notificationId )
                {
                    case ( int )NotificationId.NoOp:
                        break;
                    case ( int )NotificationId.CompletionTasksPending:
                        this.ProcessCompletionTasksPendingNotification();
                        break;
                    case ( int )NotificationId.Panning:
                        OnPanning();
                        break;
                    case ( int )NotificationId.FeaturesChanged:
                        OnFeaturesChanged();
                        break;
                    case ( int )NotificationId.HardwareCapabilitiesChanged:
                        OnHardwareCapabilitiesChanged();
                        break;
                }
            }
        }
 
        private void ProcessCompletionTasksPendingNotification()
        {
            GetEventsCompletionTasks getTasks = new GetEventsCompletionTasks( mDisplay.Name );
            gcDrvCompletionTask[] completionTasks = ( gcDrvCompletionTask[] )getTasks.CompletionTasks;

            ArrayList eventCompletionTaskList = new ArrayList();
            // Tasks with ids 7, 9 and 10 are consumed here and Nop is dropped; only the rest reach
            // subscribers. For example, a list of Nop, 7 and 12 calls PanLock.Execute and then
            // raises one event holding only the task with id 12.
            foreach( gcDrvCompletionTask completionTask in completionTasks )
            {
                    switch( completionTask.lTaskID )
                    {
                        case ( int )CompletionTaskId.Nop:
                            break;
                        case 7:
                            Matrox.PowerDesk.DriverNotify.PanLock.Execute( mDisplay );
                            break;
                        case 9:
                            Matrox.PowerDesk.DriverNotify.WindowTracking.Start( mDisplay );
                            break;
                        case 10:
                            Matrox.PowerDesk.DriverNotify.WindowTracking.Stop( mDisplay );
                            break;
                        default:
                            eventCompletionTaskList.Add( completionTask );
                            break;
                    }
            }

            // No event is raised when every task was consumed here.
            if( eventCompletionTaskList.Count != 0 )
            {
                gcDrvCompletionTask[] rEventCompletionTasks = 
                    (gcDrvCompletionTask[])eventCompletionTaskList.ToArray( typeof( gcDrvCompletionTask ) );
                ICompletionTask[] completionTasksArray = 
                    CompletionTask.FromDriverData( mDisplay, rEventCompletionTasks );
                OnCompletionTasksPending( completionTasksArray );
            }
        }

        public event DisplayPanningHandler Panning;

        private void OnPanning()
        {
            if( Panning != null )
            {
                // The visible area is read for the display's first attached output, and only when
                // someone is subscribed.
                OutputInfo oi = new OutputInfo( mDisplay.Name, mDisplay.AttachedOutputs[0].Index );
                Matrox.PowerDesk.DriverNotify.PanningEventArgs e = new Matrox.PowerDesk.DriverNotify.PanningEventArgs( mDisplay, oi.VisibleArea );
                Panning( this, e );
            }
        }

        public event HardwareCapabilitiesChangedHandler HardwareCapabilitiesChanged;

        private void OnHardwareCapabilitiesChanged()
        {
            if( HardwareCapabilitiesChanged != null )
            {
                HardwareCapabilitiesChanged();
            }
        }

        private void OnFeaturesChanged()
        {
            // Delay the notification until the current applier batch is done
            if( Applier.Working )
            {
                Applier.Done += new ApplierEventHandler( this.NotifyChanges );
            }
            else
            {
                NotifyChanges();
            }
        }

        private void NotifyChanges()
        {
            // NotifyChanges removes one Done subscription on both success and failure, so each
            // deferred subscription fires once.
            try
            {
                GetFeaturesChanges featureChangesQuery = new GetFeaturesChanges( mDisplay.Name );
                foreach( global::gcFeatureChanges featureChange in featureChangesQuery.Changes )
                {
                    // Each change handle is resolved to a feature on the display's adapter, and
                    // its change flags are forwarded with this object as the sender.
                    IFeature feature = Feature.FromHandle( mDisplay.PowerDeskCompatibleAdapter, ( int )featureChange.hFeature );
                    Feature.OnFeatureChange( feature, this, ( FeatureChanges )( featureChange.fChanges ) );
                }

                Applier.Done -= new ApplierEventHandler( this.NotifyChanges );
            }
            catch( Exception exception )
            {
                // Errors are logged and not rethrown, so a failed query does not end the watcher
                // thread.
                DiagnosticLog.LogException( exception );
                Applier.Done -= new ApplierEventHandler( this.NotifyChanges );
            }
        }
        
        internal event CompletionTasksPendingHandler CompletionTasksPending;

        private void OnCompletionTasksPending( ICompletionTask[] completionTasks )
        {
            // The tasks are wrapped by CompletionTask.FromDriverData in the caller, and
            // subscribers get them together with the display.
            if( CompletionTasksPending != null )
            {
                Matrox.PowerDesk.DriverNotify.CompletionTaskEventArgs e = new Matrox.PowerDesk.DriverNotify.CompletionTaskEventArgs( mDisplay, completionTasks );
                CompletionTasksPending( this, e );
            }
        }        
    }
}
