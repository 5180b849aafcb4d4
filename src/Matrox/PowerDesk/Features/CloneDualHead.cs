/*
 * Presents a two-head clone on one adapter, with output 0 as the single source and output 1 as the
 * single destination. Every member delegates to an inner IClone built through Clone.FromOutputs.
 * The wrapper derives from MarshalByRefObject so CloneDualHeadSingleton's factory can return it as
 * one.
 */
namespace Matrox.PowerDesk.Features
{
    using System;
    using Matrox.PowerDesk.Devices;

    internal sealed class CloneDualHead
    {
        private CloneDualHead() {}

        public static ICloneDualHead FromAdapter(IPowerDeskCompatibleAdapter adapter)
        {
            return new ICloneDualHeadImpl(adapter);
        }

        /// <summary>
        /// The MarshalByRefObject base lets CreateClone in CloneDualHeadSingleton cast this object
        /// to that type.
        /// </summary>
        private class ICloneDualHeadImpl : MarshalByRefObject, ICloneDualHead, IApplicable
        {
            public ICloneDualHeadImpl(IPowerDeskCompatibleAdapter adapter)
            {
                // Builds a new clone feature from fixed outputs: output 0 wrapped as an attached
                // source and output 1 as the destination.
                mClone = Matrox.PowerDesk.Features.Clone.FromOutputs(adapter, new IAttachedOutput[] {AttachedOutput.FromOutput(Output.FromAdapter(adapter, 0))},
                                                   new IOutput[] {Output.FromAdapter(adapter, 1)});
            }

            bool ICloneDualHead.Active
            {
                get
                {
                    return mClone.Active;
                }
                set
                {
                    mClone.Active = value;
                }
            }

            IPowerDeskCompatibleAdapter ICloneDualHead.Adapter
            {
                get
                {
                    return mClone.Adapter;
                }
            }

            IAttachedOutput ICloneDualHead.Source
            {
                get
                {
                    // Sources is rebuilt from the feature on each call; index 0 is the one source
                    // given at construction.
                    return mClone.Sources[0];
                }
            }

            IOutput ICloneDualHead.Destination
            {
                get
                {
                    return mClone.Destinations[0];
                }
            }

            ICloneDestinationAttributes ICloneDualHead.DestinationAttributes
            {
                get
                {
                    // The inner clone caches attributes per destination, so repeated gets return
                    // the same object and keep its staged values.
                    return mClone.GetDestinationAttributes(mClone.Destinations[0]);
                }
            }

            event FeatureChangeHandler ICloneDualHead.CloneChanged
            {
                add
                {
                    mClone.CloneChanged += value;
                }
                remove
                {
                    mClone.CloneChanged -= value;
                }
            }

            IStateApplier IApplicable.StateApplier
            {
                get
                {
                    // The cast holds because Clone.FromOutputs returns an ICloneImpl, which
                    // implements IApplicable.
                    return ((IApplicable)mClone).StateApplier;
                }
            }
            
            IAttributesApplier[] IApplicable.AttributesAppliers
            {
                get
                {
                    return ((IApplicable)mClone).AttributesAppliers;
                }
            }
            
            void IApplicable.OnCompletion(object sender, bool stateApplied, bool attributesApplied)
            {
                ((IApplicable)mClone).OnCompletion(sender, stateApplied, attributesApplied);
            }
            
            private IClone mClone;
        }
    }
}
