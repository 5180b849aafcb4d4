namespace Matrox.PowerDesk.Devices {
    using System;
    using System.Collections;
    using Matrox.PowerDesk.Win32Wrapper;

    /// <summary>
    /// Static access to the adapters behind Display.All. Nothing in this class clears the cache
    /// once built, so later hardware changes are not seen.
    /// </summary>
    public sealed class Adapter {

        private Adapter() {
            // Private constructor to prevent external instantiation of this class.
        }

        #region Static methods

        /// <summary>
        /// Runs after the first pass has put every display of this adapter in info.reserved. After
        /// this sort, Displays[0] is the display that FillInformation matches on.
        /// </summary>
        private static void SortDisplays(AdapterInfo info) {
            // Here we sort our displays by the value
            // in the AdapterDisplayIndex property.
            // This property contains the display order.

            // Get our display array.
            IDisplay[] temp = (IDisplay[])((ArrayList)info.reserved).ToArray(typeof(IDisplay));

            // Sort it.
            Array.Sort(temp, new DisplaySorter());

            // Store the array.
            info.Displays = temp;
        }

        private class DisplaySorter : System.Collections.IComparer {
            // Implement the compare method.
            public int Compare(object x, object y) {
                return ((IDisplay)x).AdapterDisplayIndex.CompareTo(((IDisplay)y).AdapterDisplayIndex);
            }
        }

        /// <summary>
        /// Finds the display device whose DeviceKey equals that of the adapter's first display. If
        /// none matches, Description and the PnP fields stay null.
        /// </summary>
        private static void FillInformation(AdapterInfo info) {
            // Get the adapter information for our adapter.
            Win32Display.DISPLAY_DEVICE dispDevice = new Win32Display.DISPLAY_DEVICE();
            // EnumDisplayDevices needs cb to hold the structure size before the call. The loop
            // ends when it returns false past the last index.
            dispDevice.cb = System.Runtime.InteropServices.Marshal.SizeOf(dispDevice);
            // Enumerate all devices.
            for (int c = 0; Win32Display.EnumDisplayDevices(null, c, ref dispDevice, 0); c++ ) {
                // Ignore mirrored devices (we don't use this flag so we don't want them).
                if ((dispDevice.StateFlags & Win32Display.DD_MIRRORING_DRIVER) == 0) {
                    // Find the entry that match our adapter. (Compare display device keys with
                    // key of the assocated display, which is same as adapter key.)
                    if (dispDevice.DeviceKey == info.Displays[0].DeviceKey) {
                        // We found it.
                        info.Description = dispDevice.DeviceString;
                        info.PlugAndPlayId = dispDevice.DeviceID;

                        // Try to extract fields from the Plug and Play ID.
                        string PnPId = dispDevice.DeviceID;
                        // These are set only on a match, and a missing tag leaves an empty string,
                        // not null. Example: for "PCI\VEN_102B&DEV_0525&SUBSYS_..." VendorId is
                        // "102B" and DeviceId is "0525".
                        info.VendorId = "";
                        info.DeviceId = "";
                        info.SubSysId = "";
                        info.Rev = "";

                        // VEN: 4 digits hexadecimal
                        if (PnPId.ToUpper().IndexOf("VEN_") != -1) {
                            // The position comes from an upper-cased copy so the tag match ignores
                            // case. The digits are taken from the original string and keep their
                            // case.
                            info.VendorId = PnPId.Substring(PnPId.ToUpper().IndexOf("VEN_") + 4, 4);
                        }
                        // DEV: 4 digits hexadecimal
                        if (PnPId.ToUpper().IndexOf("DEV_") != -1) {
                            info.DeviceId = PnPId.Substring(PnPId.ToUpper().IndexOf("DEV_") + 4, 4);
                        }
                        // SUBSYS: 8 digits hexadecimal
                        // with VID in low 4 digits and SSID in high 4 digits
                        if (PnPId.ToUpper().IndexOf("SUBSYS_") != -1) {
                            // Only the first 4 of the 8 digits are kept, which per the comment
                            // above are the high-order SSID digits.
                            info.SubSysId = PnPId.Substring(PnPId.ToUpper().IndexOf("SUBSYS_") + 7, 4);
                        }
                        // REV:
                        if (PnPId.ToUpper().IndexOf("REV_") != -1) {
                            // Only 2 characters are read after "REV_".
                            info.Rev = PnPId.Substring(PnPId.ToUpper().IndexOf("REV_") + 4, 2);
                        }
                        // The first matching device wins.
                        break;
                    }
                }

            }
        }

        #endregion Static methods

        #region Static properties


        /// <summary>
        /// Gets the list of adapters on the system.
        /// </summary>
        public static IAdapter[] All {
            get {
                EnsureCachedListIsBuilt();
                // Each call returns a new array, so callers cannot change the cached list.
                return (IAdapter[])sAdapters.ToArray(typeof(IAdapter));
            }
        }

        #endregion

        #region Private Shared Fields
        /// <summary>
        /// One entry per adapter. reserved holds the ArrayList of displays only while the cache is
        /// built, and Displays replaces it.
        /// </summary>
        private class AdapterInfo {
            public IDisplay[] Displays;
            public string Description;
            public string PlugAndPlayId;
            public string VendorId;
            public string DeviceId;
            public string SubSysId;
            public string Rev;
            public object reserved = new ArrayList();
        }

        // Used to contain adapter information and array of associated displays.
        private static Hashtable sAdapterInfo = null;
        /// <summary>
        /// Adapters in the order their first display appears in Display.All. The hashtable alone
        /// keeps no order.
        /// </summary>
        private static ArrayList sAdapters = null;
        #endregion

        private static void EnsureCachedListIsBuilt() {
            // A non-null sAdapterInfo is the only marker that the cache is built.
            if (sAdapterInfo == null) {
                // Build the hashtable and the vector.
                sAdapterInfo = new Hashtable();
                sAdapters = new ArrayList();

                // Build this in two passes.
                // We cannot simply iterate the displays group by group
                // because the adapters would never be in order.
                foreach (IDisplay disp in Display.All) {
                    IAdapter adapter = disp.Adapter;
                    // Hashtable returns null for a missing key. Keys match by UniqueId, so
                    // separate IAdapter instances of one adapter share an entry.
                    if (sAdapterInfo[adapter] == null) {
                        // It's the first display of this adapter.
                        // Add the adapter to the vector
                        // so ordering will be preserved.
                        sAdapters.Add(adapter);
                        // Add a new hashEntry keyed on the current adapter.
                        sAdapterInfo[adapter] = new AdapterInfo();
                    }
                    // Get the array list from the hashtable.
                    AdapterInfo info = (AdapterInfo)sAdapterInfo[adapter];
                    // Append the current display.
                    ((ArrayList)info.reserved).Add(disp);
                }

                // The order of this pass does not matter. Every entry was created with at least
                // one display, so Displays[0] exists in FillInformation.
                foreach (IAdapter k in sAdapterInfo.Keys) {
                    // Get the adapter info entry from the hashtable.
                    AdapterInfo info = (AdapterInfo)sAdapterInfo[k];
                    // Sort the display array.
                    SortDisplays(info);
                    // Fill in adapter information
                    FillInformation(info);
                }
            }
        }

        /// <summary>
        /// Returns an instance of the adapter given a unique identifier.
        /// </summary>
        /// <param name="id">The unique id of the adapter.</param>
        /// <returns></returns>
        internal static IAdapter FromUniqueId(string id) {
            // Not checked here. Valid or any info getter checks the id against the cache.
            return new IAdapterImpl(id);
        }

        /// <summary>
        /// Create an IAdapter from deserialized data (e.g from the registry).
        /// </summary>
        /// <param name="data">Serialized object (from the registry).</param>
        public static IAdapter FromSerializedObject(object data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            // Only the exact type is accepted, not subclasses. The object is returned without
            // checking it against the current cache.
            if (data.GetType().Equals(typeof(IAdapterImpl))) {
                return (IAdapter)data;
            } else {
                throw new ApplicationException("Unknown serialized type");
            }
        }

        [Serializable]
        private class IAdapterImpl : IAdapter {
            public IAdapterImpl(string id) {
                if (id == null)
                    throw new ArgumentNullException("id");
                this.mUniqueId = id;
            }
            private string mUniqueId;

            // Convert instance to string.
            public override string ToString() {
                return mUniqueId;
            }

            // Compare to an arbitrary object.
            public override bool Equals(object src) {
                // Any IAdapter with the same UniqueId is equal, including an attached wrapper,
                // whose Equals and GetHashCode delegate back here.
                if (src == null || !(src is IAdapter)) {
                    // object is not for us
                    return false;
                } else {
                    // compare id's
                    IAdapter a = (IAdapter)src;
                    return (this.mUniqueId == a.UniqueId);
                }
            }

            // Return a hash code.
            public override int GetHashCode() {
                return mUniqueId.GetHashCode();
            }

            #region IAdapter Members

            string IAdapter.UniqueId {
                get {
                    return mUniqueId;
                }
            }

            bool IAdapter.Valid {
                get {
                    return Adapter.IsValid(this);
                }
            }

            IDisplay[] IAdapter.Displays {
                get {
                    Adapter.Validate(this);
                    // A shallow copy, so reordering it leaves the cached order intact.
                    return (IDisplay[])Info.Displays.Clone();
                }
            }

            string IAdapter.Description {
                get {
                    Adapter.Validate(this);
                    return Info.Description;
                }
            }

            string IAdapter.PlugAndPlayId {
                get {
                    Adapter.Validate(this);
                    return Info.PlugAndPlayId;
                }
            }

            string IAdapter.VendorId {
                get {
                    Adapter.Validate(this);
                    return Info.VendorId;
                }
            }

            string IAdapter.DeviceId {
                get {
                    Adapter.Validate(this);
                    return Info.DeviceId;
                }
            }

            string IAdapter.SubSysId {
                get {
                    Adapter.Validate(this);
                    return Info.SubSysId;
                }
            }

            string IAdapter.Rev {
                get {
                    Adapter.Validate(this);
                    return Info.Rev;
                }
            }

            AdapterFamily IAdapter.AdapterFamily {
                get {
                    Adapter.Validate(this);
                    // PCI Vendor IDs
                    switch ((Info.VendorId ?? "").ToUpper()) {
                    case "1002": // ATI
                        return AdapterFamily.UnknownAti;
                    case "12D2": // NVIDIA/SGS-Thomson
                    case "10DE": // NVIDIA
                        return AdapterFamily.UnknownNVidia;
                    case "1013": // Cirrus Logic
                        return AdapterFamily.UnknownCirrus;
                    case "100E": // Diamond
                        return AdapterFamily.UnknownDiamond;
                    case "105D": // Number Nine
                        return AdapterFamily.UnknownNumber9;
                    case "5333": // S3/AccelStar
                        return AdapterFamily.UnknownS3;
                    case "100C": // Tseng Labs
                        return AdapterFamily.UnknownTseng;
                    // Only this vendor is split by device ID. Other known vendors map to one
                    // Unknown family each.
                    case "102B": // Matrox
                        // PCI Device IDs
                        switch (Info.DeviceId.ToUpper()) {
                        case "0519":
                            return AdapterFamily.Millennium;
                        case "051A":
                        case "051E":
                            return AdapterFamily.Mystique;
                        case "051B":
                        case "051F":
                            return AdapterFamily.MillenniumII;
                        case "1000":
                        case "1001":
                            return AdapterFamily.G100;
                        case "0520":
                        case "0521":
                            return AdapterFamily.G200;
                        case "0525":
                            return AdapterFamily.G4x0;
                        case "2527":
                            return AdapterFamily.G550;
                        case "0527":
                        case "0528":
                            return AdapterFamily.Parhelia;
                        default:
                            return AdapterFamily.UnknownMatrox;
                        }
                    default:
                        return AdapterFamily.Unknown;
                    }
                }
            }

            #endregion
            private IAdapter ThisIAdapter {
                // Provides easy access to the interface
                // now that it is public but must remain
                // internal to the implementation.
                get {
                    return this;
                }
            }

            private AdapterInfo Info {
                // Provide easy access to our info structure
                // shared between attached and non-attached.
                get {
                    EnsureCachedListIsBuilt();
                    // Looking up by this instance works because equality and hash go by UniqueId.
                    AdapterInfo info = (AdapterInfo)sAdapterInfo[this];
                    if (info == null) {
                        throw new ApplicationException("Invalid adapter: " + this);
                    }
                    return info;
                }
            }
        }

        internal static bool IsValid(IAdapter adapter) {
            // Builds the cache on first use, so valid means present when the cache was built.
            EnsureCachedListIsBuilt();
            // Return true iff the adpater is in the hashtable of valid adapters.
            return (sAdapterInfo[adapter] != null);
        }

        internal static void Validate(IAdapter adapter) {
            if (!IsValid(adapter)) {
                throw new ApplicationException("Invalid adapter: " + adapter);
            }
        }
    }
}
