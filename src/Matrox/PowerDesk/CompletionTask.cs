/*
 * Turns task records from the driver into executable completion tasks. FromDriverData switches on
 * the record's task ID and builds one private task class per ID, resolving the display that the
 * task acts on. For the IDs that carry an output index, any lookup failure becomes an
 * ApplicationException. Each task class is serializable, so it can be stored for after a reboot,
 * and overrides Equals and GetHashCode for the duplicate checks the Applier makes. Each class
 * implements ICompletionTask explicitly: whether it needs confirmation, its text, whether it
 * reboots, and Execute, which reports success. Only the reboot task reboots, and only the reboot
 * and mode change tasks can ask for confirmation.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Win32Wrapper;

namespace Matrox.PowerDesk
{
    internal sealed partial class CompletionTask
    {
        /// <summary>
        /// Does nothing and always succeeds. All instances compare equal and hash by type, so any
        /// two of them count as duplicates.
        /// </summary>
        [Serializable]
            private class CompletionTaskNop : ICompletionTask
        {
            public CompletionTaskNop()
            {
            }
            #region ICompletionTask implementation
            public override bool Equals(Object src)
            {
                if (src == null || !(src is CompletionTaskNop)) return false;
                return true;
            }
            public override int GetHashCode()
            {
                return GetType().GetHashCode();
            }

            bool ICompletionTask.NeedsPrompting
            {
                get { return false; }
            }
            string ICompletionTask.Description
            {
                get { return ""; }
            }
            bool ICompletionTask.Execute()
            {
                return true;
            }
            bool ICompletionTask.Reboots
            {
                get { return false; }
            }
            #endregion
        }

        /// <summary>
        /// Re-applies the display's current mode through ForceChangeMode. Equality follows the
        /// display, so two resets of the same display are the same task.
        /// </summary>
        [Serializable]
            private class CompletionTaskDisplayReset : ICompletionTask
        {
            private IAttachedDisplay mDisplay;
            /// <summary>
            /// A null display is rejected here, so Equals, GetHashCode and Execute can use mDisplay
            /// without checks.
            /// </summary>
            public CompletionTaskDisplayReset(IAttachedDisplay display)
            {
                if (display == null)
                    throw new ArgumentNullException("display");
                mDisplay = display;
            }
            #region ICompletionTask implementation
            public override bool Equals(Object src)
            {
                if (src == null || !(src is CompletionTaskDisplayReset)) return false;
                CompletionTaskDisplayReset dr = (CompletionTaskDisplayReset)src;
                return mDisplay.Equals(dr.mDisplay);
            }

            public override int GetHashCode()
            {
                return mDisplay.GetHashCode();
            }

            bool ICompletionTask.NeedsPrompting
            {
                get { return false; }
            }
            string ICompletionTask.Description
            {
                get { return ""; }
            }

            bool ICompletionTask.Execute()
            {
                // The mode is read when the task runs, not when it is built, so it reflects
                // whatever the earlier tasks changed.
                return mDisplay.ForceChangeMode(new ModeChange(mDisplay.Mode));
            }
            bool ICompletionTask.Reboots
            {
                get { return false; }
            }
            #endregion
        }

        /// <summary>
        /// Switches one display to the size, pixel depth and refresh rate given in a driver record.
        /// </summary>
        [Serializable]
            private class CompletionTaskModeChange : ICompletionTask
        {
            private IAttachedDisplay mDisplay;
            private ModeChange mModeChange;

            /// <summary>
            /// Rejects any record whose ID is not ModeChange, so the nested mode fields are only
            /// read for the matching kind of record. The constructed ModeChange takes width and
            /// height as a Size, then depth, then refresh rate.
            /// </summary>
            public CompletionTaskModeChange(IAttachedDisplay display, Escapes.gcDrvCompletionTask task)
            {
                if (display == null)
                    throw new ArgumentNullException("display");

                if (task == null)
                    throw new ArgumentNullException("task");

                if (task.lTaskID != (int)Escapes.CompletionTaskId.ModeChange)
                    throw new ArgumentException("Task ID does not denote a \"display mode change\" task.", "task");

                mDisplay = display;
                mModeChange = new ModeChange(new System.Drawing.Size(
                        task.poTaskInfo.poChange.poMode.iDisplayWidth,
                        task.poTaskInfo.poChange.poMode.iDisplayHeight),
                    task.poTaskInfo.poChange.poMode.iPixelDepth,
                    task.poTaskInfo.poChange.poMode.iRefreshRate);
            }
            #region ICompletionTask implementation
            /// <summary>
            /// Two tasks are equal only if both the display and the requested mode match.
            /// </summary>
            public override bool Equals(Object src)
            {
                if (src == null || !(src is CompletionTaskModeChange)) return false;
                CompletionTaskModeChange mc = (CompletionTaskModeChange)src;
                return mDisplay.Equals(mc.mDisplay)
                    && mModeChange.Equals(mc.mModeChange);
            }

            public override int GetHashCode()
            {
                // Equal tasks have equal parts, and so equal sums, which keeps hashing consistent
                // with Equals.
                return mDisplay.GetHashCode() + mModeChange.GetHashCode();
            }

            /// <summary>
            /// Asks for confirmation only when the size or the pixel depth differs from the
            /// display's current mode. For example, going from 1024x768 at 32 bpp and 60 Hz to the
            /// same size and depth at 75 Hz returns false, so a change of refresh rate alone runs
            /// without a prompt.
            /// </summary>
            bool ICompletionTask.NeedsPrompting
            {
                get
                {
                    bool resizeNeeded = false;
                    bool bppChangeNeeded = false;
                    Mode currMode = mDisplay.Mode;

                    resizeNeeded = !currMode.Size.Equals(mModeChange.Size);
                    bppChangeNeeded = (mDisplay.Mode.PixelDepth != mModeChange.PixelDepth);

                    if (resizeNeeded || bppChangeNeeded)
                        return true;
                    return false;
                }
            }
            /// <summary>
            /// Chooses the resource format that matches the exact set of changed properties,
            /// checking all three first and single ones last, then wraps the result in the
            /// ForDisplay format with the display's DesktopIndex. For example, a change of size and
            /// rate only uses WidthHeightRefresh with width, height and frequency. If nothing
            /// differs, the inner description stays empty.
            /// </summary>
            string ICompletionTask.Description
            {
                get
                {
                    bool resizeNeeded = false;
                    bool freqChangeNeeded = false;
                    bool bppChangeNeeded = false;
                    string modeChangeDescription = "";

                    Mode currMode = mDisplay.Mode;
                    resizeNeeded = !currMode.Size.Equals(mModeChange.Size);
                    bppChangeNeeded = (mDisplay.Mode.PixelDepth != mModeChange.PixelDepth);
                    freqChangeNeeded = (mDisplay.Mode.Frequency != mModeChange.Frequency);

                    if (resizeNeeded && bppChangeNeeded && freqChangeNeeded)
                    {
                        string fmt = StaticManagers.StringManager.GetString("CompletionTask.ChangeMode.Format.WidthHeightBppRefresh");
                        modeChangeDescription = String.Format(fmt,
                            mModeChange.Size.Width,
                            mModeChange.Size.Height,
                            mModeChange.PixelDepth,
                            mModeChange.Frequency);
                    }
                    else if (resizeNeeded && bppChangeNeeded)
                    {
                        string fmt = StaticManagers.StringManager.GetString("CompletionTask.ChangeMode.Format.WidthHeightBpp");
                        modeChangeDescription = String.Format(
                            fmt,
                            mModeChange.Size.Width,
                            mModeChange.Size.Height,
                            mModeChange.PixelDepth
                            );

                    }
                    else if (resizeNeeded && freqChangeNeeded)
                    {
                        string fmt = StaticManagers.StringManager.GetString("CompletionTask.ChangeMode.Format.WidthHeightRefresh");
                        modeChangeDescription = String.Format(
                            fmt,
                            mModeChange.Size.Width,
                            mModeChange.Size.Height,
                            mModeChange.Frequency
                            );
                    }
                    else if (bppChangeNeeded && freqChangeNeeded)
                    {
                        string fmt = StaticManagers.StringManager.GetString("CompletionTask.ChangeMode.Format.BppRefresh");
                        modeChangeDescription = String.Format(fmt, mModeChange.PixelDepth, mModeChange.Frequency);
                    }
                    else if (bppChangeNeeded)
                    {
                        string fmt = StaticManagers.StringManager.GetString("CompletionTask.ChangeMode.Format.Bpp");
                        modeChangeDescription = String.Format(fmt, mModeChange.PixelDepth);
                    }
                    else if (freqChangeNeeded)
                    {
                        string fmt = StaticManagers.StringManager.GetString("CompletionTask.ChangeMode.Format.Refresh");
                        modeChangeDescription = String.Format(fmt, mModeChange.Frequency);
                    }
                    else if (resizeNeeded)
                    {
                        string fmt = StaticManagers.StringManager.GetString("CompletionTask.ChangeMode.Format.WidthHeight");
                        modeChangeDescription = String.Format(fmt, mModeChange.Size.Width, mModeChange.Size.Height);
                    }

                    string modeChangeFormat = StaticManagers.StringManager.GetString("CompletionTask.ChangeMode.Format.ForDisplay");
                    return String.Format(modeChangeFormat, mDisplay.DesktopIndex, modeChangeDescription);
                }
            }
            /// <summary>
            /// Tries the full mode first. If that fails and a refresh rate was specified, it
            /// retries with size and depth only, and the retry's result becomes the result.
            /// </summary>
            bool ICompletionTask.Execute()
            {
                if (!mDisplay.ForceChangeMode(mModeChange))
                {
                    if (mModeChange.FrequencySpecified)
                    {
                        // Try again without the refresh rate.
                        ModeChange mc = new ModeChange(mModeChange.Size, mModeChange.PixelDepth);
                        return mDisplay.ForceChangeMode(mc);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            bool ICompletionTask.Reboots
            {
                get { return false; }
            }
            #endregion
        }

        /// <summary>
        /// Always asks for confirmation with its resource text, and is the only task whose Reboots
        /// is true. That flag is what makes PerformTasks save the later non-rebooting tasks for the
        /// next start. Execute returns the result of ExitWindows.
        /// </summary>
        [Serializable]
            private class CompletionTaskReboot : ICompletionTask
        {
            public CompletionTaskReboot()
            {
            }
            #region ICompletionTask implementation
            public override bool Equals(Object src)
            {
                if (src == null || !(src is CompletionTaskReboot)) return false;
                return true;
            }

            public override int GetHashCode()
            {
                return GetType().GetHashCode();
            }

            bool ICompletionTask.NeedsPrompting
            {
                get { return true; }
            }
            string ICompletionTask.Description
            {
                get { return StaticManagers.StringManager.GetString("CompletionTask.Reboot"); }
            }

            bool ICompletionTask.Execute()
            {
                return Win32System.ExitWindows();
            }
            bool ICompletionTask.Reboots
            {
                get { return true; }
            }
            #endregion
        }

        /// <summary>
        /// Makes the system list a display's modes again; it never asks for confirmation and never
        /// reboots.
        /// </summary>
        [Serializable]
            private class CompletionTaskRebuildModeList : ICompletionTask
        {

            private IAttachedDisplay mDisplay;
            public CompletionTaskRebuildModeList(IAttachedDisplay display)
            {
                if (display == null)
                    throw new ArgumentNullException("display");
                mDisplay = display;
            }
            #region ICompletionTask implementation
            public override bool Equals(Object src)
            {
                if (src == null || !(src is CompletionTaskRebuildModeList)) return false;
                CompletionTaskRebuildModeList rml = (CompletionTaskRebuildModeList)src;
                return mDisplay.Equals(rml.mDisplay);
            }
            public override int GetHashCode()
            {
                return mDisplay.GetHashCode();
            }
            bool ICompletionTask.NeedsPrompting
            {
                get { return false; }
            }
            string ICompletionTask.Description
            {
                get { return ""; }
            }
            bool ICompletionTask.Execute()
            {
                int modeNum = 0;
                // The Win32 call requires dmSize to hold the structure's size before it will fill
                // the DEVMODE.
                Win32Display.DEVMODE devMode = new Win32Display.DEVMODE();

                devMode.dmSize = (short)Marshal.SizeOf(devMode);

                // Walks the mode indices from 0 upward until EnumDisplaySettingsEx returns false.
                // The modes it finds are not kept.
                while (Win32Display.EnumDisplaySettingsEx(mDisplay.Name, modeNum, ref devMode, 0))
                {
                    modeNum++;
                }
                // Reset cache
                Win32Display.EnumDisplaySettingsEx(mDisplay.Name, 0, ref devMode, 0);
                // Always reports success, whatever the enumeration returned.
                return true;
            }
            bool ICompletionTask.Reboots
            {
                get { return false; }
            }
            #endregion
        }

        [Serializable]
            private partial class CompletionTaskSetCursorPosition : ICompletionTask
        {
            /// <summary>
            /// Holds a desktop position, not a position relative to the display, once the
            /// constructor has run.
            /// </summary>
            private System.Drawing.Point mPosition;
            /// <summary>
            /// The task's cursor position is relative to the display; adding the display area's
            /// top-left makes it a desktop position.
            /// </summary>
            public CompletionTaskSetCursorPosition(IAttachedDisplay display, Escapes.gcDrvCompletionTask task)
            {
                mPosition = new System.Drawing.Point(
                    task.poTaskInfo.poCursorPos.ulXPos + display.Area.Left,
                    task.poTaskInfo.poCursorPos.ulYPos + display.Area.Top);
            }
            /// <summary>
            /// Equality uses only the position, so two requests for the same desktop point from
            /// different displays count as one task.
            /// </summary>
            public override bool Equals(Object src)
            {
                if (src == null || !(src is CompletionTaskSetCursorPosition)) return false;
                CompletionTaskSetCursorPosition scp = (CompletionTaskSetCursorPosition)src;
                return mPosition.Equals(scp.mPosition);
            }
            public override int GetHashCode()
            {
                return mPosition.GetHashCode();
            }
            #region ICompletionTask implementation
            bool ICompletionTask.NeedsPrompting
            {
                get { return false; }
            }
            string ICompletionTask.Description
            {
                get { return ""; }
            }
            bool ICompletionTask.Execute()
            {
                // Returns SetCursorPos's result, so a refused move stops the remaining tasks.
                return Win32Windows.SetCursorPos(mPosition.X, mPosition.Y);
            }
            bool ICompletionTask.Reboots
            {
                get { return false; }
            }
            #endregion
        }
        /// <summary>
        /// Resets the cursor shape for one display by showing a form that is built from that
        /// display.
        /// </summary>
        [Serializable]
            private class CompletionTaskResetCursorShape : ICompletionTask
        {
            private IAttachedDisplay mDisplay;

            public CompletionTaskResetCursorShape(IAttachedDisplay display)
            {
                if (display == null)
                    throw new ArgumentNullException("display");
                mDisplay = display;
            }
            public override bool Equals(Object src)
            {
                if (src == null || !(src is CompletionTaskResetCursorShape)) return false;
                CompletionTaskResetCursorShape rcs = (CompletionTaskResetCursorShape)src;
                return mDisplay.Equals(rcs.mDisplay);
            }
            public override int GetHashCode()
            {
                return mDisplay.GetHashCode();
            }
            #region ICompletionTask implementation
            bool ICompletionTask.NeedsPrompting
            {
                get { return false; }
            }
            string ICompletionTask.Description
            {
                get { return ""; }
            }
            /// <summary>
            /// Shows FormCursorShapeReset modally, so Execute returns only after the form closes.
            /// Any exception from building or showing the form is logged and reported as a failure.
            /// </summary>
            bool ICompletionTask.Execute()
            {
                try
                {
                    FormCursorShapeReset cursorShapeReset = new FormCursorShapeReset(mDisplay);
                    cursorShapeReset.ShowDialog();
                    cursorShapeReset.Dispose();
                }
                catch (Exception e)
                {
                    DiagnosticLog.LogException(e);
                    return false;
                }
                return true;
            }
            bool ICompletionTask.Reboots
            {
                get { return false; }
            }
            #endregion
        }

        /// <summary>
        /// Attaches the other displays of the same adapter to the desktop.
        /// </summary>
        [Serializable]
            private class CompletionTaskAttachSiblingsDisplays : ICompletionTask
        {
            private IDisplay mDisplay;

            public CompletionTaskAttachSiblingsDisplays(IDisplay display)
            {
                if (display == null)
                    throw new ArgumentNullException("display");
                mDisplay = display;
            }

            public override bool Equals(Object src)
            {
                if (src == null || !(src is CompletionTaskAttachSiblingsDisplays)) return false;
                CompletionTaskAttachSiblingsDisplays asd = (CompletionTaskAttachSiblingsDisplays)src;
                return mDisplay.Equals(asd.mDisplay);
            }

            public override int GetHashCode()
            {
                return mDisplay.GetHashCode();
            }

            #region ICompletionTask implementation
            bool ICompletionTask.NeedsPrompting
            {
                get { return false; }
            }

            string ICompletionTask.Description
            {
                get { return ""; }
            }
            /// <summary>
            /// Attaches every other display of the adapter that is not yet attached. It succeeds
            /// only if its own display is attached afterwards, and it never attaches that display
            /// itself.
            /// </summary>
            bool ICompletionTask.Execute()
            {
                IAdapter owner = mDisplay.Adapter;
                //first, grab all other displays
                foreach (IDisplay display in owner.Displays)
                    if (!display.Equals(mDisplay) && !display.AttachedToDesktop)
                        display.AttachedToDesktop = true;
                foreach (IDisplay display in owner.Displays)
                    if (display.Equals(mDisplay) && !display.AttachedToDesktop)
                        return false;
                return true;
            }
            bool ICompletionTask.Reboots
            {
                get { return false; }
            }
            #endregion
        }
        /// <summary>
        /// Private, so the class cannot be created; it only holds the task types and the static
        /// factories.
        /// </summary>
        private CompletionTask()
        {
        }
        /// <summary>
        /// Converts each record in order. A record that the single-record overload rejects throws,
        /// and then no array is returned.
        /// </summary>
        public static ICompletionTask[] FromDriverData(IDisplay display, Escapes.gcDrvCompletionTask[] tasks)
        {
            if (tasks == null)
                throw new ArgumentNullException("tasks");

            ArrayList completionTasks = new ArrayList();
            foreach (Escapes.gcDrvCompletionTask task in tasks)
            {
                completionTasks.Add(FromDriverData(display, task));
            }

            return (ICompletionTask[])completionTasks.ToArray(typeof(ICompletionTask));
        }

        /// <summary>
        /// Maps one driver record to a task by its ID, using display for the tasks that act on the
        /// display passed in.
        /// </summary>
        public static ICompletionTask FromDriverData(IDisplay display, Escapes.gcDrvCompletionTask task)
        {
            if (task == null)
                throw new ArgumentNullException("task");

            switch ((Escapes.CompletionTaskId)(task.lTaskID))
            {
                // ModeChange and RebuildModeList find their display through the record's output
                // index on the display's compatible adapter. Any exception from that lookup or
                // from the constructor is replaced by a single ApplicationException.
                case Escapes.CompletionTaskId.ModeChange:
                    {
                        try
                        {
                            IPowerDeskCompatibleDisplay powerDeskCompatibleDisplay = PowerDeskCompatibleDisplay.FromDisplay(display);
                            IOutput output = Output.FromAdapter(powerDeskCompatibleDisplay.PowerDeskCompatibleAdapter, task.poTaskInfo.ulOutputIndex);
                            IAttachedOutput attachedOutput = AttachedOutput.FromOutput(output);

                            return new CompletionTaskModeChange(attachedOutput.PowerDeskCompatibleDisplay, task);
                        }
                        catch
                        {
                            throw new ApplicationException("Requested completion task output index invalid");
                        }
                    }
                case Escapes.CompletionTaskId.Nop:
                    {
                        return new CompletionTaskNop();
                    }
                case Escapes.CompletionTaskId.Reboot:
                    {
                        return new CompletionTaskReboot();
                    }
                case Escapes.CompletionTaskId.RebuildModeList:
                    {
                        try
                        {
                            IPowerDeskCompatibleDisplay powerDeskCompatibleDisplay = PowerDeskCompatibleDisplay.FromDisplay(display);
                            IOutput output = Output.FromAdapter(powerDeskCompatibleDisplay.PowerDeskCompatibleAdapter, task.poTaskInfo.ulOutputIndex);
                            IAttachedOutput attachedOutput = AttachedOutput.FromOutput(output);

                            return new CompletionTaskRebuildModeList(attachedOutput.PowerDeskCompatibleDisplay);
                        }
                        catch
                        {
                            throw new ApplicationException("Requested completion task output index invalid");
                        }
                    }
                // The remaining display-bound tasks act on the display passed in, wrapped by
                // AttachedDisplay.FromDisplay.
                case Escapes.CompletionTaskId.ResetCursorShape:
                    {
                        return new CompletionTaskResetCursorShape(AttachedDisplay.FromDisplay(display));
                    }
                case Escapes.CompletionTaskId.ResetDisplay:
                    {
                        return new CompletionTaskDisplayReset(AttachedDisplay.FromDisplay(display));
                    }
                case Escapes.CompletionTaskId.SetCursorPosition:
                    {
                        return new CompletionTaskSetCursorPosition(AttachedDisplay.FromDisplay(display), task);
                    }
                case Escapes.CompletionTaskId.AttachSiblingsDisplays:
                    {
                        return new CompletionTaskAttachSiblingsDisplays(AttachedDisplay.FromDisplay(display));
                    }
                // Any ID without a case throws ArgumentException.
                default:
                    {
                        throw new ArgumentException("The task ID is not recognized by the class factory.", "taskData");
                    }
            }
        }
    }
}
