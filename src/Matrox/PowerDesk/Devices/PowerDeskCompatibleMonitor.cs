/*
 * Exposes the monitor attached to a display output by wrapping that output. Model, serial number,
 * manufacturer, type and compliance flags come from a MonitorInfo query for the output, plus an
 * EDID parser built from its EDID bytes; both are fetched on first use and then kept for the
 * wrapper's lifetime. The SetMonitorRange member reads per-resolution frequency ranges from the
 * monitor's registry key and assigns them to a SetMonitorRange object created for the display.
 * Instances come from FromOutput or FromSerializedObject. SetAllMonitorRange walks every adapter's
 * compatible displays and applies the range for the first attached output of each.
 */
using System;
using Microsoft.Win32;
using System.Text;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Tools;

namespace Matrox.PowerDesk.Devices
{
    /// <summary>
    /// 	The <see cref="PowerDeskCompatibleMonitor"/> class lets you invoke
    ///     methods and properties to query the status of a monitor attached 
    ///     to an output. Generally this object is accesible from the object
    ///     model via an <see cref="IOutput.Monitor"/> invocation.
    ///     Within this class you'll find a private implementation class called
    ///     IPowerDeskCompatibleMonitorImpl, which is marked [Serializable].
    /// </summary>
    public sealed class PowerDeskCompatibleMonitor
    {
        /// <summary>
        /// The <see cref="PowerDeskCompatibleMonitor"/> constructor.
        /// </summary>
        private PowerDeskCompatibleMonitor()
        {}

        /// <summary>
        /// The <see cref="PowerDeskCompatibleMonitor.FromOutput"/>
        /// method allows you to fetch a valid
        /// <see cref="IPowerDeskCompatibleMonitor"/> object
        /// by passing in a valid <see cref="IOutput"/> object reference.
        /// </summary>        
        /// <param name="output"> In-first argument, this an object reference of
        /// type <see cref="IOutput"/>, which has been previously obtained using an
        /// invocation of the property <see cref="Output"/>.  If this parameter is 
        /// <see langword="null"/>, an <see cref="System.ArgumentNullException">
        /// System.ArgumentNullException</see> is thrown.</param>
        /// <returns> An <see cref="IPowerDeskCompatibleMonitor"/> object, which is
        /// a listing of attributes information and methods related to the monitor 
        /// attached to the specified output object. </returns>
        public static IPowerDeskCompatibleMonitor FromOutput(IOutput output)
        {
            // Each call builds a new wrapper, so cached monitor data is not shared between calls.
            // The constructor throws ArgumentNullException for a null output and
            // ApplicationException for an output that is no longer valid.
            return new IPowerDeskCompatibleMonitorImpl( output );
        }

		
        /// <summary>
        /// The <see cref="FromSerializedObject"/> method is used by the PowerDesk framework
        /// to deserialize monitor objects. This method should not be invoked by the plugin developer.
        /// </summary>
        public static IPowerDeskCompatibleMonitor FromSerializedObject(object data)
        {
            if( data == null )
            {
                throw new ArgumentNullException("data");
            }
            // The check is on the exact runtime type, so only an object that already is this
            // private implementation passes. It is returned as the same reference.
            if (data.GetType().Equals(typeof(IPowerDeskCompatibleMonitorImpl)))
            {
                return (IPowerDeskCompatibleMonitor)data;
            }
            else
            {
                // Any other object is rejected here, including other implementations of
                // IPowerDeskCompatibleMonitor.
                throw new ApplicationException("Unknown serialized type");
            }
        }

