/*
 * Hands out one shared ICloneDualHead per adapter through Singleton, keyed by the interface name
 * plus the adapter's ToString text. CreateClone is the factory that Singleton calls when it needs
 * a new instance.
 */
namespace Matrox.PowerDesk.Features
{
    using System;
    using Matrox.PowerDesk.Devices;

    public sealed class CloneDualHeadSingleton
    {
        private CloneDualHeadSingleton() {}

        public static ICloneDualHead GetInstance(IPowerDeskCompatibleAdapter adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            string cloneInterfaceName = typeof(ICloneDualHead).ToString();
            // The key depends only on adapter.ToString(), so two adapters with the same string
            // share one instance.
            string singletonName = cloneInterfaceName + adapter.ToString();

            return (ICloneDualHead)Singleton.GetInstance(singletonName, new SingletonCreator(CreateClone), new object[]{new object[]{adapter}});
        }
        
        public static MarshalByRefObject CreateClone(object[] args)
        {
            // Reads the adapter from args[0], which matches the inner one-element array built in
            // GetInstance.
            return (MarshalByRefObject)CloneDualHead.FromAdapter((IPowerDeskCompatibleAdapter)args[0]);
        }
    }
}
