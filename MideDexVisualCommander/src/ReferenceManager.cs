using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Builds the list of assembly files a snippet compiles against: the default references the
    /// templates need, then the snippet's own, then the common code assemblies.
    /// </summary>
    class ReferenceManager
    {
        static readonly string[] defaultFrameworkReferences = {
            "System", "System.Windows.Forms", "PresentationCore", "PresentationFramework", "WindowsBase"
        };

        VSVersion vsVersion;
        List<string> defaultReferences;

        public ReferenceManager(VSVersion vsVersion_)
        {
            vsVersion = vsVersion_;
        }

        public List<string> GetAllReferences(List<string> snippetReferences, List<string> commonCodeAssemblies)
        {
            List<string> all = new List<string>(GetDefaultReferences());
            foreach (string r in snippetReferences)
            {
                string path = Path.IsPathRooted(r) ? r : ResolveName(r);
                // A name that can't be found is passed on as given, for the compiler to report.
                Add(all, path ?? r);
            }
            foreach (string a in commonCodeAssemblies)
                Add(all, a);
            return all;
        }

        public static List<string> CloneWithMscorlibReference(List<string> references)
        {
            List<string> res = new List<string>(references);
            Add(res, typeof(object).Assembly.Location);
            return res;
        }

        /// <summary>
        /// Framework assemblies that aren't on this machine (WPF under Mono) are left out, so
        /// snippets that don't use them still compile.
        /// </summary>
        List<string> GetDefaultReferences()
        {
            if (defaultReferences != null)
                return defaultReferences;

            defaultReferences = new List<string>();
            foreach (string name in defaultFrameworkReferences)
            {
                string path = ResolveName(name);
                if (path != null)
                    Add(defaultReferences, path);
            }
            Add(defaultReferences, typeof(EnvDTE.DTE).Assembly.Location);
            Add(defaultReferences, typeof(EnvDTE80.DTE2).Assembly.Location);
            // Package's own assembly and those of its base types and interfaces, which a class
            // naming Package compiles against; mscorlib the compilers add themselves.
            Type package = typeof(Microsoft.VisualStudio.Shell.Package);
            List<Type> types = new List<Type>(package.GetInterfaces());
            for (Type t = package; t != null; t = t.BaseType)
                types.Add(t);
            foreach (Type t in types)
            {
                if (t.Assembly != typeof(object).Assembly)
                    Add(defaultReferences, t.Assembly.Location);
            }
            Add(defaultReferences, SatelliteAssembliesResolver.ResolveVisualCommanderExt(vsVersion));
            return defaultReferences;
        }

        /// <summary>
        /// The file of a named assembly: beside the framework's own assemblies (or in their WPF
        /// folder), else in the global assembly cache; null when it is found in neither.
        /// </summary>
        static string ResolveName(string name)
        {
            string file = name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? name : name + ".dll";
            string frameworkDirectory = RuntimeEnvironment.GetRuntimeDirectory();
            foreach (string directory in new[] { frameworkDirectory, Path.Combine(frameworkDirectory, "WPF") })
            {
                if (File.Exists(Path.Combine(directory, file)))
                    return Path.Combine(directory, file);
            }
            try
            {
                return GAC.QueryAssemblyInfo(Path.GetFileNameWithoutExtension(file));
            }
            catch (DllNotFoundException)
            {
                // No assembly cache API here (fusion.dll is Windows only).
                return null;
            }
        }

        static void Add(List<string> list, string path)
        {
            if (!list.Contains(path, StringComparer.OrdinalIgnoreCase))
                list.Add(path);
        }
    }
}