        /// <summary>
        /// This sub-class defines how characteristics of monitors are accessed. It
        /// implements the <see cref="IPowerDeskCompatibleMonitor"/> interface and reads
        /// the monitor information and EDID data of the output it wraps.
        /// </summary>
        [Serializable]
        private class IPowerDeskCompatibleMonitorImpl
            : IPowerDeskCompatibleMonitor
        {
            /// <summary>
            /// Identity, equality, hashing and every driver query of this wrapper are based on this
            /// output.
            /// </summary>
            private IOutput mOutput;
			/// <summary>
			/// Built on first use by ThisEdidParser from the cached EDID bytes, so the EDID is
			/// parsed at most once per wrapper.
			/// </summary>
			private EDIDParser mEDIDParser = null;
            /// <summary>
            /// Filled on first use by ThisMonitorInfo. Adjustable does not use this cache and
            /// issues its own query.
            /// </summary>
            private MonitorInfo mMonitorInfo = null;

            public IPowerDeskCompatibleMonitorImpl( IOutput output )
            {
                if (output == null)
                {
                    throw new ArgumentNullException("output");
                }

                mOutput = output;
                // Validate reads the output's Valid flag, so mOutput must be assigned before this
                // call. A wrapper can therefore not be created for an invalid output.
                Validate();
            }


            public override string ToString()
            {
                // The text depends entirely on the output's own ToString.
                return (mOutput + " (PowerDesk compatible)");
            }

            public override bool Equals(object src)
            {
                if (
                    (src == null) ||
                    !(src is IPowerDeskCompatibleMonitor))
                {
                    return false;
                }

                // Any IPowerDeskCompatibleMonitor is compared by its output. When src is this
                // class, reading src_.Output runs its Validate, so comparing with a monitor whose
                // output has become invalid throws instead of returning false.
                IPowerDeskCompatibleMonitor src_ = (IPowerDeskCompatibleMonitor)src;
                return mOutput.Equals( src_.Output );
            }

            public override int GetHashCode()
            {
                // Matches Equals: monitors on equal outputs get equal hash codes.
                return mOutput.GetHashCode();
            }

            private MonitorInfo ThisMonitorInfo
            {
                get
                {
                    if (mMonitorInfo == null)
                    {
                        // Queried by the adapter's display name and the output index, then cached.
                        // Later changes to the monitor are not seen through this wrapper, except
                        // by Adjustable.
                        mMonitorInfo = new MonitorInfo(mOutput.PowerDeskCompatibleAdapter.SafeDisplay.Name, mOutput.Index);
                    }
                    return mMonitorInfo;
                }
            }

            private EDIDParser ThisEdidParser
            {
                get
                {
                    if (mEDIDParser == null)
                    {
                        // The parser is only reached after callers have checked that the EDID is
                        // non-empty, so it is never built over empty data by the members below.
                        mEDIDParser = new EDIDParser((byte[])ThisMonitorInfo.EDID);
                    }
                    return mEDIDParser;
                }
            }

            /// <summary>
            /// This <see cref="SetMonitorRange"/> method reads the resolutions listed
            /// under the MODES key of the monitor's Windows registry key, together with
            /// the horizontal and vertical frequency ranges given for each of them,
            /// and passes these monitor ranges to the driver.
            /// </summary>
            void IPowerDeskCompatibleMonitor.SetMonitorRange()
            {
                // Only outputs attached to the desktop can be handled, because the registry key
                // comes from the attached monitor. This method does not call Validate.
                if ( ! mOutput.AttachedToDesktop )
                {
                    throw new System.InvalidOperationException( "Can only set monitor range for an attached output" );
                }
                IAttachedOutput attachedOutput = AttachedOutput.FromOutput( mOutput );
                IAttachedMonitor attachedMonitor = AttachedMonitor.FromDisplay( attachedOutput.PowerDeskCompatibleDisplay );
                string deviceKey = attachedMonitor.DeviceKey;
                // Trims everything before the first "System" so the path can be opened relative to
                // HKEY_LOCAL_MACHINE. For example, "\Registry\Machine\System\CurrentControlSet\X"
                // becomes "System\CurrentControlSet\X". If "System" is absent, IndexOf returns -1
                // and Substring throws ArgumentOutOfRangeException.
                deviceKey = deviceKey.Substring( deviceKey.IndexOf( @"System" ) );
                MonitorRange[] range = GetWindowsMonitorRangeInformations( deviceKey );
                // The ranges are handed over only by assigning MonitorRangeInfo on this object,
                // which is built for the attached display's name; no other call is made on it
                // here.
                SetMonitorRange info = new SetMonitorRange( attachedOutput.PowerDeskCompatibleDisplay.Name );
                info.MonitorRangeInfo = range;
            }

            /// <summary>
            /// Returns this typed as the interface, so the class can reach its own explicit
            /// interface members such as Valid.
            /// </summary>
            private IPowerDeskCompatibleMonitor
                ThisIPowerDeskCompatibleMonitor
            {
                get
                {
                    return this;
                }
            }

            /// <summary>
            /// The path is relative to HKEY_LOCAL_MACHINE. If the key or its MODES subkey is
            /// missing, the result is an empty array. Each MODES subkey name must be
            /// "width,height". A name without a comma throws IndexOutOfRangeException, and
            /// non-numeric parts throw FormatException.
            /// </summary>
            private MonitorRange[] GetWindowsMonitorRangeInformations( string path )
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                RegistryKey regInfo = Registry.LocalMachine.OpenSubKey( path );
                if( regInfo != null )
                {
                    RegistryKey regKeyModes = regInfo.OpenSubKey( "MODES" );
                    if( regKeyModes != null )
                    {
                        string[] resolutions = regKeyModes.GetSubKeyNames();
                        foreach( string resolution in resolutions )
                        {
                            // For example, "1024,768" gives XRes 1024 and YRes 768.
                            string[] XYRes = resolution.Split( ',' );
                            int XRes = Convert.ToInt32( XYRes[0] );
                            int YRes = Convert.ToInt32( XYRes[1] );

                            // Remembers the list size, so the code after the value loop can tell
                            // whether this resolution added any entry.
                            int count = list.Count;
                            RegistryKey regKeyRes = regKeyModes.OpenSubKey( resolution );
                            if( regKeyRes != null )
                            {
                                // Each value under the resolution is expected to be a string of
                                // the form "horizontal,vertical". Each part is either a single
                                // number or a "min-max" pair.
                                string[] refreshRates = regKeyRes.GetValueNames();
                                foreach( string refreshRateName in refreshRates )
                                {
                                    object refreshRateObj = regKeyRes.GetValue( refreshRateName );
                                    // Values are cast to string, so a non-string value such as a
                                    // DWORD throws InvalidCastException. Empty strings are
                                    // skipped.
                                    if( refreshRateObj != null && ( ( string )refreshRateObj ).Length != 0 )
                                    {
                                        string refreshRateString = ( string )refreshRateObj;
                                        MonitorRange monRange = new MonitorRange();
                                        monRange.iWidth = XRes;
                                        monRange.iHeight = YRes;
                                        // The first part fills the horizontal range and the second
                                        // the vertical one. A string with no comma has no second
                                        // element and throws IndexOutOfRangeException when it is
                                        // reached below.
                                        string[] refreshRange = refreshRateString.Split( ',' );
                                        if( refreshRange[0] != null )
                                        {
                                            //handling of "55.00-65.10" and "60.0" kind of scenerios
                                            if( refreshRange[0].IndexOf( '-' ) != -1 ) // "-" exists
                                            {
                                                // The minimum is rounded down and a fractional
                                                // maximum is rounded up, so the stored range
                                                // encloses the registry range. For example,
                                                // "30.5-81.25" gives min 30 and max 82.
                                                string[] range = refreshRange[0].Split( '-' );
                                                decimal min = ConvertToDecimal( range[0] );
                                                monRange.iMinHoriFreq = Convert.ToInt32( decimal.Floor( min ) );
                                                decimal max = ConvertToDecimal( range[1] );
                                                monRange.iMaxHoriFreq = Convert.ToInt32( decimal.Truncate( max ) );
                                                if( decimal.Truncate( max ) != max )//round up a fractional maximum
                                                {
                                                    monRange.iMaxHoriFreq++;
                                                }
                                            }
                                            else
                                            {
                                                // A single number becomes both ends of the range.
                                                // For example, "59.94" gives min 59 and max 60,
                                                // while "60.0" gives 60 and 60 because its
                                                // truncation equals the value.
                                                decimal min = ConvertToDecimal( refreshRange[0] );
                                                monRange.iMinHoriFreq = Convert.ToInt32( decimal.Floor( min ) );
                                                decimal max = ConvertToDecimal( refreshRange[0] );
                                                monRange.iMaxHoriFreq = Convert.ToInt32( decimal.Truncate( max ) );
                                                if( decimal.Truncate( max ) != max )//round up a fractional maximum
                                                {
                                                    monRange.iMaxHoriFreq++;
                                                }
                                            }
                                        }
                                        if( refreshRange[1] != null )
                                        {
                                            //handling of "55.00-65.10" and "60.0" kind of scenerios
                                            if( refreshRange[1].IndexOf( '-' ) != -1 ) // "-" exists
                                            {
                                                // Same rounding as the horizontal part. For example,
                                                // "56-75.5" gives min 56 and max 76.
                                                string[] range = refreshRange[1].Split( '-' );
                                                decimal min = ConvertToDecimal( range[0] );
                                                monRange.iMinVertiFreq = Convert.ToInt32( decimal.Floor( min ) );
                                                decimal max = ConvertToDecimal( range[1] );
                                                monRange.iMaxVertiFreq = Convert.ToInt32( decimal.Truncate( max ) );
                                                if( decimal.Truncate( max ) != max )
                                                {
                                                    monRange.iMaxVertiFreq++;
                                                }
                                            }
                                            else
                                            {
                                                decimal min = ConvertToDecimal( refreshRange[1] );
                                                monRange.iMinVertiFreq = Convert.ToInt32( decimal.Floor( min ) );
                                                decimal max = ConvertToDecimal( refreshRange[1] );
                                                monRange.iMaxVertiFreq = Convert.ToInt32( decimal.Truncate( max ) );
                                                if( decimal.Truncate( max ) != max )
                                                {
                                                    monRange.iMaxVertiFreq++;
                                                }
                                            }
                                        }
                                        // One entry is added per non-empty value, so a resolution
                                        // with several values produces several entries with the
                                        // same width and height.
                                        list.Add( monRange );
                                    }
                                }
                                regKeyRes.Close();
                            }
                            // A resolution that produced no range gets a width and height only
                            // entry.
                            if( list.Count == count )
                            {
                                // The frequency fields of this entry are left at MonitorRange's
                                // defaults.
                                MonitorRange monRange = new MonitorRange();
                                monRange.iWidth = XRes;
                                monRange.iHeight = YRes;
                                list.Add( monRange );
                            }
                        }
                        regKeyModes.Close();
                    }
                    regInfo.Close();
                }
                // The typed ToArray overload makes the cast to MonitorRange[] valid. An empty list
                // yields an empty array.
                return ( MonitorRange[] )list.ToArray( typeof( MonitorRange ) );
            }

