/*
 * Checks that a Model survives saving and loading, picks the lowest free id and caps imports by
 * edition, and that file timestamps, bundled examples and global settings behave. Snippets are
 * written to unique temp files through Storage and read back as Snippets collections, while Model
 * raises Update as it changes. The import test must run its free-edition checks before it raises
 * the process-wide edition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MideDex.VisualCommander;
using Xunit;

namespace VisualCommander.Tests
{
    public class StorageTests
    {
        static string TempFile(string extension = ".vcmd")
        {
            // A fresh GUID in the name keeps tests from sharing a file.
            return Path.Combine(Path.GetTempPath(), "VCmdTest" + Guid.NewGuid().ToString("N") + extension);
        }

        static Snippet Command(uint id, string name)
        {
            return new Snippet { id = id, name = name, code = "code " + name, type = SnippetType.Command };
        }

        static List<string> Names(List<Snippet> l)
        {
            return l.Select(s => s.name).ToList();
        }

        [Fact]
        public void ModelRoundTripsThroughStorage()
        {
            Model model = new Model();
            int updates = 0;
            // Four adds, the sort and the reorder account for the 6 updates counted below.
            model.Update += () => updates++;
            // Ids are handed out in adding order, so b&eta gets 1, gamma 2 and alpha 3.
            model.AddSnippet(Command(model.GetNewCommandID(), "b&eta"));
            model.AddSnippet(Command(model.GetNewCommandID(), "gamma"));
            model.AddSnippet(Command(model.GetNewCommandID(), "alpha"));
            Snippet ext = new Snippet { id = model.GetNewExtensionID(), name = "ext", type = SnippetType.Extension, lang = Language.VB, enabled = false };
            ext.referencedAssemblies.Add("System.Core");
            model.AddSnippet(ext);
            // Sorting by name puts alpha first.
            model.SortCommands();
            Assert.Equal(new[] { "alpha", "b&eta", "gamma" }, Names(model.GetCommands()));
            // The command at position 0 moves to position 2, so alpha ends up last.
            model.ReorderCommands(0, 2);
            Assert.Equal(new[] { "b&eta", "gamma", "alpha" }, Names(model.GetCommands()));
            Assert.Equal(6, updates);

            string file = TempFile();
            Storage.SaveToFile(model.GetAllSnippets(), file);
            Snippets loaded = Storage.LoadFromFile(file);

            // Order and ids survive the round trip, so the ids read 1, 2, 3 even though alpha
            // moved last.
            Assert.Equal(new[] { "b&eta", "gamma", "alpha" }, Names(loaded.GetCommands()));
            Assert.Equal(new uint[] { 1, 2, 3 }, loaded.GetCommands().Select(s => s.id));
            Snippet e = loaded.GetExtensions().Single();
            Assert.Equal(Language.VB, e.lang);
            Assert.False(e.enabled);
            Assert.Equal(new[] { "System.Core" }, e.referencedAssemblies);
            // The loaded set has a VB macro named "Temporary macro", although the model never
            // added one.
            Assert.Equal("Temporary macro", loaded.GetMacro().name);
            Assert.Equal(Language.VB, loaded.GetMacro().lang);
        }

        [Fact]
        public void NewIDIsTheLowestFreeOne()
        {
            Model model = new Model();
            foreach (uint id in new uint[] { 1, 2, 4 })
                model.AddSnippet(Command(id, "c" + id));
            // With 1, 2 and 4 taken, 3 is the lowest gap. Once 3 is filled the next id is 5, and
            // deleting 1 makes 1 free again.
            Assert.Equal(3u, model.GetNewCommandID());
            model.AddSnippet(Command(3, "c3"));
            Assert.Equal(5u, model.GetNewCommandID());
            model.DeleteCommand(1);
            Assert.Equal(1u, model.GetNewCommandID());
        }

        /// <summary>
        /// The edition is process-wide and can only be raised, so both editions are checked here,
        /// the free one first.
        /// </summary>
        [Fact]
        public void ImportKeepsWithinTheEditionsLimits()
        {
            Snippets external = new Snippets();
            // Twelve commands, seven extensions and one common code module go beyond the free
            // edition's limits, which the asserts below show as 10, 5 and 0.
            for (uint i = 1; i <= 12; i++)
                external.GetCommands().Add(Command(i, "imported" + i));
            for (uint i = 1; i <= 7; i++)
                external.GetExtensions().Add(new Snippet { id = i, name = "ext" + i, type = SnippetType.Extension });
            external.GetCommonCode().Add(new Snippet { id = 9, name = "common", type = SnippetType.CommonCode });
            string file = TempFile();
            Storage.Export(external, file);

            Model model = new Model();
            model.AddSnippet(Command(1, "own"));
            // The own command counts toward the cap, so one own command plus nine imported ones
            // make 10.
            model.Import(Storage.Import(file));
            if (!Limits.IsProfessionalEdition())
            {
                Assert.Equal(10, model.GetCommands().Count);
                Assert.Equal(5, model.GetExtensions().Count);
                Assert.Empty(model.GetCommonCode());
                // The list wasn't empty, so imported commands take new ids after the own one.
                Assert.Equal(Enumerable.Range(1, 10).Select(i => (uint)i), model.GetCommands().Select(s => s.id));
            }

            Limits.SetProfessionalEdition();
            Model empty = new Model();
            empty.Import(Storage.Import(file));
            Assert.Equal(12, empty.GetCommands().Count);
            // No cap applies in the professional edition, so all 12 commands and 7 extensions
            // arrive.
            Assert.Equal(7, empty.GetExtensions().Count);
            // Into an empty list commands keep their ids; common code gets a new one.
            Assert.Equal(12u, empty.GetCommands().Last().id);
            Assert.Equal(1u, empty.GetCommonCode().Single().id);
        }

        [Fact]
        public void LastWriteTrackerSeesAnotherWrite()
        {
            string file = TempFile();
            File.WriteAllText(file, "first");
            LastWriteTracker tracker = new LastWriteTracker(file);
            Assert.False(tracker.IsChanged());
            // Moving the time a minute ahead, rather than writing again, gives a difference that
            // does not depend on how finely the file system records times.
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
            Assert.True(tracker.IsChanged());
            // Update takes the file's current time as the new baseline.
            tracker.Update();
            Assert.False(tracker.IsChanged());
        }

        [Fact]
        public void ExamplesLoadAndCompile()
        {
            Snippets examples = Storage.LoadExamples();
            // The bundled examples hold two or three commands, one extension and at least one VB
            // command, and every command and extension among them is compiled in memory.
            Assert.InRange(examples.GetCommands().Count, 2, 3);
            Assert.Single(examples.GetExtensions());
            Assert.Contains(examples.GetCommands(), s => s.lang == Language.VB);
            foreach (Snippet s in examples.GetCommands().Concat(examples.GetExtensions()))
                CompilerTests.CompileInMemory(s);
        }

        [Fact]
        public void GlobalSettingsRoundTrip()
        {
            Model model = new Model();
            model.SetGlobalSettings(new GlobalSettings { defaultLang = Language.VB, defaultLangVersion = LanguageVersion.v4 });
            Storage.SaveGlobalSettings(model);
            Model loaded = new Model();
            // LoadGlobalSettings returns true and fills a second, fresh model with the saved
            // default language.
            Assert.True(Storage.LoadGlobalSettings(loaded));
            Assert.Equal(Language.VB, loaded.GetGlobalSettings().defaultLang);
        }
    }
}
