using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Matrox.PowerDesk.Plugins;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Summary description for PowerDeskPlugins.
	/// </summary>
	public class PowerDeskPlugins
	{
        /** 
         * List of the various plug-ins that will be used by PowerDesk.
         **/
        public static Assembly[] Plugins
        {
            // Each read rescans the directories and reloads the assemblies; nothing is cached
            // here.
            get
            {
                return GetPowerDeskPlugins(PluginsDirectories);
            }
        }

        /** 
         * List of directories to be browsed for plug-ins.
         **/
        public static DirectoryInfo[] PluginsDirectories
        {
            get
            {
                // Only the executable's own directory is listed; GetPowerDeskPlugins scans it
                // together with its subdirectories.
                FileInfo fullPath = new FileInfo(Application.ExecutablePath);
                DirectoryInfo[] directories = {fullPath.Directory};
                return directories;
            }
        }

        // Return the plugins for PowerDesk.
        private static Assembly[] GetPowerDeskPlugins(DirectoryInfo[] directories)
        {
            // Find all dlls
            Assembly[] plg = PluginFinder.Find(directories, true, "*.dll");
            ArrayList assemblies = new ArrayList();

            // If we havent found anything, we are done.
            if (plg.Length > 0)
            {
                // Check if that guy has the proper attribute
                Assembly[] plgs = PluginFinder.FilterByAttribute(plg, typeof(PowerDeskRequiredVersionAttribute));
                
                // The plugporg is registered with the correct attribute.
                if (plgs.Length > 0)
                {
                    // First check if the assembly is really looking
                    // for a specific version of PowerDesk
                    Version asmVersion = Assembly.GetCallingAssembly().GetName().Version;

                    foreach(Assembly asm in plgs)
                    {
                        object[] attributes =
                            asm.GetCustomAttributes(typeof(PowerDeskRequiredVersionAttribute), false);

                        foreach(PowerDeskRequiredVersionAttribute att in attributes)
                        {
                            // the running version must be at least the required one
                            if (asmVersion >= att.Version)
                            {
                                assemblies.Add(asm);
                            }
                        }
                    }
                }
            }
            // Assemblies without the required-version attribute, or with a requirement above the
            // running version, are left out; the result is empty if none qualify.
            return (Assembly[])assemblies.ToArray(typeof(Assembly));        
        }
    }
}
