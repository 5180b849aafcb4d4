/*
 * Finds which ProcAmp types an adapter supports in a given category. Each ProcAmpType value is
 * queried through a GetProcAmp escape on the adapter's display, and each supported type is
 * wrapped. The wrapper stores only the adapter, category and type. Every property read issues a
 * fresh GetProcAmp query, and setting Current sends a SetProcAmp and applies it, so no value is
 * cached.
 */
using System;
using System.Collections;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk.Devices
{
    /// <summary>
    /// The private constructor leaves only the static methods as entry points.
    /// </summary>
    public sealed class ProcAmp
    {
        private ProcAmp()
        {}

        /// <summary>
        /// Retrieve all the supported ProcAmps of a certain category.
        /// </summary>
        public static IProcAmp[] GetSupported( IPowerDeskCompatibleAdapter adapter, ProcAmpCategory category )
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            ArrayList list = new ArrayList();
            // Enum.GetValues returns the values sorted by value, so the result follows that order.
            // If no type is supported, the result is an empty array.
            foreach( ProcAmpType type in Enum.GetValues( typeof( ProcAmpType ) ) )
            {
                // One driver query is made per enum value; only its Supported flag is used here.
                GetProcAmp supportedGetter = new GetProcAmp( adapter.SafeDisplay.Name, 0, (int)category, (int)type );
                if( supportedGetter.Supported )
                {
                    list.Add( new IProcAmpImpl( adapter, category, type ) );
                }
            }
            return (IProcAmp[])list.ToArray( typeof( IProcAmp ) );
        }

        
        /// <summary>
        /// Provided for backward compatibility. Returns the same as GetSupported( ... ).
        /// </summary>
        public static IProcAmp[] GetAdjustable( IPowerDeskCompatibleAdapter adapter, ProcAmpCategory category )
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            // Same detection loop as GetSupported, so any change to how support is decided must be
            // made in both methods.
            ArrayList list = new ArrayList();
            foreach( ProcAmpType type in Enum.GetValues( typeof( ProcAmpType ) ) )
            {
                GetProcAmp supportedGetter = new GetProcAmp( adapter.SafeDisplay.Name, 0, (int)category, (int)type );
                if( supportedGetter.Supported )
                {
                    list.Add( new IProcAmpImpl( adapter, category, type ) );
                }
            }
            return (IProcAmp[])list.ToArray( typeof( IProcAmp ) );
        }

        /// <summary>
        /// This real class which implements the IProcAmp interface
        /// </summary>
        private class IProcAmpImpl
            : IProcAmp
        {
            private ProcAmpCategory mCategory;
            private ProcAmpType mType;
            private IPowerDeskCompatibleAdapter mAdapter;

            public IProcAmpImpl(IPowerDeskCompatibleAdapter adapter, ProcAmpCategory category, ProcAmpType type )
            {
                if (adapter == null)
                {
                    throw new ArgumentNullException("adapter");
                }

                // Only identifiers are kept; the properties query the adapter again each time.
                mCategory = category;
                mType = type;
                mAdapter = adapter;
            }

            
            ProcAmpType IProcAmp.Type
            {
                get
                {
                    return mType;
                }
            }

            ProcAmpCategory IProcAmp.Category
            {
                get
                {
                    return mCategory;
                }
            }

            int IProcAmp.Current
            {
                get
                {
                    // Every read queries the driver again, so reading Current right after a set
                    // shows what the driver now reports.
                    GetProcAmp getProcAmp = new GetProcAmp( mAdapter.SafeDisplay.Name, 0, (int)mCategory, (int)mType );
                    return getProcAmp.ProcAmp.Current;
                }
                set
                {
                    // On each assignment, the value is stored on the setter and then Apply is
                    // called.
                    SetProcAmp procAmpSetter = new SetProcAmp( mAdapter.SafeDisplay.Name, 0, (int)mCategory, (int)mType );
                    procAmpSetter.ProcAmp = value;
                    procAmpSetter.Apply();
                }
            }

            int IProcAmp.Default
            {
                get
                {
                    // Default, Minimum, Maximum and Increment each run a separate query, so
                    // reading several of them costs one driver round trip each.
                    GetProcAmp getProcAmp = new GetProcAmp( mAdapter.SafeDisplay.Name, 0, (int)mCategory, (int)mType );
                    return getProcAmp.ProcAmp.Default;
                }
            }

            int IProcAmp.Minimum
            {
                get
                {
                    GetProcAmp getProcAmp = new GetProcAmp( mAdapter.SafeDisplay.Name, 0, (int)mCategory, (int)mType );
                    return getProcAmp.ProcAmp.Minimum;
                }
            }

            int IProcAmp.Maximum
            {
                get
                {
                    GetProcAmp getProcAmp = new GetProcAmp( mAdapter.SafeDisplay.Name, 0, (int)mCategory, (int)mType );
                    return getProcAmp.ProcAmp.Maximum;
                }
            }

            int IProcAmp.Increment
            {
                get
                {
                    GetProcAmp getProcAmp = new GetProcAmp( mAdapter.SafeDisplay.Name, 0, (int)mCategory, (int)mType );
                    return getProcAmp.ProcAmp.Increment;
                }
            }

        }
    }
}
