/*
 * Wraps the Win32 display devices behind the IDisplay interface, and layers adapter views over
 * them that filter by vendor and by desktop attachment. The static Display constructor enumerates
 * every non-mirroring device once. For each one it creates an IDisplayImpl, identified by its
 * adapter id and its display index on that adapter, and stores a DisplayInfo record for it in
 * sDisplayInfo and sDisplayList. A display-change handler later refreshes only the attached flag
 * in those shared records. IDisplayImpl finds its record lazily by matching itself against the
 * list, and attaching or detaching writes a DEVMODE to the registry through
 * ChangeDisplaySettingsEx before applying every pending change with one reset. MatroxAdapter and
 * MatroxAttachedAdapter wrap an existing IAdapter, forward its properties, and re-check their own
 * filter when they are built.
 */
#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;
using Matrox.PowerDesk.Win32Wrapper;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace Matrox.PowerDesk.Devices
{
    /// <summary>
    /// Public interface to the 'Display' core object
    /// </summary>
    public sealed class Display
    {
        /// <summary>
        /// Mutable per-device record created by the static constructor. Only AttachedToDesktop
        /// changes afterwards, and only in FirstChanceDisplayChangedHandlerInternal. Because
        /// IDisplayImpl caches the same object in mInfo, those updates are also seen by instances
        /// that already resolved their info.
        /// </summary>
        class DisplayInfo
        {
            public string DeviceKey;                // Win32: Registry Key
            public string DeviceName;               // Win32: \\.\<Name>
            /// <summary>
            /// EnumIndex counts every enumerated device, mirroring drivers included, while
            /// DesktopIndex counts only the devices kept. For example, with a mirroring driver at
            /// enum index 1, the next kept device gets EnumIndex 2 and DesktopIndex 1.
            /// </summary>
            public int EnumIndex;                   // Win32: enum index
            public int DesktopIndex;                // index on the desktop
            public bool AttachedToDesktop;          // attached to the desktop?
        };

        /// <summary>
        /// A display's identity is its adapter plus its display index on that adapter, not its
        /// device name. Equals and GetHashCode use only those two serialized fields, so a
        /// deserialized copy compares equal to the listed instance and can look its info up again.
        /// </summary>
        [Serializable]
        class IDisplayImpl : IDisplay
        {
            private IAdapter mAdapter;              // the adapter
            private int mAdapterDisplayIndex;		// the display index on the adapter
            /// <summary>
            /// Not serialized, so a deserialized instance starts with null here, and the Info
            /// property searches sDisplayList again on first use.
            /// </summary>
            [NonSerialized]
            private DisplayInfo mInfo = null;       // Display Infos

            //////////// PUBLIC INTERFACE ////////////

            public IDisplayImpl(string deviceKey)
            {
                // Checked up front because both helpers below slice the key with IndexOf and
                // Substring.
                if (deviceKey == null)
                {
                    throw new ArgumentNullException("deviceKey");
                }
                // GetAdapterDisplayIndex may call GetAdapterUniqueId again for the same key, so
                // both calls must derive the same id for the per-adapter counter to line up.
                mAdapter = Adapter.FromUniqueId(GetAdapterUniqueId(deviceKey));
                mAdapterDisplayIndex = GetAdapterDisplayIndex(deviceKey);
            }

            /// uniquely identify the object using the adapter id and the display index
            public override string ToString()
            {
                // Yields the adapter's own text followed by a comma and the index, for example
                // "<adapter text>, 1". Validate and Info use this string in their error messages.
                return mAdapter.ToString() + ", " + mAdapterDisplayIndex; ;
            }

            public override bool Equals(object src)
            {
                // Any IDisplay implementation can match, because the comparison goes through the
                // interface's Adapter and AdapterDisplayIndex, and neither of those calls
                // Validate.
                if (src == null || src is IDisplay == false)
                {
                    return false;
                }
                IDisplay idsp = (IDisplay)src;
                return mAdapter.Equals(idsp.Adapter) && mAdapterDisplayIndex == idsp.AdapterDisplayIndex;
            }

            /// use overriden ToString/Equals methods...
            public override int GetHashCode()
            {
                // Displays that are equal share an adapter and an index, so their sums match. This
                // holds only as long as the adapter's own GetHashCode agrees with its Equals.
                return mAdapter.GetHashCode() + mAdapterDisplayIndex.GetHashCode();
            }

            //////////// IDisplay PUBLIC INTERFACE ////////////

            ///////// member variables (read-only) /////////

            /// name of the device (\\.\<Name>)
            string IDisplay.Name
            {
                get
                {
                    // Validate throws ApplicationException unless an equal display is in
                    // sDisplayList. Only after that check can Info's lookup be expected to
                    // succeed.
                    Validate(this);
                    return Info.DeviceName;
                }
            }

            /// device key of the device (Display0 .. DisplayN)
            string IDisplay.DeviceKey
            {
                get 
                {
                    Validate(this);
                    return Info.DeviceKey;
                }
            }

            /// the adapter of the display
            IAdapter IDisplay.Adapter
            {
                get
                {
                    // Served straight from fields set in the constructor, with no validation, so
                    // these two stay readable for unlisted or deserialized displays; Equals and
                    // GetHashCode rely on that.
                    return mAdapter;
                }
            }

            /// display index on the adapter
            int IDisplay.AdapterDisplayIndex
            {
                get
                {
                    return mAdapterDisplayIndex;
                }
            }

            /// index of the display on the destktop
            int IDisplay.DesktopIndex
            {
                get
                {
                    Validate(this);
                    return Info.DesktopIndex;
                }
            }

            // is the display attached to the desktop?
            bool IDisplay.AttachedToDesktop
            {
                get
                {
                    Validate(this);
                    // Returns the flag captured at enumeration time or written by the last
                    // FirstChanceDisplayChanged refresh. It is not a live query of the system.
                    return Info.AttachedToDesktop;
                }
                set
                {
                    Validate(this);
                    // Only a real transition does anything, so assigning the current value is a
                    // no-op. The current value is read through ThisIDisplay because the explicit
                    // interface getter cannot be called on this directly.
                    if (value == true && ThisIDisplay.AttachedToDesktop == false)
                    {
                        // disabled -> enabled
                        ModeChange mode = FindValidMode();
                        // The mode is chosen first because the position search needs its size to
                        // test overlap. The bool that Attach returns is not surfaced by this
                        // setter.
                        Attach(mode, FindValidPosition(mode.Size));
                    }
                    else if (value == false && ThisIDisplay.AttachedToDesktop == true)
                    {
                        // enabled -> disabled
                        // even when the primary is "disabled", it still remains at pos 0,0 with a 640x480x8bpp registered mode (even when detached)
                        Win32Display.DEVMODE lDevMode = new Win32Display.DEVMODE();
                        // DEVMODE's dmSize must hold the marshalled struct size before Win32 reads
                        // or fills it. The same step appears before every DEVMODE call in this
                        // class.
                        lDevMode.dmSize = (short)Marshal.SizeOf(lDevMode);
                        // Starting from the registry-stored settings keeps the device's other
                        // saved fields. The return value of this query is not checked.
                        Win32Display.EnumDisplaySettingsEx(Info.DeviceName, Win32Display.ENUM_FLAGS.REGISTRY_SETTINGS, ref lDevMode, 0);
                        // data to be changed
                        lDevMode.dmPelsWidth = 0;
                        // Width and height are zeroed, and dmFields is reset so that only these
                        // two fields are marked, before the mode is written as this device's
                        // registry setting.
                        lDevMode.dmPelsHeight = 0;
                        lDevMode.dmFields = 0;
                        lDevMode.dmFields |= Win32Display.DM_PELSHEIGHT;
                        lDevMode.dmFields |= Win32Display.DM_PELSWIDTH;
                        // CDS_UPDATEREGISTRY with CDS_NORESET only stores the mode.
                        // ResetAllDisplaySettings then applies all pending registry changes at
                        // once, so the order of the two calls matters.
                        Win32Display.ChangeDisplaySettingsEx(Info.DeviceName, ref lDevMode, IntPtr.Zero, Win32Display.CDS_UPDATEREGISTRY | Win32Display.CDS_NORESET, 0);
                        Win32Display.ResetAllDisplaySettings();
                    }
                }
            }

            /// the modes the display lists, in driver order
            Mode[] IDisplay.AvailableModes
            {
                get
                {
                    Validate(this);
                    // A flags value of 0 asks only for the modes the driver reports as usable.
                    return EnumModes(Info.DeviceName, 0);
                }
            }

            /// the modes the display lists, with those the monitor may not support (EDS_RAWMODE)
            Mode[] IDisplay.AvailableRawModes
            {
                get
                {
                    Validate(this);
                    // With RAWMODE the driver also reports modes that the attached monitor may not
                    // support, so this list can be longer than AvailableModes.
                    return EnumModes(Info.DeviceName, Win32Display.EDS_FLAGS.RAWMODE);
                }
            }

            /// <summary>
            /// Asks for mode numbers 0, 1, 2 and so on until EnumDisplaySettingsEx returns false,
            /// reusing one DEVMODE buffer and copying only width, height, depth and frequency into
            /// each new Mode. Entries are not deduplicated, and if mode 0 already fails the result
            /// is an empty array.
            /// </summary>
            private static Mode[] EnumModes(string deviceName, int flags)
            {
                ArrayList modes = new ArrayList();
                Win32Display.DEVMODE lDevMode = new Win32Display.DEVMODE();
                lDevMode.dmSize = (short)Marshal.SizeOf(lDevMode);
                for (int modeNum = 0; Win32Display.EnumDisplaySettingsEx(deviceName, modeNum, ref lDevMode, flags); modeNum++)
                {
                    Mode mode = new Mode();
                    mode.Size = new Size(lDevMode.dmPelsWidth, lDevMode.dmPelsHeight);
                    mode.PixelDepth = lDevMode.dmBitsPerPel;
                    mode.Frequency = lDevMode.dmDisplayFrequency;
                    modes.Add(mode);
                }
                return (Mode[])modes.ToArray(typeof(Mode));
            }

            /// <summary>
            /// A Size.Empty (0x0) mode is rejected with false before any Win32 call. For an already
            /// attached display, FindValidPosition returns its current origin, so this becomes a
            /// mode change in place.
            /// </summary>
            bool IDisplay.AttachToDesktop(ModeChange mode)
            {
                Validate(this);
                if (mode.Size == Size.Empty)
                {
                    return false;
                }
                return Attach(mode, FindValidPosition(mode.Size));
            }

            /// <summary>
            /// The caller's point is used as given. Unlike the overload above, no overlap or
            /// adjacency check is made.
            /// </summary>
            bool IDisplay.AttachToDesktop(ModeChange mode, Point point) 
            {
                Validate(this);
                if (mode.Size == Size.Empty)
                {
                    return false;
                }
                return Attach(mode, point);
            }
            

            /// <summary>
            /// Unlike the other members, this never throws; it only reports whether an equal
            /// display is in sDisplayList.
            /// </summary>
            bool IDisplay.Valid
            {
                get
                {
                    return IsValid(this);
                }
            }

            //////////// PRIVATE INTERFACE ////////////

            /// Display Info
            private DisplayInfo Info
            {
                // On first use, searches sDisplayList linearly with this display's Equals and
                // caches the shared DisplayInfo of the first match. If nothing matches it throws
                // ApplicationException, and the cache is never cleared.
                get
                {
                    if (mInfo == null)
                    {
                        bool found = false;
                        foreach (IDisplay idsp in sDisplayList)
                        {
                            if (idsp.Equals(this) == true)
                            {
                                mInfo = (DisplayInfo)sDisplayInfo[idsp];
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            throw new ApplicationException("Invalid display: " + this);
                        }
                    }
                    return mInfo;
                }
            }

            /// <summary>
            /// Builds a DEVMODE in which dmFields marks only what the ModeChange specifies, plus
            /// the position, which is always set. Example: a ModeChange with only size 1024x768
            /// specified yields POSITION|PELSWIDTH|PELSHEIGHT, so depth and frequency are left to
            /// the driver. Returns true only when the store call reports DISP_CHANGE_SUCCESSFUL.
            /// </summary>
            private bool Attach(ModeChange mode, Point position)
            {
                Win32Display.DEVMODE lDevMode = new Win32Display.DEVMODE();
                lDevMode.dmSize = (short)Marshal.SizeOf(lDevMode);

                /// UPPER-LEFT CORNER
                lDevMode.u.dmPosition.x = position.X;
                lDevMode.u.dmPosition.y = position.Y;
                lDevMode.dmFields = 0;
                lDevMode.dmFields |= Win32Display.DM_POSITION;

                // NOTE: Not all combination will work... PowerDesk should never try to use them

                /// PIXEL DEPTH
                if (mode.PixelDepthSpecified == true)
                {
                    lDevMode.dmBitsPerPel = mode.PixelDepth;
                    lDevMode.dmFields |= Win32Display.DM_BITSPERPEL;
                }
                /// WIDTH / HEIGHT
                if (mode.SizeSpecified == true)
                {
                    lDevMode.dmPelsWidth = mode.Size.Width;
                    lDevMode.dmPelsHeight = mode.Size.Height;
                    lDevMode.dmFields |= Win32Display.DM_PELSWIDTH;
                    lDevMode.dmFields |= Win32Display.DM_PELSHEIGHT;
                }
                /// FREQUENCY
                if (mode.FrequencySpecified == true)
                {
                    lDevMode.dmDisplayFrequency = mode.Frequency;
                    lDevMode.dmFields |= Win32Display.DM_DISPLAYFREQUENCY;
                }

                // XP -> Non-persistant settings - must be persisted if we want to use them
                Version verXP = new Version(5, 1);
                bool applyResult = false;
                if (System.Environment.OSVersion.Version >= verXP)
                {
                    applyResult = (Win32Display.ChangeDisplaySettingsEx(Info.DeviceName, ref lDevMode, IntPtr.Zero, Win32Display.CDS_UPDATEREGISTRY | Win32Display.CDS_NORESET, 0) == Win32Display.DISP_CHANGE_SUCCESSFUL);
                    if (applyResult == true)
                    {
                        Win32Display.ResetAllDisplaySettings();
                    }
                }
                else
                {
                    // Save settings and apply them
                    applyResult = (Win32Display.ChangeDisplaySettingsEx(Info.DeviceName, ref lDevMode, IntPtr.Zero, Win32Display.CDS_UPDATEREGISTRY | Win32Display.CDS_RESET, 0) == Win32Display.DISP_CHANGE_SUCCESSFUL);
                }
                return applyResult;
            }

            /// when the system boots, duplicate displays must be attached with settings parsed from the edid (SYSDEV: CR 404537 / SYSDEV: WO 91346)
            private ModeChange FindValidMode()
            {
                // Prefers the registry-saved mode. If that cannot be read or lacks a positive
                // width and height, it uses the default resolution and depth under a fixed service
                // key. Failing that, it uses the first enumerated mode of at least 800x600.
                Win32Display.DEVMODE lDevMode = new Win32Display.DEVMODE();
                lDevMode.dmSize = (short)Marshal.SizeOf(lDevMode);
                // The mode is accepted only if the query succeeds and both the width and height
                // fields are flagged and greater than zero. Any one failed test sends control to
                // the fallbacks.
                if (Win32Display.EnumDisplaySettingsEx(Info.DeviceName, Win32Display.ENUM_FLAGS.REGISTRY_SETTINGS, ref lDevMode, 0) == false ||
                    (lDevMode.dmFields & Win32Display.DM_PELSWIDTH) != Win32Display.DM_PELSWIDTH ||
                    (lDevMode.dmFields & Win32Display.DM_PELSHEIGHT) != Win32Display.DM_PELSHEIGHT ||
                    ((lDevMode.dmFields & Win32Display.DM_PELSWIDTH) == Win32Display.DM_PELSWIDTH && lDevMode.dmPelsWidth <= 0) ||
                    ((lDevMode.dmFields & Win32Display.DM_PELSHEIGHT) == Win32Display.DM_PELSHEIGHT && lDevMode.dmPelsHeight <= 0)
                    )
                {
                    // System Interrogation Failed
                    // - Check if a default value has been defined in the registry

                    bool fallBackOnParhelia = false;
                    RegistryKey myKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\MTXPARH\\Device0");
                    if (myKey != null)
                    {
                        // read mode from registry
                        int RegBitsPerPel = (int) myKey.GetValue("DefaultSettings.BitsPerPel", -1);
                        int RegXResolution = (int) myKey.GetValue("DefaultSettings.XResolution", -1);
                        int RegYResolution = (int) myKey.GetValue("DefaultSettings.YResolution", -1);
                        if (RegBitsPerPel != -1 && RegXResolution != -1 && RegYResolution != -1)
                        {
                            // found a default settings (parhelia)
                            fallBackOnParhelia = true;
                            lDevMode.dmBitsPerPel = RegBitsPerPel;
                            lDevMode.dmPelsHeight = RegYResolution;
                            lDevMode.dmPelsWidth = RegXResolution;
                        }
                        myKey.Close();
                    }
                    if (fallBackOnParhelia == false)
                    {
                        // Failed to find parhelia hardcoded value as well
                        // Default: enumerate available modes on the device - select the first one that is at least 800x600
                        int lMode = 0;
                        Win32Display.DEVMODE lDevModeDefault = new Win32Display.DEVMODE();
                        lDevModeDefault.dmSize = (short)Marshal.SizeOf(lDevModeDefault);
                        // Walks the modes in driver order and takes the first one that is at least
                        // 800 wide and 600 high. For example, with 640x480, 800x600 and 1024x768
                        // listed, it picks 800x600.
                        while (Win32Display.EnumDisplaySettings(Info.DeviceName, lMode, ref lDevModeDefault) == true)
                        {
                            if (lDevModeDefault.dmPelsWidth >= 800 && lDevModeDefault.dmPelsHeight >= 600)
                            {
                                lDevMode = lDevModeDefault;
                                break;
                            }
                            lMode += 1;
                        }
                    }
                }
                // Only the size and the depth go into the ModeChange, so a frequency found above
                // is not carried into the attach.
                return new ModeChange(new Size(lDevMode.dmPelsWidth, lDevMode.dmPelsHeight), lDevMode.dmBitsPerPel);
            }

            /// position the display beside the biggest attached display (RIGHT CORNER)
            private Point FindValidPosition(Size size)
            {
                // Starts from (0,0). A display that is already attached keeps its current origin.
                // Otherwise the registry-saved position is used if it neither overlaps nor floats
                // apart from the attached displays, and if not, the display is placed at the right
                // edge of the right-most attached display.
                Point position = new Point(0, 0);

                // if already attached to the desktop, return with the current coordinates
                if (Info.AttachedToDesktop)
                {
                    // Reads the live desktop area through AttachedDisplay, which makes this an
                    // in-place mode change rather than a move.
                    IAttachedDisplay attdisp = AttachedDisplay.FromDisplay(this);
                    position.X = attdisp.Area.X;
                    position.Y = attdisp.Area.Y;
                    return position;
                }

                bool registryCoordsValid = false;

                // try to attach on the saved registry coordinates, if the rectangle does not overlap and the display is adjacent to another one:
                Win32Display.DEVMODE lDevMode = new Win32Display.DEVMODE();
                lDevMode.dmSize = (short)Marshal.SizeOf(lDevMode);
                // The saved position counts only if the registry query succeeds and marks
                // DM_POSITION as present.
                if (Win32Display.EnumDisplaySettingsEx(Info.DeviceName, Win32Display.ENUM_FLAGS.REGISTRY_SETTINGS, ref lDevMode, 0) == true &&
                    (lDevMode.dmFields & Win32Display.DM_POSITION) == Win32Display.DM_POSITION)
                {
                    registryCoordsValid = true;
                    position.X = lDevMode.u.dmPosition.x;
                    position.Y = lDevMode.u.dmPosition.y;
                    Rectangle rect = new Rectangle(position, size);

                    // check for an overlap
                    foreach (IAttachedDisplay idsp in AttachedDisplay.All)
                    {
                        // Rectangle.IntersectsWith treats shared edges as non-overlapping, so a
                        // display placed flush against a neighbour passes this test.
                        if (rect.IntersectsWith(idsp.Area) == true)
                        {
                            registryCoordsValid = false;
                            break;
                        }
                    }
                    if (registryCoordsValid == true)
                    {
                        // valid rectangle so far, find if at least one side (either Left/Top/Right/Bottom) matches another attached display
                        // - find closest display
                        IAttachedDisplay adj = null;
                        // Keeps the display at the smallest RectToRectDistance, and on a tie the
                        // first one found. This closest display is the only one tested for a
                        // touching edge below.
                        int minDistBetweenToDisplay = System.Int32.MaxValue;
                        foreach (IAttachedDisplay idsp in AttachedDisplay.All)
                        {
                            int distBetweenToDisplay = DistanceAlgos.RectToRectDistance(rect, idsp.Area);
                            if (distBetweenToDisplay < minDistBetweenToDisplay)
                            {
                                minDistBetweenToDisplay = distBetweenToDisplay;
                                adj = idsp;
                            }
                        }

                        // - check if one of the side of the rectangle "touches" the closest display
                        if (rect.Left == adj.Area.Right || rect.Right == adj.Area.Left)
                        {
                            // left or right side matches: the displays must overlap vertically
                            registryCoordsValid = rect.Top < adj.Area.Bottom && rect.Bottom > adj.Area.Top;
                        }
                        else if (rect.Top == adj.Area.Bottom || rect.Bottom == adj.Area.Top)
                        {
                            // top or bottom side matches: the displays must overlap horizontally
                            registryCoordsValid = rect.Left < adj.Area.Right && rect.Right > adj.Area.Left;
                        }
                        else
                        {
                            // registry has invalid values for the position
                            registryCoordsValid = false;
                        }
                    }
                }

                // Takes the attached display with the greatest Right, and its Top as Y, with ties
                // keeping the first. Example: areas (0,0,1280,1024) and (1280,200,1024,768) give
                // (2304,200). With no attached display the result stays (0,0).
                if (registryCoordsValid == false)
                {
                    // default: attach on the right-most corner, not at the rejected registry position
                    position = new Point(0, 0);
                    foreach (IAttachedDisplay idsp in AttachedDisplay.All)
                    {
                        if (idsp.Area.Right > position.X)
                        {
                            position.X = idsp.Area.Right;
                            position.Y = idsp.Area.Top;
                        }
                    }
                }
                return position;
            }

            /// This - Typecast
            private IDisplay ThisIDisplay
            {
                // Explicit interface members cannot be reached through this directly, so this
                // property exposes this as IDisplay for reading them.
                get
                {
                    return this;
                }
            }
            
            /// Adapter Unique Id.
            static private string GetAdapterUniqueId(string deviceKey)
            {
                // DEFAULT: device key
                string uid = String.Copy(deviceKey);

                // Tries the serial number first, then the first brace-delimited token of the key,
                // then the slot id, and each helper writes uid only when it finds a value. An
                // exception is logged, and uid is returned as it stands at that point. For
                // example, a key without "System" makes the first Substring throw, leaving the
                // full device key as the id.
                try
                {
                    // PRIMARY: Serial number  (SYSDEV: CR 404530)
                    // SECONDARY: PnP device id "{******-GUID}" // (SYSDEV: CR 404532  SYSDEV: CR 128331)
                    // TERTIARY: using the device ("PCI#VEN_XXXX&DEV_YYYY&SUBSYS_ZZZZ#a#b#c#d")
                    if (GetAdapterSerialNumber(deviceKey, ref uid) == false &&
                        GetAdapterGuid(deviceKey, ref uid) == false)
                    {
                        GetAdapterSlotId(deviceKey, ref uid);
                    }
                }
                catch (Exception e)
                {
                    DiagnosticLog.LogException(e);
                }

                return uid;
            }

            /// returns the serial number of the device (in the registry HKLM)
            private static bool GetAdapterSerialNumber(string deviceKey, ref string serial)
            {
                bool found = false;

                // build the registry key: deviceKey - ".. 4D36E968-E325-11CE-BFC1-08002BE10318)\0000" & "System\CurrentControlSet\Control\Video\{93AF3E34-1740-44B6-9995-A8ABE3EC666F}\0000"
                string txtKey = deviceKey.Substring(deviceKey.IndexOf("System")); 

                // open key
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(txtKey);
                if (regKey != null)
                {
                    try
                    {
                        // Read as raw bytes. Any non-null value, even a zero-length one, counts as
                        // found below.
                        byte[] bytes = (byte[])regKey.GetValue("HardwareInformation.SerialNumber");
                        if (bytes != null)
                        {
                            // convert bytes into chars: add terminating NUL as well (2 bytes for the UNICODE strings)
                            byte[] bytesWithNul = new byte[bytes.Length + 2];
                            Array.Copy(bytes, 0, bytesWithNul, 0, bytes.Length);
                            bytesWithNul[bytesWithNul.Length - 2] = 0;
                            bytesWithNul[bytesWithNul.Length - 1] = 0;
                            // BytesToString gets a copy that carries an appended 2-byte NUL, so
                            // the stored value needs no terminator of its own.
                            serial = Conversions.BytesToString(bytesWithNul);
                            found = true;
                        }
                    }
                    finally
                    {
                        regKey.Close();
                    }
                }

                return found;
            }

            /// returns the plug and play pnp device key as part of the full DeviceKey
            private static bool GetAdapterGuid(string deviceKey, ref string guid)
            {
                bool found = false;

                // extract the guid: deviceKey - ".. 4D36E968-E325-11CE-BFC1-08002BE10318)\0000" & "System\CurrentControlSet\Control\Video\{93AF3E34-1740-44B6-9995-A8ABE3EC666F}\0000"
                int tok1pos = deviceKey.IndexOf('{');
                int tok2pos = deviceKey.IndexOf('}');
                if (tok1pos != -1 &&
                    tok2pos != -1 &&
                    tok1pos < tok2pos)
                {
                    guid = deviceKey.Substring(tok1pos, tok2pos - tok1pos + 1);
                    found = true;
                }

                return found;
            }

            /// returns the slot id (PCI#ID#x#x#x) as part of the DeviceID
            private static bool GetAdapterSlotId(string deviceKey, ref string slotId)
            {
                bool found = false;

                // built the registry key
                RegistryKey regKey = null;
                try
                {
                    // Same prefix stripping as the serial lookup, with \VolatileSettings appended.
                    // A missing "System" throws here, and the finally block still runs.
                    string txtKey = deviceKey.Substring(deviceKey.IndexOf("System")) + "\\VolatileSettings";

                    // open key
                    regKey = Registry.LocalMachine.OpenSubKey(txtKey);
                    if (regKey != null)
                    {
                        // There are 256 entries here, named '0', '1', '2', ...., '256'
                        //  => use the first one to extract the slot id
                        byte[] bytes = (byte[])regKey.GetValue(regKey.GetValueNames()[0]);

                        if (bytes != null)
                        {
                            // convert bytes into chars: add terminating NUL as well (2 bytes for the UNICODE strings)
                            byte[] bytesWithNul = new byte[bytes.Length + 2];
                            Array.Copy(bytes, 0, bytesWithNul, 0, bytes.Length);
                            bytesWithNul[bytesWithNul.Length - 1] = 0;
                            bytesWithNul[bytesWithNul.Length - 2] = 0;

                            // convert byte[] into a string
                            string Value = Conversions.BytesToString(bytesWithNul);
                            // Finds the second and third '#' and keeps the text between them, both
                            // '#' included. Example: "A#B#C#D" gives tok1pos 3 and tok2pos 5, so
                            // the result is "#C#". With fewer than three '#' the checks fail and
                            // slotId is left unchanged.
                            int tok1pos = Value.IndexOf('#', Value.IndexOf('#') + 1);
                            int tok2pos = Value.IndexOf('#', tok1pos + 1);
                            if (tok1pos != -1 &&
                                tok2pos != -1 &&
                                tok1pos < tok2pos)
                            {
                                slotId = Value.Substring(tok1pos, tok2pos - tok1pos + 1);
                                found = true;
                            }
                        }
                    }
                }
                finally
                {
                    if (regKey != null)
                    {
                        regKey.Close();
                    }
                }

                return found;
            }

            /// returns the adapter index given a device key
            static private int GetAdapterDisplayIndex(string deviceKey)
            {
                // Prefers the HardwareInformation.AdapterIndex registry value. Without it, keeps a
                // per-adapter counter, so displays of the same adapter built in sequence get 0, 1,
                // 2 and so on. Example: two displays whose keys yield the same unique id and lack
                // the value get 0, then 1. Any exception is logged, and the index reached so far,
                // 0 by default, is returned.
                int adapterIndex = 0;   // default, if we can't find it, we have no choice but to say it's the first

                try
                {
                    // build the registry key
                    string txtKey = deviceKey.Substring(deviceKey.IndexOf("System")); 
        
                    // open key
                    RegistryKey regKey = Registry.LocalMachine.OpenSubKey(txtKey);
                    if (regKey != null)
                    {
                        // read value
                        byte[] bytes = (byte[])regKey.GetValue("HardwareInformation.AdapterIndex");
                        if (bytes != null)
                        {
                            // convert bytes into int32
                            adapterIndex = Conversions.BytesToInt32(bytes);
                            regKey.Close();
                            return adapterIndex;
                        }
                        else
                        {
                            // Generate a unique adapter index for this particular adapter
                            string lAdapterID = GetAdapterUniqueId(deviceKey);
                            // A missing key means this is the first display seen for the adapter.
                            // Otherwise the next index follows the last one handed out.
                            if (sAdapterDisplayIndexes[lAdapterID] != null)
                            {
                                adapterIndex = (int)sAdapterDisplayIndexes[lAdapterID] + 1;
                            }
                            else
                            {
                                adapterIndex = 0;
                            }
                            sAdapterDisplayIndexes[lAdapterID] = adapterIndex;
                            regKey.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    DiagnosticLog.LogException(e);
                }
                return adapterIndex;
            }
            /// <summary>
            /// Maps an adapter unique id to the last display index handed out for it. Entries are
            /// never removed for the life of the process.
            /// </summary>
            static private Hashtable sAdapterDisplayIndexes = new System.Collections.Hashtable();
        };

        /// <summary>
        /// Keys are IDisplayImpl instances, hashed and matched through their adapter-and-index
        /// Equals and GetHashCode. Values are the shared DisplayInfo objects.
        /// </summary>
        static private Hashtable sDisplayInfo = new Hashtable();        // static info to display
        /// <summary>
        /// Holds the displays in enumeration order and is the membership source for IsValid and
        /// Validate. Both tables are filled only by the static constructor, so the change handler
        /// never adds a display that appears later.
        /// </summary>
        static private ArrayList sDisplayList = new ArrayList();        // all displays

        /// Constructor - take care of initialization
        private Display()
        {
        }

        /// Static Constructor - initialize displays flyweights using Win32 enum capabilities
        static Display()
        {
            // Enumerates with a null device name until EnumDisplayDevices returns false. cb is set
            // once, before the first call, and the struct is reused.
            Win32Display.DISPLAY_DEVICE lDisplay = new Win32Display.DISPLAY_DEVICE();
            lDisplay.cb = Marshal.SizeOf(lDisplay);

            int enumIdx = 0;
            int desktopIdx = 0;

            while (Win32Display.EnumDisplayDevices(null, enumIdx, ref lDisplay, 0))
            {
                // Mirroring drivers are skipped, but they still advance enumIdx, which is why
                // EnumIndex and DesktopIndex can differ.
                if ((lDisplay.StateFlags & Win32Display.DISPLAY_DEVICE_FLAGS.MIRRORING_DRIVER) == 0)
                {
                    IDisplay ldisp = new IDisplayImpl(lDisplay.DeviceKey);
                    DisplayInfo di = new DisplayInfo();
                    di.DeviceKey = lDisplay.DeviceKey;
                    di.DeviceName = lDisplay.DeviceName;
                    di.EnumIndex = enumIdx;
                    di.DesktopIndex = desktopIdx;
                    di.AttachedToDesktop = (lDisplay.StateFlags & Win32Display.DISPLAY_DEVICE_FLAGS.ATTACHED_TO_DESKTOP) == Win32Display.DISPLAY_DEVICE_FLAGS.ATTACHED_TO_DESKTOP;
                    sDisplayInfo[ldisp] = di;
                    sDisplayList.Add(ldisp);
                    desktopIdx++;
                }
                enumIdx++;
            }
            // Subscribes only after both tables are complete, so the handler never runs against a
            // partly built list.
            CustomSystemEvents.FirstChanceDisplayChanged += new EventHandler(FirstChanceDisplayChangedHandlerInternal);
        }
        /// <summary>
        /// Re-enumerates the devices and, for each non-mirroring one, copies its attached flag into
        /// every stored DisplayInfo with the same DeviceKey, using ordinal string ==. Names and
        /// indices are left as they were. Because instances cache these same objects, the new flag
        /// is visible to them at once.
        /// </summary>
        public static void FirstChanceDisplayChangedHandlerInternal(Object sender, EventArgs args)
        {
            Win32Display.DISPLAY_DEVICE lDisplay = new Win32Display.DISPLAY_DEVICE();
            lDisplay.cb = Marshal.SizeOf(lDisplay);

            int enumIdx = 0;

            while (Win32Display.EnumDisplayDevices(null, enumIdx, ref lDisplay, 0))
            {
                if ((lDisplay.StateFlags & Win32Display.DISPLAY_DEVICE_FLAGS.MIRRORING_DRIVER) == 0)
                {
                    foreach (DisplayInfo di in sDisplayInfo.Values)
                    {
                        if (di.DeviceKey == lDisplay.DeviceKey)
                        {
                            di.AttachedToDesktop = (lDisplay.StateFlags & Win32Display.DISPLAY_DEVICE_FLAGS.ATTACHED_TO_DESKTOP) == Win32Display.DISPLAY_DEVICE_FLAGS.ATTACHED_TO_DESKTOP;
                        }
                    }
                }
                enumIdx++;
            }
        }


        /// retrieve all displays
        public static IDisplay[] All
        {
            get
            {
                // Returns a new array in enumeration order each time, so callers cannot alter
                // sDisplayList through it.
                return (IDisplay[])(sDisplayList.ToArray(typeof(IDisplay)));
            }
        }

        /// retrieve a display from its name
        public static IDisplay FromName(String name)
        {
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			// Matches DeviceName by exact, case-sensitive string equality, walking the Hashtable's
			// keys in no set order. It throws ArgumentException when nothing matches, unlike
			// IsValid(String), which returns false.
			foreach (IDisplay idsp in sDisplayInfo.Keys)
            {
                if (((DisplayInfo)sDisplayInfo[idsp]).DeviceName == name)
                {
                    return idsp;
                }
            }
            throw new ArgumentException("Invalid display name");
        }

        /// check if the display is valid -- True if display is listed in sDisplayInfo ; False otherwise
        public static bool IsValid(String name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
            foreach (IDisplay idsp in sDisplayInfo.Keys)
            {
                if (((DisplayInfo)sDisplayInfo[idsp]).DeviceName == name)
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool IsValid(IDisplay display)
        {
            // ArrayList.Contains compares with Equals, so any IDisplay with the same adapter and
            // adapter index counts, deserialized copies included. A null display yields false
            // here, so Validate throws.
            return sDisplayList.Contains(display);
        }

        internal static void Validate(IDisplay display)
        {
            if (IsValid(display) == false)
            {
                throw new ApplicationException("Invalid display: " + display);
            }
        }

        /// build from a serialized display object
        public static IDisplay FromSerializedObject(Object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Requires the exact runtime type. The object is returned as is, without Validate, and
            // its info is resolved only when a member needs it.
            if (data.GetType().Equals(typeof(IDisplayImpl)) == true)
            {
                return (IDisplay)data;
            }

            throw new ApplicationException("Unknown serialized type");
        }
    };

    /// <summary>
    /// MatroxAdapter: adapter specialization for Matrox adapters
    /// </summary>
    public sealed class MatroxAdapter
    {
        /// <summary>
        /// Matched as "VEN_" plus this id inside the upper-cased PlugAndPlayId.
        /// </summary>
        const string mMatroxVendorId = "102B";
        /// <summary>
        /// Built on the first All call and then reused for the rest of the process, so later
        /// hardware or attachment changes are not reflected in it.
        /// </summary>
        static ArrayList sAdapterList;

        /// This is a sealed class.  
        private MatroxAdapter()
        {
        }

        /// retrieve all Matrox adapters
        public static IMatroxAdapter[] All
        {
            get
            {
                if (sAdapterList == null)
                {
                    sAdapterList = new ArrayList();

                    bool found;
                    foreach (IAdapter iad in Adapter.All)
                    {
                        found = false;
                        // An adapter is kept if any one of its displays passes
                        // MatroxDisplay.IsMatrox; the adapter-level IsMatrox check is not used for
                        // this filter.
                        foreach (IDisplay idsp in iad.Displays)
                        {
                            if (MatroxDisplay.IsMatrox(idsp) == true)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found == true)
                        {
                            sAdapterList.Add(FromAdapter(iad));
                        }
                    }
                }
                return (IMatroxAdapter[])(sAdapterList.ToArray(typeof(IMatroxAdapter)));
            }
        }

        /// Check if the adapter is a matrox adapter
        public static bool IsMatrox(IAdapter adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            if (Adapter.IsValid(adapter) == false)
            {
                return false;
            }
            // Both strings are upper-cased, so the vendor-id match and the description match
            // ignore case. An adapter that Adapter.IsValid rejects returns false instead of
            // throwing.
            return adapter.PlugAndPlayId.ToUpper().IndexOf("VEN_" + mMatroxVendorId) != -1 || (adapter.Description.ToUpper().IndexOf("MATROX") != -1);
        }

        /// build from an adapter
        public static IMatroxAdapter FromAdapter(IAdapter adapter)
        {
            // A new wrapper is made on each call. Its constructor throws ApplicationException when
            // the adapter fails IsValid below.
            return new IMatroxAdapterImpl(adapter);
        }

        /// build from a serialized adapter object
        public static IMatroxAdapter FromSerializedObject(Object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (data.GetType().Equals(typeof(IMatroxAdapterImpl)) == true)
            {
                return (IMatroxAdapter)data;
            }

            throw new ApplicationException("Unknown serialized type");
        }

        /// check if the adapter is a valid matrox adapter
        internal static bool IsValid(IMatroxAdapter adapter)
        {
            // Adapter.IsValid runs first, so an invalid adapter short-circuits before the vendor
            // test.
            return Adapter.IsValid(adapter) && IsMatrox(adapter);
        }

        internal static void Validate(IMatroxAdapter adapter)
        {
            if (IsValid(adapter) == false)
            {
                throw new ApplicationException("Invalid adapter: " + adapter);
            }
        }

        /// <summary>
        /// Forwards every IAdapter member to the wrapped adapter. Equals and GetHashCode delegate
        /// to it as well, so this wrapper hashes like the bare adapter, and comparing it with that
        /// adapter uses the adapter's own Equals.
        /// </summary>
        [Serializable]
        private class IMatroxAdapterImpl : IMatroxAdapter
        {
            private IAdapter mAdapter;              // the matrox adapter

            /// constructor - expects an already-built adapter
            public IMatroxAdapterImpl(IAdapter adapter)
            {
                if (adapter == null)
                {
                    throw new ArgumentNullException("adapter");
                }
                mAdapter = adapter;
                // Runs after mAdapter is set, because IsMatrox reads PlugAndPlayId and Description
                // through this wrapper's forwarded properties.
                Validate(this);
            }

            /// Display a string representation of the object
            public override string ToString()
            {
                return mAdapter.ToString() + " (Matrox)";
            }

            /// compare using the underlying adapter
            public override bool Equals(object src)
            {
                return mAdapter.Equals(src);
            }

            /// hash of the underlying adapter
            public override int GetHashCode()
            {
                return mAdapter.GetHashCode();
            }

            ///////////////////////////////////////////////////////////////////////////////////////

            /// Check if the adapter is a valid Matrox adapter
            bool IAdapter.Valid
            {
                get
                {
                    // Re-checked on every read, since the check in the constructor applies only at
                    // construction time.
                    return IsValid(this);
                }
            }

            string IAdapter.UniqueId
            {
                get
                {
                    return mAdapter.UniqueId;
                }
            }

            IDisplay[] IAdapter.Displays
            {
                get
                {
                    return mAdapter.Displays;
                }
            }

            string IAdapter.Description
            {
                get
                {
                    return mAdapter.Description;
                }
            }

            string IAdapter.PlugAndPlayId
            {
                get
                {
                    return mAdapter.PlugAndPlayId;
                }
            }

            string IAdapter.VendorId
            {
                get
                {
                    return mAdapter.VendorId;
                }
            }

            string IAdapter.DeviceId
            {
                get
                {
                    return mAdapter.DeviceId;
                }
            }

            string IAdapter.SubSysId
            {
                get
                {
                    return mAdapter.SubSysId;
                }
            }

            string IAdapter.Rev
            {
                get
                {
                    return mAdapter.Rev;
                }
            }

            AdapterFamily IAdapter.AdapterFamily
            {
                get
                {
                    return mAdapter.AdapterFamily;
                }
            }

            IMatroxDisplay[] IMatroxAdapter.MatroxDisplays
            {
                get
                {
                    // Wraps every display of the adapter with MatroxDisplay.FromDisplay, without
                    // filtering here, keeping the adapter's display order.
                    Validate(this);
                    ArrayList mdsps = new ArrayList();
                    foreach (IDisplay idsp in mAdapter.Displays)
                    {
                        mdsps.Add(MatroxDisplay.FromDisplay(idsp));
                    }
                    return (IMatroxDisplay[])mdsps.ToArray(typeof(IMatroxDisplay));
                }
            }

            private IMatroxAdapter ThisIMatroxAdapter
            {
                get
                {
                    // Exposes this as IMatroxAdapter so the explicit interface members can be
                    // reached from inside the class.
                    return this;
                }
            }
        };
    };

    /// <summary>
    /// Define specialization for Matrox, Attached displays
    /// </summary>
    public sealed class MatroxAttachedAdapter
    { 
        /// <summary>
        /// Without an access modifier this constructor is private, so no instances can be created
        /// outside the class, as with the other two container classes.
        /// </summary>
        MatroxAttachedAdapter()
        {
        }

        /// retrieve all attached Matrox adapters
        public static IMatroxAttachedAdapter[] All
        {
            get
            {
                // Rebuilt on every call, unlike MatroxAdapter.All, but it draws only from that
                // cached list of vendor adapters.
                ArrayList padapters = new ArrayList();
                
                bool found;
                foreach (IMatroxAdapter iad in MatroxAdapter.All)
                {
                    found = false;
                    foreach (IMatroxDisplay idsp in iad.MatroxDisplays)
                    {
                        // One attached vendor display is enough to include the adapter.
                        if (idsp.AttachedToDesktop == true)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found == true)
                    {
                        padapters.Add(MatroxAttachedAdapter.FromAdapter(iad));
                    }
                }
                return (IMatroxAttachedAdapter[])padapters.ToArray(typeof(IMatroxAttachedAdapter));
            }
        }

        /// Check if the adapter is a matrox attached adapter
        public static bool IsMatroxAttached(IAdapter adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            // The vendor check runs first and short-circuits. Because it already returns false for
            // an adapter that Adapter.IsValid rejects, IsValid below needs no separate validity
            // test.
            return (MatroxAdapter.IsMatrox(adapter) && AttachedAdapter.IsAttachedToDesktop(adapter));
        }

        /// build from an adapter
        public static IMatroxAttachedAdapter FromAdapter(IAdapter adapter)
        {
            // Each call makes a new wrapper, whose constructor throws ApplicationException unless
            // the adapter passes IsMatroxAttached.
            return new MatroxAttachedAdapter.IMatroxAttachedAdapterImpl(adapter);
        }

        /// build from a serialized adapter object
        public static IMatroxAttachedAdapter FromSerializedObject(Object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (data.GetType().Equals(typeof(MatroxAttachedAdapter.IMatroxAttachedAdapterImpl)) == true)
            {
                return (IMatroxAttachedAdapter)data;
            }

            throw new ApplicationException("Unknown serialized type");
        }

        /// check if the adapter is a matrox attached adapter
        internal static bool IsValid(IMatroxAttachedAdapter adapter)
        {
            return MatroxAttachedAdapter.IsMatroxAttached(adapter);
        }

        internal static void Validate(IMatroxAttachedAdapter adapter)
        {
            if (IsValid(adapter) == false)
            {
                throw new ApplicationException("Invalid adapter: " + adapter);
            }
        }

        /// <summary>
        /// Only mAdapter is serialized. The two helper views are rebuilt lazily after
        /// deserialization by InternalMatroxAdapter and InternalAttachedAdapter.
        /// </summary>
        [Serializable]
        private class IMatroxAttachedAdapterImpl : IMatroxAttachedAdapter
        {
            private IAdapter mAdapter;
            [NonSerialized]
            private IMatroxAdapter mMatroxAdapter;
            [NonSerialized]
            private IAttachedAdapter mAttachedAdapter;

            /// constructor - expects an already-built adapter
            public IMatroxAttachedAdapterImpl(IAdapter adapter)
            {
                if (adapter == null)
                {
                    throw new ArgumentNullException("adapter");
                }
                mAdapter = adapter;
                // Must come after mAdapter is assigned, because the vendor and attachment checks
                // read this wrapper's forwarded properties.
                Validate(this);
            }

            /// Display a string representation of the object
            public override string ToString()
            {
                return mAdapter.ToString() + " (Matrox & Attached)";
            }

            /// compare using the underlying adapter
            public override bool Equals(object src)
            {
                return mAdapter.Equals(src);
            }

            /// hash of the underlying adapter
            public override int GetHashCode()
            {
                return mAdapter.GetHashCode();
            }

            ///////////////////////////////////////////////////////////////////////////////////

            /// Check if the adapter is a valid attached Matrox adapter
            bool IAdapter.Valid
            {
                get
                {
                    // Evaluated on every read, so it can turn false after construction once the
                    // adapter's attachment state changes.
                    return IsValid(this);
                }
            }

            string IAdapter.UniqueId
            {
                get
                {
                    return mAdapter.UniqueId;
                }
            }

            IDisplay[] IAdapter.Displays
            {
                get
                {
                    return mAdapter.Displays;
                }
            }

            string IAdapter.Description
            {
                get
                {
                    return mAdapter.Description;
                }
            }

            string IAdapter.PlugAndPlayId
            {
                get
                {
                    return mAdapter.PlugAndPlayId;
                }
            }

            string IAdapter.VendorId
            {
                get
                {
                    return mAdapter.VendorId;
                }
            }

            string IAdapter.DeviceId
            {
                get
                {
                    return mAdapter.DeviceId;
                }
            }

            string IAdapter.SubSysId
            {
                get
                {
                    return mAdapter.SubSysId;
                }
            }

            string IAdapter.Rev
            {
                get
                {
                    return mAdapter.Rev;
                }
            }

            AdapterFamily IAdapter.AdapterFamily
            {
                get
                {
                    return mAdapter.AdapterFamily;
                }
            }

            IMatroxDisplay[] IMatroxAdapter.MatroxDisplays
            {
                get
                {
                    // Goes through the lazily built vendor wrapper, whose creation validates the
                    // adapter and throws if it no longer passes.
                    return InternalMatroxAdapter.MatroxDisplays;
                }
            }

            IAttachedDisplay[] IAttachedAdapter.AttachedDisplays
            {
                get
                {
                    // Uses the lazily built AttachedAdapter view of the same underlying adapter.
                    return InternalAttachedAdapter.AttachedDisplays;
                }
            }

            IMatroxAttachedDisplay[] IMatroxAttachedAdapter.MatroxAttachedDisplays
            {
                get
                {
                    // Keeps only the vendor displays whose AttachedToDesktop is true, wrapping
                    // each with MatroxAttachedDisplay.FromDisplay in the adapter's display order.
                    Validate(this);
                    ArrayList mdsps = new ArrayList();
                    foreach (IDisplay idsp in InternalMatroxAdapter.MatroxDisplays)
                    {
                        if (idsp.AttachedToDesktop == true)
                        {
                            mdsps.Add(MatroxAttachedDisplay.FromDisplay(idsp));
                        }
                    }
                    return (IMatroxAttachedDisplay[])mdsps.ToArray(typeof(IMatroxAttachedDisplay));
                }
            }

            private IMatroxAttachedAdapter ThisIMatroxAttachedAdapter
            {
                get
                {
                    return this;
                }
            }

            private IMatroxAdapter InternalMatroxAdapter
            {
                get
                {
                    // Created at most once per instance, or again after deserialization clears the
                    // field.
                    if (mMatroxAdapter == null)
                    {
                        mMatroxAdapter = MatroxAdapter.FromAdapter(mAdapter);
                    }
                    return mMatroxAdapter;
                }
            }

            private IAttachedAdapter InternalAttachedAdapter
            {
                get
                {
                    if (mAttachedAdapter == null)
                    {
                        // Built on first use and then cached. Like the vendor view, it is rebuilt
                        // after deserialization.
                        mAttachedAdapter = AttachedAdapter.FromAdapter(mAdapter);
                    }
                    return mAttachedAdapter;
                }
            }
        };
    };
};
