/*
 * Exposes a dual-head DVD-Max setup on one adapter as an IDVDMaxDualHead by wrapping a general
 * DVD-Max built over that adapter, with output 0 as the single source and output 1 as the single
 * destination. Every property, event and apply call is forwarded to that inner object. Callers
 * reach instances through DVDMaxDualHeadSingleton, which hands Singleton.GetInstance a per-adapter
 * key and CreateDVDMax as the factory.
 */
using System;

namespace Matrox.PowerDesk.Features
{
//****************************************************************************
// Features.DVDMaxDualHead
//****************************************************************************
    //This class represents a dual head setup which uses a single DVD-Max
    //for the task (but also DVD-Max over SDI through a 259)
    internal sealed class DVDMaxDualHead
    {
        private DVDMaxDualHead() { }

        /// <summary>
        /// Each call builds a new wrapper and a new inner DVD-Max; sharing one instance per adapter
        /// goes through DVDMaxDualHeadSingleton.
        /// </summary>
        public static IDVDMaxDualHead FromAdapter(Devices.IPowerDeskCompatibleAdapter adapter)
        {
            return new IDVDMaxDualHeadImpl(adapter);
        }

        private class IDVDMaxDualHeadImpl : System.MarshalByRefObject, IDVDMaxDualHead, IApplicable
        {
            public IDVDMaxDualHeadImpl(Devices.IPowerDeskCompatibleAdapter adapter)
            {
                // Output 0 is wrapped as an attached output and output 1 stays a plain output;
                // each array holds exactly one element, which is why the accessors below read
                // index 0.
                mDVDMax = DVDMax.FromOutputs(adapter,
                    new Devices.IAttachedOutput[] {
                        Devices.AttachedOutput.FromOutput(Devices.Output.FromAdapter(adapter, 0)) }, 
                    new Devices.IOutput[] {
                        Devices.Output.FromAdapter(adapter, 1) });
            }

            bool IDVDMaxDualHead.Active
            {
                get { return mDVDMax.Active; }
                set { mDVDMax.Active = value; }
            }

            Devices.IPowerDeskCompatibleAdapter IDVDMaxDualHead.Adapter
            {
                get { return mDVDMax.Adapter; }
            }

            Devices.IAttachedOutput IDVDMaxDualHead.Source
            {
                get { return mDVDMax.Sources[0]; }
            }

            Devices.IOutput IDVDMaxDualHead.Destination
            {
                get { return mDVDMax.Destinations[0]; }
            }

            IDVDMaxSourceAttributes IDVDMaxDualHead.SourceAttributes
            {
                get
                {
                    return mDVDMax.GetSourceAttributes(mDVDMax.Sources[0]);
                }
            }

            IDVDMaxDestinationAttributes IDVDMaxDualHead.DestinationAttributes
            {
                get
                { 
                    return mDVDMax.GetDestinationAttributes(mDVDMax.Destinations[0]);
                }
            }

            /// <summary>
            /// Handlers are attached straight to the inner DVD-Max event, so it raises them, and
            /// removal needs the same delegate that was added.
            /// </summary>
            event FeatureChangeHandler IDVDMaxDualHead.DVDMaxChanged
            {
                add { mDVDMax.DVDMaxChanged += value; }
                remove { mDVDMax.DVDMaxChanged -= value; }
            }

            /// <summary>
            /// The appliers and completion callback all come from the inner DVD-Max, so applying
            /// this wrapper applies that object's pending state and attributes.
            /// </summary>
            IStateApplier IApplicable.StateApplier
            {
                get { return ((IApplicable)mDVDMax).StateApplier; }
            }

            IAttributesApplier[] IApplicable.AttributesAppliers
            {
                get { return ((IApplicable)mDVDMax).AttributesAppliers; }
            }

            void IApplicable.OnCompletion(Object sender, bool stateApplied,
                bool attributesApplied)
            {
                ((IApplicable)mDVDMax).OnCompletion(sender, stateApplied, attributesApplied);
            }

            IDVDMax mDVDMax;
        }
    }

//****************************************************************************
// Features.DVDMaxDualHeadSingleton
//****************************************************************************
    public sealed class DVDMaxDualHeadSingleton
    {
        private DVDMaxDualHeadSingleton() { }

        public static IDVDMaxDualHead GetInstance(Devices.IPowerDeskCompatibleAdapter adapter)
        {
            if (adapter == null)
                throw new ArgumentNullException("adapter");

            // The key joins the interface's type name with adapter.ToString(), so one cached entry
            // exists per distinct adapter string.
            string key = typeof(IDVDMaxDualHead).ToString() + adapter.ToString();

            return (IDVDMaxDualHead)Singleton.GetInstance(key, 
                new SingletonCreator(CreateDVDMax), new object[] { new object[] { adapter } });
        }

        /// <summary>
        /// The cast to MarshalByRefObject holds because IDVDMaxDualHeadImpl derives from it;
        /// args[0] must be the adapter.
        /// </summary>
        public static MarshalByRefObject CreateDVDMax(object[] args)
        {
            return (MarshalByRefObject)DVDMaxDualHead.FromAdapter(
                (Devices.IPowerDeskCompatibleAdapter)args[0]);
        }
    }
}
