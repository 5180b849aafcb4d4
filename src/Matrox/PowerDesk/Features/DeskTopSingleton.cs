/*
 * Hands out one shared IDesktop per adapter and attached output through Singleton. The key joins
 * the interface name with the adapter's and the output's ToString text, and CreateDesktop builds
 * new instances.
 */
namespace Matrox.PowerDesk.Features
{
    using System;
    using Matrox.PowerDesk.Devices;

    public sealed class DesktopSingleton
    {
        private DesktopSingleton() {}

        public static IDesktop GetInstance(IPowerDeskCompatibleAdapter adapter, IAttachedOutput output)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }
		if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            string desktopInterfaceName = typeof(IDesktop).ToString();
            // Joining both ToString values gives each output on an adapter its own instance. Equal
            // strings map to the same one.
            string singletonName = desktopInterfaceName + adapter.ToString() + output.ToString();

            // The inner array holds adapter then output, and CreateDesktop reads them back in that
            // order.
            return (IDesktop)Singleton.GetInstance(singletonName, new SingletonCreator(CreateDesktop), new object[]{new object[]{adapter, output}});
        }
        
        public static MarshalByRefObject CreateDesktop(object[] args)
        {
            // The MarshalByRefObject cast requires Desktop.FromOutput to return an object of that
            // type.
            return (MarshalByRefObject)Desktop.FromOutput((IPowerDeskCompatibleAdapter)args[0], (IAttachedOutput)args[1]);
        }
    }
}
