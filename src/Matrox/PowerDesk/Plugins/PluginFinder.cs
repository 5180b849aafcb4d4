using System;
using System.Reflection;
using System.Collections;
using System.IO;
using System.Security.Principal;
using System.Runtime.Remoting;

namespace Matrox.PowerDesk.Plugins
{
	/// <summary>
	/// Static class that finds plugins on the specified directories.
	/// </summary>
	public class PluginFinder {

        /// <summary>
        /// Retrieves all plugins in the specified directories that match the file name filter.
        /// </summary>
        /// <param name="directories">The directories to scan recursively for plugins.</param>
        /// <param name="scanSubDirs">True to scan sub directories of the specified directories, false otherwise.</param>
        /// <param name="fileNameFilter">The filter to pass to the file system to identify files (plugins) to scan.</param>
        /// <returns>The assemblies found during the scan that match the file name filter.</returns>
        public static Assembly[] Find(DirectoryInfo[] directories, bool scanSubDirs, string fileNameFilter) {
            FileInfo[] files = FindFiles.Find(directories, scanSubDirs, fileNameFilter);
            ArrayList assemblies = new ArrayList();
            foreach (FileInfo file in files) {
                // A file that fails to load is skipped silently, for example one that is not a
                // managed assembly. The result can therefore be shorter than the file list, or
                // empty.
                try {
					assemblies.Add(Assembly.LoadFrom(file.FullName));
                }
                catch {}
            }
            return (Assembly[])assemblies.ToArray(typeof(Assembly));
        }
        
        /// <summary>
        /// Filters the specified assemblies by attributes and only returns the ones who own the attribute.
        /// </summary>
        /// <param name="assemblies">The assemblies to scan.</param>
        /// <param name="attribute">The attribute to filter on.</param>
        /// <returns>The assemblies that own the specified attribute, if any.</returns>
        public static Assembly[] FilterByAttribute(Assembly[] assemblies, Type attribute) {
            ArrayList matches = new ArrayList();
            foreach (Assembly asm in assemblies) {
                // For an assembly the inherit argument has no effect; the attribute must be
                // applied at assembly level.
                if (asm.IsDefined(attribute, false)) {
                    matches.Add(asm);
                }
            }
            return (Assembly[])matches.ToArray(typeof(Assembly));
        }

        /// <summary>
        /// Returns the type from the supplied array that owns the spcified attribute.
        /// </summary>
        /// <param name="types">The types to filter through for the attribute.</param>
        /// <param name="attribute">The attribute to filter the types on.</param>
        /// <returns>The types owning the specified attribute derived from the supplied list of types.</returns>
        public static Type[] GetTypesByAttribute(Type[] types, Type attribute) 
        {
            // Null throws; an empty array gives an empty result. Duplicates are removed first, so
            // each type appears at most once.
            if (types == null) {
                throw new ArgumentNullException("types");
            }
            // the types list MUST be unique otherwise the results will be wrong.
            types = (Type[])ListAlgos.Unique(types).ToArray(typeof(Type));
            ArrayList list = new ArrayList();
            foreach (Type t in types) {
                // inherit is false, so an attribute declared only on a base class does not make a
                // derived type match.
                if (t.IsDefined(attribute, false)) {
                    list.Add(t);
                }
            }
            return (Type[])list.ToArray(typeof(Type));        
        }

        /// <summary>
        /// Returns the specified assembly types that own the supplied attribute.
        /// </summary>
        /// <param name="assemblies">The assemblies to filter the types from.</param>
        /// <param name="attribute">The attribute to filter the types on.</param>
        /// <returns>The specified assembly types that own the supplied attribute.</returns>
        public static Type[] GetTypesByAttribute(Assembly[] assemblies, Type attribute) {
            if (assemblies == null) {
                throw new ArgumentNullException("assemblies");
            }
            ArrayList list = new ArrayList();
            // the assemblies list MUST be unique otherwise the results will be wrong.
            assemblies = (Assembly[])ListAlgos.Unique(assemblies).ToArray(typeof(Assembly));
            foreach (Assembly asm in assemblies) {
                // GetTypes loads every type in the assembly. If any type fails to load, it throws
                // ReflectionTypeLoadException, which is not caught here and ends the whole call.
                list.AddRange(GetTypesByAttribute(asm.GetTypes(), attribute));
            }
            return (Type[])list.ToArray(typeof(Type));
        }

        /// <summary>
        /// Filters on an interface requirement, that is, it will only return the specified types that implement the interface.
        /// </summary>
        /// <param name="types">The specified types to filter.</param>
        /// <param name="requiredInterface">The interface type.</param>
        /// <returns>The specified types that implement the interface specified.</returns>
        public static Type[] GetTypesByInterface(Type[] types, Type requiredInterface) {
            if (types == null) {
                throw new ArgumentNullException("types");
            }
            // the types list MUST be unique otherwise the results will be wrong.
            types = (Type[])ListAlgos.Unique(types).ToArray(typeof(Type));
            ArrayList list = new ArrayList();
            foreach (Type t in types) {
                // GetInterfaces includes interfaces inherited from base classes and from other
                // interfaces. Abstract classes, and interfaces that extend requiredInterface,
                // therefore also match.
                Type[] interfaces = t.GetInterfaces();
                foreach (Type inter in interfaces) {
                    // Matching is exact type equality, so IList<int> does not match
                    // typeof(IList<>); a closed generic must be given.
                    if (inter.Equals(requiredInterface)) {
                        list.Add(t);
                        break; // next type
                    }
                }
            }
            return (Type[])list.ToArray(typeof(Type));
        }

        /// <summary>
        /// Filters on an interface requirement, that is, it will only return the specified types that implement the interface.
        /// </summary>
        /// <param name="assemblies">The assemblies to filter.</param>
        /// <param name="requiredInterface">The interface type.</param>
        /// <returns>The assemblies that implement the interface specified.</returns>
        public static Type[] GetTypesByInterface(Assembly[] assemblies, Type requiredInterface) {
            if (assemblies == null) {
                throw new ArgumentNullException("assemblies");
            }
            ArrayList list = new ArrayList();
            // the assemblies list MUST be unique otherwise the results will be wrong.
            assemblies = (Assembly[])ListAlgos.Unique(assemblies).ToArray(typeof(Assembly));
            foreach (Assembly asm in assemblies) {
				// As in the attribute overload, a type-load failure in any one assembly aborts the
				// whole scan.
				list.AddRange(GetTypesByInterface(asm.GetTypes(), requiredInterface));
            }
            return (Type[])list.ToArray(typeof(Type));
        }        
    
    } // class PluginFinder
} // namespace
