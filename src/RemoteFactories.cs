/*
 * Two static factories hand out remote handles, one for an adapter and one for an adapter's
 * output. Each checks its arguments for null and builds a string key from the interface type name
 * and the arguments' ToString values. It then passes RemoteActivator that key and a delegate to a
 * companion method, which builds the object through AdapterHost or OutputHost.
 */
using System;

public sealed class RemoteAdapterFactory
{
		/// <summary>
		/// The private constructor keeps the class from being instantiated, so it is used only
		/// through its static members.
		/// </summary>
		private RemoteAdapterFactory()
		{
				return;
		}//RemoteAdapterFactory
		
  		public static IDvdMaxPath CreateAdapter(IAdapter adapter)
		{
				if ( adapter == null )
				{
						throw new ArgumentNullException("adapter");
				}
				// Two adapters whose ToString results are equal produce the same key.
				string key = typeof(IDvdMaxPath).ToString() + adapter.ToString();
				ObjectFactoryDelegate factory = new ObjectFactoryDelegate(RemoteAdapterFactory.CreateAdapterInstance);
				object[] factoryArgs = new object[1];

				object[] instanceArgs = new object[1];
				instanceArgs[0] = adapter;
				// instanceArgs holds what CreateAdapterInstance reads at index 0, and it is nested
				// as the sole element of factoryArgs.
				factoryArgs[0] = instanceArgs;
				IDvdMaxPath dvdMaxPath = (IDvdMaxPath)RemoteActivator.Activate(key, factory, factoryArgs);
				return dvdMaxPath;
				
		}//CreateAdapter

		public static MarshalByRefObject CreateAdapterInstance(object[] args)
		{
			// The host result is cast to MarshalByRefObject, so a result of any other type throws
			// InvalidCastException.
			return (MarshalByRefObject)AdapterHost.CreateDvdMaxPath((IAdapter)args[0]);
		}//CreateAdapterInstance
}//class RemoteAdapterFactory

public sealed class RemoteOutputFactory
{
		private RemoteOutputFactory()
		{
				return;
		}//RemoteOutputFactory
		
  		public static IMonitorAdjust CreateOutput(IAdapter adapter, IOutput output)
		{
				if ( adapter == null )
				{
						throw new ArgumentNullException("adapter");
				}
				if ( output == null )
				{
						throw new ArgumentNullException("output");
				}
				// The output's ToString follows the adapter's, so the key differs per output on
				// the same adapter.
				string key = typeof(IMonitorAdjust).ToString() + adapter.ToString() + output.ToString();
				ObjectFactoryDelegate factory = new ObjectFactoryDelegate(RemoteOutputFactory.CreateOutputInstance);
				object[] factoryArgs = new object[1];

				// Order matters: CreateOutputInstance reads the adapter at index 0 and the output
				// at index 1.
				object[] instanceArgs = new object[2];
				instanceArgs[0] = adapter;
				instanceArgs[1] = output;
				factoryArgs[0] = instanceArgs;
				IMonitorAdjust monitorAdjust = (IMonitorAdjust)RemoteActivator.Activate(key, factory, factoryArgs);
				return monitorAdjust;
				
		}//CreateOutput

		public static MarshalByRefObject CreateOutputInstance(object[] args)
		{
			return (MarshalByRefObject)OutputHost.CreateMonitorAdjust((IAdapter)args[0], (IOutput)args[1]);
		}//CreateOutputInstance
}//class RemoteOutputFactory
