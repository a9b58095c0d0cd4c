using System;
using System.Collections.Generic;
using System.IO;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Compiles the common code modules, in list order, each into an assembly file of its own that
    /// the later modules and all commands and extensions compile against.
    /// </summary>
    class CommonCodeManager
    {
        ReferenceManager referenceManager;
        List<Snippet> modules;
        // Files of the first compiledFiles.Count modules, compiled since the last Update.
        List<string> compiledFiles;
        string directory;

        public CommonCodeManager(ReferenceManager referenceManager_)
        {
            referenceManager = referenceManager_;
            modules = new List<Snippet>();
            compiledFiles = new List<string>();
        }

        /// <summary>
        /// Takes the current modules; they are compiled again when next asked for.
        /// </summary>
        public void Update(List<Snippet> commonCode)
        {
            modules = new List<Snippet>();
            foreach (Snippet s in commonCode)
                modules.Add(s.Clone());
            compiledFiles = new List<string>();
        }

        /// <summary>
        /// A module that fails throws CompilationException naming that module.
        /// </summary>
        public List<string> GetAssemblies()
        {
            return CompileModules(modules.Count);
        }

        /// <summary>
        /// The assemblies module id compiles against: those of the modules before it.
        /// </summary>
        public List<string> GetReferencedAssemblies(uint id)
        {
            int index = modules.FindIndex(m => m.id == id);
            return CompileModules(index >= 0 ? index : modules.Count);
        }

        public void Close()
        {
            try
            {
                if (directory != null)
                    Directory.Delete(directory, true);
            }
            catch (Exception)
            {
                // Files still loaded can't be deleted.
            }
        }

        public static List<string> GetAllReferences(Snippet s, List<string> commonCodeAssemblies)
        {
            List<string> all = new List<string>(s.referencedAssemblies);
            all.AddRange(commonCodeAssemblies);
            return all;
        }

        List<string> CompileModules(int count)
        {
            while (compiledFiles.Count < count)
            {
                Snippet module = modules[compiledFiles.Count];
                // A new file each time: an earlier one may still be loaded. Its assembly is named
                // after the file, as UserAssembliesResolver looks it up.
                string file = Path.Combine(GetDirectory(), "CommonCode" + module.id + "_" + Guid.NewGuid().ToString("N") + ".dll");
                Compiler.CompileAssembly(module, file, referenceManager.GetAllReferences(module.referencedAssemblies, compiledFiles));
                compiledFiles.Add(file);
            }
            return compiledFiles.GetRange(0, count);
        }

        string GetDirectory()
        {
            if (directory == null)
            {
                directory = Path.Combine(Path.GetTempPath(), "VisualCommanderCommonCode", Guid.NewGuid().ToString("N"));
                Storage.CreateDirectory(directory);
            }
            return directory;
        }
    }
}
