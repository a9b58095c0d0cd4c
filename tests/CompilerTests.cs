/*
 * Compiles C# v4, v6 and v8 and VB v4 snippets end to end and checks the assemblies, errors and
 * files that result. Each test builds a Snippet, resolves its references through one shared
 * ReferenceManager and compiles it in memory or to a file. The last test calls QuavaNo directly to
 * pin down its zero-based positions, on which the one-based conversion in RoslynCompiler rests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MideDex.VisualCommander;
using Xunit;

namespace VisualCommander.Tests
{
    public class CompilerTests
    {
        /// <summary>
        /// Major version 17 passes every VSVersion check. The default references are cached in this
        /// one instance on the first GetAllReferences call, so all tests reuse them.
        /// </summary>
        internal static readonly ReferenceManager References = new ReferenceManager(new VSVersion("17.0", "Microsoft Visual Studio"));

        internal static Snippet NewSnippet(Language lang, string langVersion, string code, SnippetType type = SnippetType.Command)
        {
            return new Snippet { id = 1, name = "Test snippet", lang = lang, langVersion = langVersion, code = code, type = type };
        }

        internal static Assembly CompileInMemory(Snippet s, List<string> commonCode = null)
        {
            // A null commonCode becomes an empty list, because GetAllReferences walks that list
            // with foreach.
            return Compiler.CompileInMemory(s, References.GetAllReferences(s.referencedAssemblies, commonCode ?? new List<string>())).GetAssembly();
        }

        static bool Implements<T>(Assembly a)
        {
            // True when any type in the assembly implements T; this is how a template is shown to
            // compile into its interface.
            return a.GetTypes().Any(t => t.GetInterfaces().Contains(typeof(T)));
        }

        [Theory]
        [InlineData(Language.CS)]
        [InlineData(Language.VB)]
        public void TemplatesCompileIntoTheirInterfaces(Language lang)
        {
            Assert.True(Implements<VisualCommanderExt.ICommand>(CompileInMemory(
                NewSnippet(lang, LanguageVersion.v4, DefaultTemplates.GetTemplate(lang, SnippetType.Command)))));
            Assert.True(Implements<VisualCommanderExt.IExtension>(CompileInMemory(
                NewSnippet(lang, LanguageVersion.v4, DefaultTemplates.GetTemplate(lang, SnippetType.Extension), SnippetType.Extension))));
            // A common-code template is checked only for compiling, with no interface expected of
            // it.
            Assert.NotNull(CompileInMemory(
                NewSnippet(lang, LanguageVersion.v4, DefaultTemplates.GetTemplate(lang, SnippetType.CommonCode), SnippetType.CommonCode)));
        }

        /// <summary>
        /// Expression-bodied members, interpolated strings and nameof are C# 6 features, so CS6
        /// compiles at v6, while the switch expression in CS8 needs C# 8.
        /// </summary>
        const string CS6 = "public class C : VisualCommanderExt.ICommand {\n" +
            "    public void Run(EnvDTE80.DTE2 DTE, Microsoft.VisualStudio.Shell.Package package) { }\n" +
            "    public string Name => $\"{nameof(C)}\";\n}\n";
        const string CS8 = "public class C {\n    public static string F(int i) => i switch { 1 => \"one\", _ => \"other\" };\n}\n";

        [Fact]
        public void RoslynCompilesAtTheSnippetsLanguageVersion()
        {
            Assert.True(Implements<VisualCommanderExt.ICommand>(CompileInMemory(NewSnippet(Language.CS, LanguageVersion.v6, CS6))));
            Assembly a = CompileInMemory(NewSnippet(Language.CS, LanguageVersion.v8, CS8));
            // F(1) takes the 1 arm of the switch expression and returns "one".
            Assert.Equal("one", a.GetType("C").GetMethod("F").Invoke(null, new object[] { 1 }));
            // A C# 8 feature is an error at v6.
            Assert.Throws<CompilationException>(() => CompileInMemory(NewSnippet(Language.CS, LanguageVersion.v6, CS8)));
        }

        [Theory]
        [InlineData(Language.CS, LanguageVersion.v4, "public class C\n{\n    void F() { int x = \"s\"; }\n}\n", 3, 24)]
        [InlineData(Language.CS, LanguageVersion.v6, "public class C\n{\n    void F() { int x = \"s\"; }\n}\n", 3, 24)]
        [InlineData(Language.VB, LanguageVersion.v4, "Public Class C\n    Sub F()\n        Dim s = UCase(\"needs no Imports\")\n        Dim x As Foo\n    End Sub\nEnd Class\n", 4, 18)]
        public void ErrorsCarryLineAndColumn(Language lang, string langVersion, string code, int line, int column)
        {
            Snippet s = NewSnippet(lang, langVersion, code);
            CompilationException e = Assert.Throws<CompilationException>(() => CompileInMemory(s));
            Assert.Same(s, e.snippet);
            // Exactly one error and one line of text are expected, so the VB UCase call has to
            // compile without an Imports; otherwise it would add a second error.
            Assert.Equal(1, e.errors.GetCount());
            Assert.Equal(line, e.errors.GetError(0).GetLine());
            Assert.Equal(column, e.errors.GetError(0).GetColumn());
            Assert.Single(e.errors.AsString().Split('\n'));
        }

        [Fact]
        public void WarningsDoNotThrow()
        {
            CompileInMemory(NewSnippet(Language.CS, LanguageVersion.v4, "public class C { void F() { int unused; } }"));
            CompileInMemory(NewSnippet(Language.CS, LanguageVersion.v6, "public class C { void F() { int unused; } }"));
        }

        [Theory]
        [InlineData(LanguageVersion.v4)]
        [InlineData(LanguageVersion.v8)]
        public void CompileAssemblyWritesTheFile(string langVersion)
        {
            Snippet s = NewSnippet(Language.CS, langVersion, "public class Written { }");
            s.includeDebugInformation = true;
            string file = Path.Combine(Path.GetTempPath(), "VCmdTest" + langVersion + System.Guid.NewGuid().ToString("N") + ".dll");
            Compiler.CompileAssembly(s, file, References.GetAllReferences(s.referencedAssemblies, new List<string>()));
            // The assembly name must equal the file's base name at both language versions, because
            // loading by that name depends on it.
            Assert.Equal(Path.GetFileNameWithoutExtension(file), AssemblyName.GetAssemblyName(file).Name);
            // The debugger reads the source from the debug directory.
            Assert.Equal(s.code, File.ReadAllText(Path.Combine(Compiler.CreateTempDebugDirectory(), "Command1.cs")));
        }

        [Fact]
        public void QuavaNoReportsErrorsZeroBased()
        {
            // Referencing only mscorlib is enough for class A. In the second source B is
            // undeclared, so that compile fails with CS0246.
            var refs = new List<string> { typeof(object).Assembly.Location };
            var ok = new QuavaNo.Compiler().Compile("Ok", "public class A { }", null, 6, refs, false, new MemoryStream());
            Assert.True(ok.success);
            Assert.Empty(ok.diagnostics);
            var output = new MemoryStream();
            var failed = new QuavaNo.Compiler().Compile("Failed", "public class A\n{\n  B b;\n}", null, 6, refs, false, output);
            Assert.False(failed.success);
            Assert.Equal("CS0246", failed.diagnostics.Single().id);
            // "  B b;" is the third line and B is two characters in, so QuavaNo reports 2 and 2,
            // one less than the one-based values users see.
            Assert.Equal(2, failed.diagnostics.Single().startLine);
            Assert.Equal(2, failed.diagnostics.Single().startCharacter);
        }
    }
}
