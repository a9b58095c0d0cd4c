using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace QuavaNo
{
    public class Compiler
    {
        public Compiler()
        {
        }

        /// <summary>
        /// Compiles C# source into an assembly of the given name, at the given language version (6, 8, ...) against the reference files
        /// into a dll written to peStream. With debug, the code is compiled unoptimized with an
        /// embedded PDB whose document is sourcePath, so a debugger can show it. Diagnostics hold the
        /// errors only, with zero-based lines and characters.
        /// </summary>
        public EmitResult Compile(string assemblyName, string code, string sourcePath, int languageVersion, List<string> references, bool debug, Stream peStream)
        {
            LanguageVersion version;
            LanguageVersionFacts.TryParse(languageVersion.ToString(), out version);
            SyntaxTree tree = CSharpSyntaxTree.ParseText(SourceText.From(code, Encoding.UTF8), new CSharpParseOptions(version), sourcePath ?? "");
            List<MetadataReference> metadataReferences = new List<MetadataReference>();
            foreach (string r in references)
                metadataReferences.Add(MetadataReference.CreateFromFile(r));
            CSharpCompilation compilation = CSharpCompilation.Create(
                assemblyName, new[] { tree }, metadataReferences,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                    optimizationLevel: debug ? OptimizationLevel.Debug : OptimizationLevel.Release));
            EmitOptions emitOptions = debug ? new EmitOptions(debugInformationFormat: DebugInformationFormat.Embedded) : null;
            var result = compilation.Emit(peStream, options: emitOptions);

            EmitResult res = new EmitResult();
            res.success = result.Success;
            res.diagnostics = new List<EmitResult.Diagnostic>();
            foreach (var d in result.Diagnostics)
            {
                if (d.Severity != DiagnosticSeverity.Error)
                    continue;
                FileLinePositionSpan span = d.Location.GetLineSpan();
                res.diagnostics.Add(new EmitResult.Diagnostic {
                    id = d.Id,
                    message = d.GetMessage(),
                    startLine = span.StartLinePosition.Line,
                    startCharacter = span.StartLinePosition.Character,
                    endLine = span.EndLinePosition.Line,
                    endCharacter = span.EndLinePosition.Character
                });
            }
            return res;
        }
    }

    public struct EmitResult
    {
        /// <summary>
        /// Inside EmitResult, Diagnostic means the nested struct below, not
        /// Microsoft.CodeAnalysis.Diagnostic. A default EmitResult leaves this list null.
        /// </summary>
        public List<Diagnostic> diagnostics;
        public bool success;

        public struct Diagnostic
        {
            public string id;
            public string message;
            /// <summary>
            /// Start and end are each given as a line plus a character within that line.
            /// </summary>
            public int startLine;
            public int startCharacter;
            public int endLine;
            public int endCharacter;
        }
    }
}
