/*
 * Compiles a snippet's C# code in memory with QuavaNo's compiler, at language version 8 when the
 * snippet asks for v8 and 6 otherwise, against the given references plus mscorlib. When debug
 * information is wanted, the source is written out first so the compiler can point the debug data
 * at that file. A failed build becomes a CompilationException listing every diagnostic. A
 * successful one returns results that load the assembly only when asked: from the bytes when there
 * is no file, or from the file after the bytes are written to it.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Compiles C# v6 and v8 snippets through QuavaNo's Roslyn compiler.
    /// </summary>
    class RoslynCompiler
    {
        public static ICompilerResults Compile(Snippet snippet, string file, List<string> references)
        {
            string sourcePath = snippet.includeDebugInformation ? CodeDomCompiler.WriteDebugSource(snippet) : null;

            MemoryStream stream = new MemoryStream();
            // A file's assembly is named after the file, as UserAssembliesResolver looks it up.
            string assemblyName = file != null ? Path.GetFileNameWithoutExtension(file) : Path.GetRandomFileName().Replace(".", "");
            QuavaNo.EmitResult result = new QuavaNo.Compiler().Compile(assemblyName, snippet.code, sourcePath,
                snippet.langVersion == LanguageVersion.v8 ? 8 : 6,
                ReferenceManager.CloneWithMscorlibReference(references), snippet.includeDebugInformation, stream);

            if (!result.success)
            {
                List<CompilationError> errors = new List<CompilationError>();
                foreach (var d in result.diagnostics)
                    errors.Add(new CompilationError(d.startLine + 1, d.startCharacter + 1, d.id + ": " + d.message));
                throw new CompilationException(snippet, errors);
            }

            byte[] assembly = stream.ToArray();
            // With no file, the loader keeps the bytes and loads them with Assembly.Load; with a
            // file, the assembly is written first and loaded from that path.
            if (file == null)
                return new CompiledResults(() => Assembly.Load(assembly));
            File.WriteAllBytes(file, assembly);
            return new CompiledResults(() => Assembly.LoadFrom(file));
        }
    }
}
