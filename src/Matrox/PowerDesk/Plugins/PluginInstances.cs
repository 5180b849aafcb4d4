using System;
using System.Collections;
using System.Security.Principal;
using System.Runtime.Remoting;

namespace Matrox.PowerDesk.Plugins
{
    /// <summary>
    /// The first time we create a plugin we add it to a hashtable and return the instance.
    /// The subsequent creates simply return the instance that was created.
    /// </summary>
    /// <seealso cref="PluginFinder"/>
	public sealed class PluginInstances : MarshalByRefObject {
        private Hashtable mInstances = new Hashtable();

        private PluginInstances() {}

        /// <summary>
        /// Simple method to retrieve the specified plugin. Runs a default singleton that calls CreatePlugins
        /// in this same class.
        /// </summary>
        /// <param name="type">The type (plugin) to create.</param>
        /// <returns>An instance of the type specified.</returns>
        public static object GetPlugin(Type type) {
            // The shared PluginInstances is obtained through Singleton, keyed by this type's full
            // name; CreatePlugins ignores the argument array.
            PluginInstances instance = (PluginInstances)Singleton.GetInstance(typeof(PluginInstances).ToString(),
                new SingletonCreator(CreatePlugins), new object[1]);
            return instance.GetPluginInternal(type);
        }

        /// <summary>
        /// Singleton Creator method that creates an instance of PluginsInstances so we can call GetPluginInternal on it.
        /// </summary>
        /// <param name="args">Additional params passed to the singleton to aid in creation if need be.[Not used in this method]</param>
        /// <returns>An instance to PluginInstance</returns>
        public static MarshalByRefObject CreatePlugins(object[] args) {
            return new PluginInstances();
        }

        /// <summary>
        /// Retrieves an array of plugins for the specified types. If the object type is not already 
        /// created or if it is not a valid plugin (empty constructured object when created) then
        /// null will be returned in its place so that the index in the resulting array will correspond
        /// to that of the types passed in.
        /// </summary>
        /// <param name="types">The types (plugins) to retrieve.</param>
        /// <returns>The instances of the types specified.</returns>
        public static object[] GetPlugins(Type[] types) {
            // A type whose creation throws is logged and left out. The result can then be shorter
            // than types, and positions need not line up with it.
            if (types == null) {
                throw new ArgumentNullException("types");
            }
            ArrayList instances = new ArrayList();
            // the types list MUST be unique otherwise the results will be wrong.
            types = (Type[])ListAlgos.Unique(types).ToArray(typeof(Type));
            foreach (Type t in types) {
                try {
                    instances.Add(GetPlugin(t));
                }
                catch(Exception e) {
                    DiagnosticLog.LogException(e);
                }
            }
            return instances.ToArray();
        }

        /// <summary>
        /// A null lease means the remoting lifetime service never expires this object, so cached
        /// plugins stay reachable from remote callers.
        /// </summary>
        public override Object InitializeLifetimeService() 
        {
            return null;
        } // InitializeLifetimeService        
        
        /// <summary>
        /// Gets the specified plugin, if it needs to be created it is.
        /// </summary>
        /// <param name="type">The plugin type.</param>
        /// <returns>An instance to the plugin specified.</returns>
		public object GetPluginInternal(Type type) {
            // One instance per Type. The first call creates it through a public parameterless
            // constructor, and Activator throws if there is none; later calls return the cached
            // object.
            object instance = mInstances[type];
            if (instance == null) {
				instance = Activator.CreateInstance(type);
                mInstances[type] = instance;
            }
            return instance;
        }
    } // PluginInstances
} // namespace
