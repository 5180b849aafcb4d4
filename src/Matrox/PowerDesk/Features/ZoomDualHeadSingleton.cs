namespace Matrox.PowerDesk.Features
{
    using System;
    using System.Collections;
    using Matrox.PowerDesk.Devices;

    public sealed class ZoomDualHeadSingleton
    {
        private ZoomDualHeadSingleton() {}

        public static IZoomDualHead GetInstance(IPowerDeskCompatibleAdapter adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            // One shared instance per adapter, keyed by the interface name plus the adapter text.
            string key = typeof(IZoomDualHead).ToString() + adapter.ToString();

            return (IZoomDualHead)Singleton.GetInstance(key, new SingletonCreator(CreateZoom), new object[]{new object[]{adapter}});
        }

        /// <summary>
        /// The shared instances of the adapters whose zoom feature is active.
        /// </summary>
        public static IZoomDualHead[] GetAllActiveInstances()
        {
            ArrayList zooms = new ArrayList();

            foreach (IZoom zoom in Zoom.GetAllActiveInstances())
            {
                zooms.Add(GetInstance(zoom.Adapter));
            }

            return (IZoomDualHead[])zooms.ToArray(typeof(IZoomDualHead));
        }

        public static MarshalByRefObject CreateZoom(object[] args)
        {
            return (MarshalByRefObject)ZoomDualHead.FromAdapter((IPowerDeskCompatibleAdapter)args[0]);
        }
    }
}
