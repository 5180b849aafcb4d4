/*
 * Applies pending display-setting changes in two phases. For each IApplicable it visits the dirty
 * state applier and the dirty attribute appliers, and collects the completion tasks that each one
 * reports. Test only asks the appliers to test themselves. Apply applies for real, inside escape
 * transactions opened on every compatible display. PromptAndApply tests first, asks the user to
 * confirm any tasks that need prompting, and then applies. When tasks run, every rebooting task
 * and every task before the first rebooting one run at once, while later non-rebooting tasks are
 * saved to a file and run by ExecutePostRebootTasks at the next start. Working and Done are
 * static, so every caller shares them.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Matrox.PowerDesk
{
    public class Applier
    {
        /// <summary>
        /// Read and written only through Working, which locks on the Applier type.
        /// </summary>
        private static bool sWorking = false;
        //Action variables
        private static ApplierEventHandler sDone;
        /// <summary>
        /// The synchronized static accessors lock on the Applier type, which is the same lock
        /// Working takes. This way, handlers added or removed from different threads are combined
        /// one at a time.
        /// </summary>
        public static event ApplierEventHandler Done
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                sDone += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                sDone -= value;
            }
        }

        /// <summary>
        /// Set to true on entry to Apply and PromptAndApply, and set to false just before Done is
        /// raised on every return path.
        /// </summary>
        public static bool Working
        {
            get { lock (typeof(Applier)) { return sWorking; } }
            set { lock (typeof(Applier)) { sWorking = value; } }
        }

        /// <summary>
        /// The public overloads accept plain objects and cast each one to IApplicable, so an
        /// argument of another type throws InvalidCastException before any applier is touched.
        /// </summary>
        public static bool Test(object applicable, bool reset)
        {
            return Test((IApplicable)applicable, reset);
        }

        /// <summary>
        /// Each element is cast on its own and copied into a typed IApplicable array, which is then
        /// handed to the internal overload.
        /// </summary>
        public static bool Test(object[] applicables, bool reset)
        {
            ArrayList al = new ArrayList();
            foreach (object o in applicables)
                al.Add((IApplicable)o);
            return Test((IApplicable[])al.ToArray(typeof(IApplicable)), reset);
        }

        /// <summary>
        /// The sender passed here, null in this overload, ends up as the sender argument of each
        /// applicable's OnCompletion.
        /// </summary>
        public static bool Apply(object applicable)
        {
            return Apply(null, applicable);
        }

        public static bool Apply(object sender, object applicable)
        {
            return Apply(sender, (IApplicable)applicable);
        }

        public static bool Apply(object[] applicables)
        {
            return Apply(null, applicables);
        }

        public static bool Apply(object sender, object[] applicables)
        {
            ArrayList al = new ArrayList();
            foreach (object o in applicables)
                al.Add((IApplicable)o);
            return Apply(sender, (IApplicable[])al.ToArray(typeof(IApplicable)));
        }

        public static bool PromptAndApply(object applicable)
        {
            return PromptAndApply(null, applicable);
        }

        public static bool PromptAndApply(object sender, object applicable)
        {
            return PromptAndApply(sender, (IApplicable)applicable);
        }

        public static bool PromptAndApply(object[] applicables)
        {
            return PromptAndApply(null, applicables);
        }

        public static bool PromptAndApply(object sender, object[] applicables)
        {
            ArrayList al = new ArrayList();
            foreach (object o in applicables)
                al.Add((IApplicable)o);
            return PromptAndApply(sender, (IApplicable[])al.ToArray(typeof(IApplicable)));
        }

        /// <summary>
        /// Wraps the single applicable in a one-element array, so both forms go through the same
        /// array logic.
        /// </summary>
        internal static bool Test(IApplicable applicable, bool reset)
        {
            return Test(new IApplicable[] { applicable }, reset);
        }

        /// <summary>
        /// Runs AccumulateTasks with TestAndRetrieve, which only tests each dirty applier, and the
        /// collected tasks are then dropped. Reset runs only after every test has passed. On a
        /// failure nothing is reset, so the appliers keep their state for a later attempt.
        /// </summary>
        internal static bool Test(IApplicable[] applicables, bool reset)
        {
            // Starts as null, which TestAndRetrieve treats as an empty list on its first append.
            ICompletionTask[] tasks = null;
            bool[] statesApplied;
            bool[] attributesApplied;

            if (AccumulateTasks(applicables, new RetrieveTasks(TestAndRetrieve), ref tasks, out statesApplied, out attributesApplied))
            {
                if (reset) //Only do the reset if successful
                {
                    foreach (IApplicable applicable in applicables)
                    {
                        if (applicable.StateApplier != null)
                            applicable.StateApplier.Reset();

                        foreach (IAttributesApplier aa in applicable.AttributesAppliers)
                            aa.Reset();
                    }
                }

                return true;
            }
            else
                return false;
        }

        internal static bool Apply(object sender, IApplicable applicable)
        {
            return Apply(sender, new IApplicable[] { applicable });
        }

        internal static bool Apply(object sender, IApplicable[] applicables)
        {
            // Set before the transactions open, so Working reads true for the whole apply.
            Working = true;

            ICompletionTask[] tasks = new ICompletionTask[0];
            bool[] statesApplied;
            bool[] attributesApplied;

            //Store the display names before anything else
            ArrayList transactions = new ArrayList();
            // One transaction is created per compatible display, and all are begun before any
            // applier runs. Both return paths end every transaction in the same list, so each
            // Begin has one matching End.
            foreach (Devices.IPowerDeskCompatibleDisplay display in Devices.PowerDeskCompatibleDisplay.All)
                transactions.Add(new PowerDesk.Escapes.Transaction(display.Name));
            foreach (PowerDesk.Escapes.Transaction t in transactions)
                t.Begin();

            // ApplyAndRetrieve applies and resets each dirty applier in turn. It stops at the
            // first failure, so appliers visited earlier may already be applied and reset when
            // false comes back.
            if (AccumulateTasks(applicables, new RetrieveTasks(ApplyAndRetrieve), ref tasks, out statesApplied, out attributesApplied))
            {
                // Tasks run only if every applier succeeded. If any task fails, the call returns
                // false and no OnCompletion is called.
                if (PerformTasks(tasks))
                {
                    // statesApplied and attributesApplied are indexed like applicables, and tell
                    // each applicable which of its parts AccumulateTasks applied.
                    for (int i = 0; i < applicables.Length; i++)
                    {
                        applicables[i].OnCompletion(sender, statesApplied[i], attributesApplied[i]);
                    }
                    // Working is cleared and Done is raised before the transactions end, so Done
                    // handlers run while the display transactions are still open.
                    Working = false;
                    if (sDone != null)
                        sDone.Invoke();

                    foreach (PowerDesk.Escapes.Transaction t in transactions)
                        t.End();

                    return true;
                }
            }

            // Failure path for either AccumulateTasks or PerformTasks, where the transactions end
            // first and Working is cleared afterwards.
            foreach (PowerDesk.Escapes.Transaction t in transactions)
                t.End();
            Working = false;
            if (sDone != null)
                sDone.Invoke();
            return false;
        }

        internal static bool PromptAndApply(object sender, IApplicable applicable)
        {
            return PromptAndApply(sender, new IApplicable[] { applicable });
        }

        internal static bool PromptAndApply(object sender, IApplicable[] applicables)
        {
            Working = true;

            ICompletionTask[] tasks = new ICompletionTask[0];
            bool[] statesApplied;
            bool[] attributesApplied;

            // The first pass only tests the appliers. The tasks it gathers are the ones shown to
            // the user for confirmation, and nothing is applied yet.
            if (AccumulateTasks(applicables, new RetrieveTasks(TestAndRetrieve), ref tasks, out statesApplied, out attributesApplied))
            {
                // PromptTasks also returns true when no task needs prompting. The test-phase tasks
                // are then discarded, and the apply pass below collects fresh tasks, which are the
                // ones actually performed.
                if (PromptTasks(tasks))
                {
                    tasks = new ICompletionTask[0];

                    //Store the display names before anything else
                    ArrayList transactions = new ArrayList();
                    // Transactions open only after the user has agreed, so a declined prompt never
                    // begins a transaction.
                    foreach (Devices.IPowerDeskCompatibleDisplay display in Devices.PowerDeskCompatibleDisplay.All)
                        transactions.Add(new PowerDesk.Escapes.Transaction(display.Name));
                    foreach (PowerDesk.Escapes.Transaction t in transactions)
                        t.Begin();

                    // Same apply-then-perform sequence as Apply, with OnCompletion called for each
                    // applicable only after every task has succeeded.
                    if (AccumulateTasks(applicables, new RetrieveTasks(ApplyAndRetrieve), ref tasks, out statesApplied, out attributesApplied))
                    {
                        if (PerformTasks(tasks))
                        {
                            for (int i = 0; i < applicables.Length; i++)
                            {
                                applicables[i].OnCompletion(sender, statesApplied[i], attributesApplied[i]);
                            }
                            Working = false;
                            if (sDone != null)
                                sDone.Invoke();

                            foreach (PowerDesk.Escapes.Transaction t in transactions)
                                t.End();

                            return true;
                        }
                    }
                    // Reached when the apply pass or a task fails after confirmation; the
                    // transactions still end before Done is raised below.
                    foreach (PowerDesk.Escapes.Transaction t in transactions)
                        t.End();
                }
                else
                {
                    // A declined prompt resets the state applier and every attribute applier of
                    // each applicable, as Test does with reset set.
                    foreach (IApplicable applicable in applicables)
                    {
                        if (applicable.StateApplier != null)
                            applicable.StateApplier.Reset();

                        foreach (IAttributesApplier aa in applicable.AttributesAppliers)
                            aa.Reset();
                    }
                }
            }
            // Shared exit for a failed test pass, a declined prompt, and a failed apply or task,
            // so Done is raised in every one of these cases.
            Working = false;
            if (sDone != null)
                sDone.Invoke();
            return false;
        }

        /// <summary>
        /// Asks the applier to test itself and appends the tasks it reports after the tasks already
        /// gathered, so the order of the walk is kept. The tasks are appended even when the test
        /// fails.
        /// </summary>
        private static bool TestAndRetrieve(IApplier applier, ref ICompletionTask[] tasks)
        {
            ICompletionTask[] moreTasks;
            bool ok = applier.Test(out moreTasks);
            ArrayList al = new ArrayList();
            if (tasks != null)
                al.AddRange(tasks);
            al.AddRange(moreTasks);
            tasks = ((ICompletionTask[])al.ToArray(typeof(ICompletionTask)));

            return ok;
        }

        /// <summary>
        /// Works like TestAndRetrieve but applies for real. Reset is called only when Apply
        /// succeeds, so a failed applier is not reset.
        /// </summary>
        private static bool ApplyAndRetrieve(IApplier applier, ref ICompletionTask[] tasks)
        {
            ICompletionTask[] moreTasks;
            bool ok = applier.Apply(out moreTasks);
            if (ok)
                applier.Reset();

            ArrayList al = new ArrayList();
            if (tasks != null)
                al.AddRange(tasks);
            al.AddRange(moreTasks);
            tasks = ((ICompletionTask[])al.ToArray(typeof(ICompletionTask)));

            return ok;
        }

        /// <summary>
        /// Common signature for TestAndRetrieve and ApplyAndRetrieve, so AccumulateTasks can run
        /// either pass over the same walk.
        /// </summary>
        private delegate bool RetrieveTasks(IApplier applier, ref ICompletionTask[] tasks);

        /// <summary>
        /// Walks the applicables in order and calls retrieveTasks on each dirty applier, returning
        /// false at the first failure. If the state applier is dirty and its State is true, the
        /// dirty attribute appliers run first and then the state applier. If State is false, the
        /// state applier runs first and the attributes follow. For example, a dirty state with
        /// State false and one dirty attribute calls retrieveTasks for the state and then for the
        /// attribute, and sets both flags at that index to true.
        /// </summary>
        private static bool AccumulateTasks(
            IApplicable[] applicables,
            RetrieveTasks retrieveTasks,
            ref ICompletionTask[] tasks,
            out bool[] statesApplied,
            out bool[] attributesApplied
            )
        {
            // A null array or delegate returns false with both out arrays set to null.
            if (applicables == null || retrieveTasks == null || retrieveTasks == null)
            {
                statesApplied = null;
                attributesApplied = null;
                return false;
            }

            // One flag per applicable. A flag stays false when that part was not dirty or was
            // never reached.
            statesApplied = new bool[applicables.Length];
            attributesApplied = new bool[applicables.Length];
            IApplicable applicable;
            bool stateApplied;

            for (int i = 0; i < applicables.Length; i++)
            {
                applicable = applicables[i];
                // The local stateApplied only records that the attributes were already handled in
                // the State-true branch, so the loop below does not run them a second time.
                stateApplied = false;

                if (applicable.StateApplier != null && applicable.StateApplier.IsDirty)
                {
                    if (applicable.StateApplier.State)
                    {
                        stateApplied = true;
                        foreach (IAttributesApplier AttributesApplier in applicable.AttributesAppliers)
                        {
                            if (AttributesApplier.IsDirty)
                            {
                                // An early false leaves the flag arrays partly filled, and tasks
                                // holds whatever was appended before the failure.
                                if (!(retrieveTasks(AttributesApplier, ref tasks)))
                                    return false;
                                attributesApplied[i] = true;
                            }
                        }
                    }

                    if (!(retrieveTasks(applicable.StateApplier, ref tasks)))
                        return false;
                    statesApplied[i] = true;
                }

                // Handles applicables whose state is clean, missing, or dirty with State false.
                if (!stateApplied)
                {
                    foreach (IAttributesApplier AttributesApplier in applicable.AttributesAppliers)
                    {
                        if (AttributesApplier.IsDirty)
                        {
                            if (!(retrieveTasks(AttributesApplier, ref tasks)))
                                return false;
                            attributesApplied[i] = true;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a single message from the title, adds one bullet line for each distinct task that
        /// needs prompting, and shows a Yes/No box only when at least one task does. If no task
        /// needs prompting, it returns true without showing anything.
        /// </summary>
        private static bool PromptTasks(ICompletionTask[] tasks)
        {
            bool needsPrompting = false;
            bool result = true;

            string desc = StaticManagers.StringManager.GetString("CompletionTask.PromptTitle") + Environment.NewLine;
            string bullet = StaticManagers.StringManager.GetString("CompletionTask.Bullet");
            //Retrieve only the unique completion tasks
            tasks = (ICompletionTask[])ListAlgos.Unique(tasks).ToArray(typeof(ICompletionTask));
            foreach (ICompletionTask task in tasks)
            {
                needsPrompting = needsPrompting || task.NeedsPrompting;
                if (task.NeedsPrompting)
                    desc += Environment.NewLine + bullet + task.Description;
            }
            if (needsPrompting)
            {
                desc += Environment.NewLine + Environment.NewLine
                    + StaticManagers.StringManager.GetString("Message.Text.ConfirmTasks");
                string label = StaticManagers.StringManager.GetString("Message.Caption.Warning");
                // Only a Yes answer lets the caller continue to the apply pass.
                result = (MessageBox.Show(desc, label, MessageBoxButtons.YesNo) == DialogResult.Yes);
            }

            return result;
        }

        /// <summary>
        /// Splits the tasks at the first rebooting one and drops duplicates within each list by
        /// Equals. For example, for [A, R, B, B], where only R reboots, A and R run now and B is
        /// saved once for the next start. A non-rebooting task that comes after a reboot never runs
        /// now.
        /// </summary>
        private static bool PerformTasks(ICompletionTask[] tasks)
        {
            bool reboot = false;
            ArrayList rebootTasks = new ArrayList();
            ArrayList postRebootTasks = new ArrayList();

            foreach (ICompletionTask task in tasks)
            {
                if (task.Reboots)
                {
                    reboot = true;
                    if (!rebootTasks.Contains(task))
                        rebootTasks.Add(task);
                }
                else
                {
                    if (reboot)
                    {
                        if (!postRebootTasks.Contains(task))
                            postRebootTasks.Add(task);
                    }
                    else
                    {
                        if (!rebootTasks.Contains(task))
                            rebootTasks.Add(task);
                    }
                }

            }
            // The post-reboot file is written before any task runs, so it already exists when a
            // reboot task calls ExitWindows. An empty list writes nothing.
            Serialize((ICompletionTask[])postRebootTasks.ToArray(typeof(ICompletionTask)));

            foreach (ICompletionTask task in rebootTasks)
            {
                // The first failing task stops the run and deletes the saved file, so a failed
                // apply leaves no tasks for the next start.
                if (!task.Execute())
                {
                    DeletePostRebootTasks();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the tasks with BinaryFormatter to CompletionTasks.dat in the current shared user
        /// directory. A null or empty array writes nothing. When the file is missing, it is first
        /// created through CreateAccessibleFile, and if that fails nothing is written.
        /// </summary>
        private static void Serialize(ICompletionTask[] tasks)
        {
            if (tasks != null && tasks.Length > 0)
            {
                string pathFile = UserSharedDirectories.CurrentPowerDesk.FullName + "\\CompletionTasks.dat";

                //If the file was created in "locked" mode under Windows XP due to service account
                //compatibility issues, try to resolve this
                //(FileSecurity only works correctly at file creation time).
                if (!File.Exists(pathFile) && !Win32Wrapper.Win32Kernel.CreateAccessibleFile(pathFile))
                {
                    return;
                }

                FileStream fs = new FileStream(pathFile, FileMode.OpenOrCreate);
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(fs, tasks);
                fs.Close();
            }
        }

        /// <summary>
        /// Removes the file that Serialize writes, using the same path; a missing file is not an
        /// error.
        /// </summary>
        private static void DeletePostRebootTasks()
        {
            string pathFile = UserSharedDirectories.CurrentPowerDesk.FullName + "\\CompletionTasks.dat";

            if (File.Exists(pathFile))
                File.Delete(pathFile);
        }

        /// <summary>
        /// Reads back the tasks saved by Serialize, deletes the file, and runs the tasks in order
        /// until one fails. StoredTypesBinder is set as the formatter's binder, so it resolves the
        /// stored types. If deserializing throws, the exception is logged and the empty array
        /// stays, so nothing runs. With no file, nothing runs either.
        /// </summary>
        internal static void ExecutePostRebootTasks()
        {
            string pathFile = UserSharedDirectories.CurrentPowerDesk.FullName + "\\CompletionTasks.dat";
            ICompletionTask[] tasks = new ICompletionTask[0];

            if (File.Exists(pathFile))
            {
                FileStream fs = new FileStream(pathFile, FileMode.OpenOrCreate);
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new Settings.StoredTypesBinder();
                try
                {
                    tasks = (ICompletionTask[])bf.Deserialize(fs);
                }
                catch (Exception e)
                {
                    DiagnosticLog.LogException(e);
                }
                finally
                {
                    fs.Close();
                    // Deleting the file in finally means each saved set is tried at most once,
                    // even if it cannot be read back.
                    File.Delete(pathFile);
                }
            }

            // Tasks after the first failing one are skipped and are not saved again.
            foreach (ICompletionTask task in tasks)
            {
                if (!task.Execute())
                {
                    return;
                }
            }
            return;
        }
    }
}
