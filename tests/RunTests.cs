/*
 * Compiles common code modules to assembly files, then checks that a command compiled against them
 * runs and that a broken module is reported by name. CommonCodeManager takes the module snippets
 * through Update, yields file paths from GetAssemblies and deletes those files in Close. A
 * UserAssembliesResolver holds a command's references while its code runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MideDex.VisualCommander;
using Xunit;

namespace VisualCommander.Tests
{
    public class RunTests
    {
        static Snippet Module(uint id, string name, string code)
        {
            return new Snippet { id = id, name = name, code = code, type = SnippetType.CommonCode };
        }

        /// <summary>
        /// Second calls First and the command's Text calls Second, so "hellohello" shows that both
        /// modules are reached through the chain.
        /// </summary>
        const string First = "public class First { public static string Hello() { return \"hello\"; } }";
        const string Second = "public class Second { public static string Twice() { return First.Hello() + First.Hello(); } }";
        const string Command = "public class C : VisualCommanderExt.ICommand {\n" +
            "    public void Run(EnvDTE80.DTE2 DTE, Microsoft.VisualStudio.Shell.Package package) { }\n" +
            "    public string Text() { return Second.Twice(); }\n}\n";

        [Fact]
        public void CommandsUseCommonCodeModules()
        {
            CommonCodeManager manager = new CommonCodeManager(CompilerTests.References);
            manager.Update(new List<Snippet> { Module(1, "first", First), Module(2, "second", Second) });
            // The broken-module test gets the same single entry, so this count does not depend on
            // the modules compiling.
            Assert.Single(manager.GetReferencedAssemblies(2));
            List<string> assemblies = manager.GetAssemblies();
            Assert.Equal(2, assemblies.Count);
            // Every module becomes a file on disk, and Close deletes these files again.
            Assert.All(assemblies, a => Assert.True(File.Exists(a)));

            Snippet command = CompilerTests.NewSnippet(Language.CS, LanguageVersion.v6, Command);
            Assembly a = CompilerTests.CompileInMemory(command, assemblies);
            // While a command runs, its references are in the resolver, which loads the modules.
            UserAssembliesResolver resolver = new UserAssembliesResolver();
            resolver.AddRange(CommonCodeManager.GetAllReferences(command, assemblies));
            object c = System.Activator.CreateInstance(a.GetType("C"));
            Assert.Equal("hellohello", c.GetType().GetMethod("Text").Invoke(c, null));
            // The resolver is closed before the manager deletes the files it serves.
            resolver.Close();

            manager.Close();
            Assert.All(assemblies, f => Assert.False(File.Exists(f)));
        }

        [Fact]
        public void ABrokenModuleIsNamedAndAnUpdateRecompiles()
        {
            CommonCodeManager manager = new CommonCodeManager(CompilerTests.References);
            // Update does not throw for the broken module; its compile error surfaces only when
            // GetAssemblies builds the files.
            manager.Update(new List<Snippet> { Module(1, "first", First), Module(2, "broken", "public class Broken { Missing m; }") });
            Assert.Single(manager.GetReferencedAssemblies(2));
            CompilationException e = Assert.Throws<CompilationException>(() => manager.GetAssemblies());
            // The exception carries the failing snippet, so the module's name can be reported.
            Assert.Equal("broken", e.snippet.name);

            // A new Update with a working module replaces the broken one, and the next
            // GetAssemblies compiles both again.
            manager.Update(new List<Snippet> { Module(1, "first", First), Module(2, "second", Second) });
            Assert.Equal(2, manager.GetAssemblies().Count);
            manager.Close();
        }
    }
}