            void IPowerDeskCompatibleMonitor.ForceConfigurationApply()
            {
                // The escape object is constructed and then discarded, so any effect comes from
                // its constructor. No validity check is made first.
                new ForceConfigurationApply(mOutput.PowerDeskCompatibleAdapter.SafeDisplay.Name);
            }

            bool IPowerDeskCompatibleMonitor.Valid
            {
                get
                {
                    // This does not call Validate, so it can be read on a stale wrapper without an
                    // exception. Validate itself relies on this value.
                    return mOutput.Valid;
                }
            }

            IOutput IPowerDeskCompatibleMonitor.Output
            {
                get
                {
                    // Equals depends on this check when comparing two wrappers.
                    Validate();
                    return mOutput;
                }
            }

            string IPowerDeskCompatibleMonitor.Model
            {
                get
                {
                    Validate();
                    // An empty EDID gives the localized "Generic.Unknown" text without building
                    // the parser. A parser that reports invalid data or an empty model gives the
                    // same text. SerialNumber and Manufacturer follow this same rule.
                    if ( ThisMonitorInfo.EDID.Length == 0 )
                    {
                        return StaticManagers.StringManager.GetString( "Generic.Unknown" );
                    }
                    else if( ThisEdidParser.DataValid && ThisEdidParser.Model.Length != 0 )
                    {
                        return ThisEdidParser.Model;				
                    }
                    return StaticManagers.StringManager.GetString( "Generic.Unknown" );
                }
            }

