namespace Matrox.PowerDesk.Devices {
    using System;
    using System.Collections;
    /// <summary>
    /// Exposes only adapters with at least one display attached to the desktop.
    /// </summary>
    public sealed class AttachedAdapter {

        private AttachedAdapter() {
            // Private constructor to prevent external instantiation of this class.
        }

        /// <summary>
        /// Gets the list of attached adapters on the system.
        /// </summary>
        public static IAttachedAdapter[] All {
            get {
                ArrayList list = new ArrayList();
                // Keeps the order of Adapter.All.
                foreach (IAdapter a in Adapter.All) {
                    // we only want attached in this list
                    bool isOnDesktop = false;
                    foreach (IDisplay d in a.Displays) {
                        if (d.AttachedToDesktop) {
                            isOnDesktop = true;
                            break;
                        }
                    }
                    if (isOnDesktop) {
                        list.Add(FromAdapter(a));
                    }
                }
                return (IAttachedAdapter[])list.ToArray(typeof(IAttachedAdapter));
            }
        }

        /// <summary>
        /// Returns an instance of an adapter attached to the desktop given a
        /// IAdapter.  This call will validate the given object.
        /// </summary>
        public static IAttachedAdapter FromAdapter(IAdapter adapter) {
            // Throws ApplicationException if the adapter is not in the cache or has no attached
            // display.
            return new IAttachedAdapterImpl(adapter);
        }

        /// <summary>
        /// Create an IAttachedAdapter from deserialized data (e.g from the registry).
        /// </summary>
        /// <param name="data">Serialized object (from the registry).</param>
        public static IAttachedAdapter FromSerializedObject(object data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            // Returned as is. The adapter may no longer be attached, which Valid reports.
            if (data.GetType().Equals(typeof(IAttachedAdapterImpl))) {
                return (IAttachedAdapter)data;
            } else {
                throw new ApplicationException("Unknown serialized type");
            }
        }

        /// <summary>
        /// Return true iff the adapter is attached to the desktop
        /// </summary>
        public static bool IsAttachedToDesktop(IAdapter adapter) {
            if (adapter == null) {
                throw new ArgumentNullException("adapter");
            }
            foreach (IDisplay disp in adapter.Displays) {
                if (disp.AttachedToDesktop) {
                    return true;
                }
            }
            return false;
        }

        internal static bool IsValid(IAttachedAdapter adapter) {
            // The && order matters: Displays throws for an adapter missing from the cache, so
            // attachment is checked only once the adapter is known.
            return Adapter.IsValid(adapter) && IsAttachedToDesktop(adapter);
        }

        internal static void Validate(IAttachedAdapter adapter) {
            if (!IsValid(adapter)) {
                throw new ApplicationException("Invalid adapter: " + adapter);
            }
        }

        [Serializable]
        private class IAttachedAdapterImpl : IAttachedAdapter {
            public IAttachedAdapterImpl(IAdapter adapter) {
                if (adapter == null) {
                    throw new ArgumentNullException("adapter");
                }
                // mAdapter must be set before Validate, which reads the displays through it.
                this.mAdapter = adapter;
                Validate(this);
            }
            private IAdapter mAdapter;

            // Convert instance to string.
            public override string ToString() {
                // Validate messages for this type therefore end in " (Attached)".
                return mAdapter.ToString() + " (Attached)";
            }

            // Compare to an arbitrary object.
            public override bool Equals(object src) {
                // delegate directly to the IAdapter for our implementation
                return this.mAdapter.Equals(src);
            }

            // Return a hash code.
            public override int GetHashCode() {
                // Same hash and equality as the wrapped adapter, so a wrapper and a plain IAdapter
                // with one UniqueId act as the same hashtable key.
                return mAdapter.GetHashCode();
            }


            #region IAdapter Members

            /// <summary>
            /// The IAdapter members below delegate without checking attachment. Only Valid and
            /// AttachedDisplays check it.
            /// </summary>
            bool IAdapter.Valid {
                get {
                    return AttachedAdapter.IsValid(this);
                }
            }

            string IAdapter.UniqueId {
                get {
                    return mAdapter.UniqueId;
                }
            }

            IDisplay[] IAdapter.Displays {
                get {
                    return mAdapter.Displays;
                }
            }

            string IAdapter.Description {
                get {
                    return mAdapter.Description;
                }
            }

            string IAdapter.PlugAndPlayId {
                get {
                    return mAdapter.PlugAndPlayId;
                }
            }

            string IAdapter.VendorId {
                get {
                    return mAdapter.VendorId;
                }
            }

            string IAdapter.DeviceId {
                get {
                    return mAdapter.DeviceId;
                }
            }

            string IAdapter.SubSysId {
                get {
                    return mAdapter.SubSysId;
                }
            }

            string IAdapter.Rev {
                get {
                    return mAdapter.Rev;
                }
            }

            AdapterFamily IAdapter.AdapterFamily {
                get {
                    return mAdapter.AdapterFamily;
                }
            }

            #endregion

            #region IAttachedAdapter Members

            IAttachedDisplay[] IAttachedAdapter.AttachedDisplays {
                get {
                    // Attachment is checked on every call, not only when the wrapper is made.
                    Validate(this);
                    ArrayList list = new ArrayList();
                    foreach (IDisplay disp in mAdapter.Displays) {
                        // Only attached displays
                        if (disp.AttachedToDesktop) {
                            // Kept in the adapter's sorted display order.
                            list.Add(AttachedDisplay.FromDisplay(disp));
                        }
                    }
                    return (IAttachedDisplay[])list.ToArray(typeof(IAttachedDisplay));
                }
            }

            #endregion

            private IAttachedAdapter ThisAttachedAdapter {
                // Provides easy access to the interface
                // now that it is public but must remain
                // internal to the implementation.
                get {
                    return this;
                }
            }
        }

    }
}
