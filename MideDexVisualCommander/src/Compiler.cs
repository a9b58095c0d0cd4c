using System.Collections.Generic;
using System.IO;

namespace MideDex.VisualCommander
{
    class Compiler
    {
        // Compiles code to the generated assembly in memory
        public static ICompilerResults CompileInMemory(Snippet snippet, List<string> references)
        {
            return Compile(snippet, null /*don't make assembly*/, references);
        }

        // Compiles code to the specified assembly
        public static ICompilerResults CompileAssembly(Snippet snippet, string file, List<string> references)
        {
            return Compile(snippet, file, references);
        }

        // Creates a temporary debug directory
        public static string CreateTempDebugDirectory()
        {
            // The folder name is fixed, so every call returns the same directory under the user's
            // temp path.
            string directory = Path.Combine(Path.GetTempPath(), "VisualCommanderDebug");
            Storage.CreateDirectory(directory);
            return directory;
        }

        // Compiles
        static ICompilerResults Compile(Snippet snippet, string file, List<string> references)
        {
            // Only v4 snippets go through CodeDom; every other language version is compiled by
            // Roslyn.
            if (snippet.langVersion == LanguageVersion.v4)
                return CodeDomCompiler.Compile(snippet, file, references);

            // "file" might be null here, then the assembly is generated in memory
            return RoslynCompiler.Compile(snippet, file, references);
        }
    }
}