            string IPowerDeskCompatibleMonitor.SerialNumber
            {
                get
                {
                    Validate();
                    if ( ThisMonitorInfo.EDID.Length == 0 )
                    {
                        return StaticManagers.StringManager.GetString( "Generic.Unknown" );
                    }
                    else if ( ThisEdidParser.DataValid && ThisEdidParser.SerialNumber.Length != 0 )
                    {
                        return ThisEdidParser.SerialNumber;
                    }
                    return StaticManagers.StringManager.GetString( "Generic.Unknown" );
                }
            }

            string IPowerDeskCompatibleMonitor.Manufacturer
            {
                get
                {
                    Validate();
                    if ( ThisMonitorInfo.EDID.Length == 0 )
                    {
                        return StaticManagers.StringManager.GetString( "Generic.Unknown" );
                    }
                    else if( ThisEdidParser.DataValid && ThisEdidParser.Manufacturer.Length != 0 )
                    {
                        return ThisEdidParser.Manufacturer;				
                    }
                    return StaticManagers.StringManager.GetString( "Generic.Unknown" );
                }
            }


            MonitorType IPowerDeskCompatibleMonitor.Type
            {
                get
                {
                    Validate();

                    // The mapping is 2 to CRT, 3 to TV and 4 to FlatPanel. The value 1 and any
                    // unlisted value map to Unknown.
                    switch ( ThisMonitorInfo.MonitorType )
                    {
                        case 1:
                            return MonitorType.Unknown;
                        case 2:
                            return MonitorType.CRT;
                        case 4:
                            return MonitorType.FlatPanel;
                        case 3:
                            return MonitorType.TV;
                        default:
                            return MonitorType.Unknown;
                    }
                }
            }
        
