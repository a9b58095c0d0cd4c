/*
 * Loads the version-specific builds of four satellite assemblies when the runtime cannot find
 * them. The constructor hooks AppDomain.AssemblyResolve, and Close unhooks it. OnResolve matches
 * the requested name by prefix and loads the file named with the base name plus the Visual Studio
 * version string.
 */
using System;
using System.Reflection;

namespace MideDex.VisualCommander
{
    class SatelliteAssembliesResolver
    {
        private VSVersion vsVersion;

        public SatelliteAssembliesResolver(VSVersion vsVersion_)
        {
            vsVersion = vsVersion_;
            AppDomain.CurrentDomain.AssemblyResolve += OnResolve;
        }

        public void Close()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= OnResolve;
        }

        public static string ResolveVisualCommanderExt(VSVersion vsVersion)
        {
            return Resolve("VisualCommanderExt", vsVersion);
        }

        private Assembly OnResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // The trailing comma matches the simple name at the start of a full assembly name,
                // so a longer name that shares the prefix does not match.
                if (args.Name.StartsWith("VisualCommanderExt,", StringComparison.CurrentCultureIgnoreCase))
                {
                    return Assembly.LoadFrom(ResolveVisualCommanderExt(vsVersion));
                }
                else if (args.Name.StartsWith("VisualCommanderSearchMonitor,", StringComparison.CurrentCultureIgnoreCase))
                {
                    return Assembly.LoadFrom(Resolve("VisualCommanderSearchMonitor", vsVersion));
                }
                else if (args.Name.StartsWith("FenreRixRoslynWorkspace,", StringComparison.CurrentCultureIgnoreCase))
                {
                    return Assembly.LoadFrom(Resolve("FenreRixRoslynWorkspace", vsVersion));
                }
                else if (args.Name.StartsWith("QuavaNo,", StringComparison.CurrentCultureIgnoreCase))
                {
                    return Assembly.LoadFrom(Resolve("QuavaNo", vsVersion));
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            // Returning null for any other name, or after a load failure, leaves the request to
            // other resolve handlers or the normal failure.
            return null;
        }

        private static string Resolve(string name, VSVersion vsVersion)
        {
            // Example: for a version string V, the file is VisualCommanderExt followed by V and
            // .dll, combined with the path from Utils.ExecutingAssemblyLocation().
            return System.IO.Path.Combine(Utils.ExecutingAssemblyLocation(), name + vsVersion.GetVersion() + ".dll");
        }
    }
}
