/*
 * Compiles a snippet with the framework's CodeDom providers, into memory when no file is given or
 * else into that assembly file. With debug information on, the code is first written by
 * WriteDebugSource and compiled from that file; otherwise the code string is compiled directly.
 * All errors are collected and thrown together, and the assembly is handed back lazily.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Compiles C# v4 and VB v4 snippets with the framework's CodeDom providers.
    /// </summary>
    class CodeDomCompiler
    {
        public static ICompilerResults Compile(Snippet snippet, string file, List<string> references)
        {
            var providerOptions = new Dictionary<string, string> { { "CompilerVersion", "v4.0" } };
            CodeDomProvider provider = snippet.lang == Language.CS
                ? (CodeDomProvider)new Microsoft.CSharp.CSharpCodeProvider(providerOptions)
                : new Microsoft.VisualBasic.VBCodeProvider(providerOptions);

            CompilerParameters parameters = new CompilerParameters(references.ToArray());
            parameters.GenerateExecutable = false;
            // In memory only when file is null; a given file becomes the output assembly.
            parameters.GenerateInMemory = file == null;
            if (file != null)
                parameters.OutputAssembly = file;
            parameters.IncludeDebugInformation = snippet.includeDebugInformation;

            CompilerResults results;
            if (snippet.includeDebugInformation)
            {
                // Compiling from the written file, e.g. Command3.cs, ties the debug information to
                // a source file on disk.
                results = provider.CompileAssemblyFromFile(parameters, WriteDebugSource(snippet));
            }
            else
            {
                results = provider.CompileAssemblyFromSource(parameters, snippet.code);
            }

            List<CompilationError> errors = new List<CompilationError>();
            foreach (CompilerError e in results.Errors)
            {
                // Warnings are dropped, so a compile with only warnings returns normally.
                if (!e.IsWarning)
                    errors.Add(new CompilationError(e.Line, e.Column, e.ErrorNumber + ": " + e.ErrorText));
            }
            if (errors.Count > 0)
                throw new CompilationException(snippet, errors);

            // The assembly is read from results only when GetAssembly is first called.
            return new CompiledResults(() => results.CompiledAssembly);
        }

        /// <summary>
        /// Writes the snippet's code to its own file in the debug directory, e.g. "Command3.cs",
        /// from which a debugger shows the source, and returns that file.
        /// </summary>
        public static string WriteDebugSource(Snippet snippet)
        {
            string source = Path.Combine(Compiler.CreateTempDebugDirectory(),
                snippet.type.ToString() + snippet.id + (snippet.lang == Language.CS ? ".cs" : ".vb"));
            File.WriteAllText(source, snippet.code);
            return source;
        }
    }
}