            bool IPowerDeskCompatibleMonitor.Adjustable
            {
                get
                {
                    Validate();
                    // This builds a fresh MonitorInfo instead of using the cache, so it reflects
                    // the current flags. Only bit 0 counts: flags 5 give true and flags 4 give
                    // false.
                    MonitorInfo monitorInfo = new MonitorInfo( mOutput.PowerDeskCompatibleAdapter.SafeDisplay.Name, mOutput.Index );
                    return ( monitorInfo.MonitorFlags & 1 ) == 1;
                }
            }

            bool IPowerDeskCompatibleMonitor.DDCCompliant
            {
                get
                {
                    Validate();
                    // True whenever any EDID bytes were returned, even if the parser would reject
                    // them.
                    return ( ThisMonitorInfo.EDID.Length != 0 );
                }
            }

            bool IPowerDeskCompatibleMonitor.GTFCompliant
            {
                get
                {
                    Validate();
                    // The && short-circuit keeps the parser from being built when there is no
                    // EDID.
                    return ( ThisMonitorInfo.EDID.Length != 0 ) && ThisEdidParser.DataValid && ThisEdidParser.GTFCompliant;
                }
            }

            /// <summary>
            /// The string is split at '.' and parsed as an integer part plus digits divided by 10
            /// to the number of digits. This way '.' is read as the decimal point whatever
            /// separator the current culture uses. For example, "65.10" gives 65 + 10/100 = 65.10,
            /// and "60.05" gives 60 + 5/100. Any parts after a second '.' are ignored.
            /// </summary>
            private decimal ConvertToDecimal( string number )
            {
                decimal convertedDec = new decimal( 0 );
                if( number.IndexOf( '.' ) != -1 )
                {
                    string[] numberArr = number.Split( '.' );
                    int decimalPlace = numberArr[1].Length;
                    convertedDec = Convert.ToDecimal( numberArr[0] );
                    convertedDec += Convert.ToDecimal( numberArr[1] ) / ( decimal )Math.Pow( 10, decimalPlace );
                }
                else//no decimal places exist. clean round number
                {
                    convertedDec = Convert.ToDecimal( number );
                }
                return convertedDec;
            }

            /// <summary>
            /// Throws ApplicationException whose message includes ToString. Most getters call this
            /// first.
            /// </summary>
            private void Validate()
            {
                if (! ThisIPowerDeskCompatibleMonitor.Valid)
                {
                    throw new ApplicationException("Invalid monitor: " + this);
                }
            }
        }

        /// <summary>
        /// Exceptions are not caught, so the first failure stops the walk over the remaining
        /// adapters. One example is an output that is not attached to the desktop.
        /// </summary>
        public static void SetAllMonitorRange()
        {
            foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All )
            {                
                foreach (IAttachedDisplay display in adapter.AttachedDisplays)
                {
                    if (PowerDeskCompatibleDisplay.IsCompatible( display ) )
                    {
                        IPowerDeskCompatibleDisplay pdDisplay = PowerDeskCompatibleDisplay.FromDisplay( display );
                        // Only the first attached output of each display is handled.
                        IPowerDeskCompatibleMonitor pdMonitor = PowerDeskCompatibleMonitor.FromOutput( pdDisplay.AttachedOutputs[0] );
                        pdMonitor.SetMonitorRange();
                    }
                }
            }
        }
    }
}
