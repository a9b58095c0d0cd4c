/*
 * Tests macro recording. MacroRecorder turns typed characters and command names into C# or VB
 * steps. CommandListener hooks DTE command events and puts a command filter on the active text
 * view. SearchMonitor and SearchListener react to search status values that FindManagerDataSource
 * sends to its advised sinks. The DTE, its events, the text view and the next command target are
 * Moq mocks; events are raised by hand and values are set directly on
 * FindManagerDataSource.Current.
 */
using System;
using System.Collections.Generic;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editor.Implementation.Find;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using MideDex.VisualCommander;
using Moq;
using Xunit;
using Language = MideDex.VisualCommander.Language;

namespace VisualCommander.Tests
{
    public class MacroTests
    {
        // Group GUIDs as the IDE passes them to BeforeExecute: upper case, with braces.
        const string Std97 = "{5EFC7975-14BC-11CF-9B2B-00AA00573819}";
        const string Std2K = "{1496A755-94DE-11D0-8C3F-00C04FC2AAE2}";
        /// <summary>
        /// FindAll's id in the Std97 group. IsFindAll handles it, and the supported-command list
        /// does not contain it.
        /// </summary>
        const int FindAll = 294;

        [Fact]
        public void RecorderGivesTheStepsInBothLanguages()
        {
            MacroRecorder recorder = new MacroRecorder();
            recorder.Start();
            recorder.OnTypedChar('a');
            recorder.OnTypedChar('"');
            recorder.OnCommand("Edit.LineDown");
            recorder.OnTypedChar('c');
            recorder.Stop();

            // Typed characters in a row make one Text step, and a command ends the run, so there
            // are three steps. C# writes verbatim strings and VB plain ones, and both double the
            // typed quote: a followed by " becomes @"a""" in C# and "a""" in VB.
            Assert.Equal(new[] {
                "(DTE.ActiveDocument.Selection as EnvDTE.TextSelection).Text = @\"a\"\"\";",
                "DTE.ExecuteCommand(@\"Edit.LineDown\");",
                "(DTE.ActiveDocument.Selection as EnvDTE.TextSelection).Text = @\"c\";" }, recorder.GetMacroCommands(Language.CS));
            Assert.Equal(new[] {
                "DTE.ActiveDocument.Selection.Text = \"a\"\"\"",
                "DTE.ExecuteCommand(\"Edit.LineDown\")",
                "DTE.ActiveDocument.Selection.Text = \"c\"" }, recorder.GetMacroCommands(Language.VB));

            // A new recording starts empty.
            recorder.Start();
            recorder.Stop();
            // Start clears the steps of the previous recording.
            Assert.Empty(recorder.GetMacroCommands(Language.CS));
        }

        [Theory]
        [InlineData(Language.CS)]
        [InlineData(Language.VB)]
        public void RecordedMacroCompilesAsACommand(Language lang)
        {
            MacroRecorder recorder = new MacroRecorder();
            recorder.Start();
            recorder.OnTypedChar('x');
            recorder.OnCommand("Edit.LineDown");
            recorder.Stop();
            string code = DefaultTemplates.InstantiateMacro(lang, recorder.GetMacroCommands(lang));
            Assert.Contains("Edit.LineDown", code);
            // The steps are placed in the command template and compiled, which shows that the code
            // generated in each language is valid.
            Assert.NotNull(CompilerTests.CompileInMemory(CompilerTests.NewSnippet(lang, LanguageVersion.v4, code)));
        }

        [Fact]
        public void SupportedCommandsAreLookedUpInTheirOwnGroup()
        {
            int home = (int)VSConstants.VSStd2KCmdID.HOME;
            Assert.True(SupportedMacroCommands.IsSupported(Std2K, home));
            // The same HOME id under another group GUID must not match, because lookup uses the
            // group and the id together.
            Assert.False(SupportedMacroCommands.IsSupported(VSConstants.CMDSETID.StandardCommandSet2010_string, home));
            Assert.True(SupportedMacroCommands.IsFindAll(Std97, FindAll));
            Assert.False(SupportedMacroCommands.IsSupported(Std97, FindAll));
        }

        /// <summary>
        /// Builds a DTE whose Events give back the given command and window event mocks for any
        /// arguments, whose Find reports fixed search settings, and whose Commands map Undo and
        /// BACKTAB to the names Edit.Undo and Edit.TabLeft that recorded steps use.
        /// </summary>
        static Mock<DTE2> MockDte(Mock<CommandEvents> commandEvents, Mock<WindowEvents> windowEvents)
        {
            var dte = new Mock<DTE2>();
            var events = new Mock<Events>();
            events.Setup(e => e.get_CommandEvents(It.IsAny<string>(), It.IsAny<int>())).Returns(commandEvents.Object);
            events.Setup(e => e.get_WindowEvents(It.IsAny<Window>())).Returns(windowEvents.Object);
            dte.Setup(d => d.Events).Returns(events.Object);
            var find = new Mock<Find>();
            find.Setup(f => f.FindWhat).Returns("needle");
            find.Setup(f => f.FilesOfType).Returns("*.cs");
            find.Setup(f => f.ReplaceWith).Returns("");
            find.Setup(f => f.SearchPath).Returns("Entire Solution");
            dte.Setup(d => d.Find).Returns(find.Object);
            dte.Setup(d => d.Commands.Item(Std97, (int)VSConstants.VSStd97CmdID.Undo)).Returns(Mock.Of<Command>(c => c.Name == "Edit.Undo"));
            dte.Setup(d => d.Commands.Item(Std2K, (int)VSConstants.VSStd2KCmdID.BACKTAB)).Returns(Mock.Of<Command>(c => c.Name == "Edit.TabLeft"));
            return dte;
        }

        [Fact]
        public void CommandListenerRecordsSupportedCommandsAndSearches()
        {
            var commandEvents = new Mock<CommandEvents>();
            var windowEvents = new Mock<WindowEvents>();
            var dte = MockDte(commandEvents, windowEvents);
            var interop = new Mock<VlasovStudio.VSInterop.IVSInterop>();
            var view = new Mock<IVsTextView>();
            var nextTarget = new Mock<IOleCommandTarget>();
            var next = nextTarget.Object;
            IOleCommandTarget filter = null;
            // Captures the filter CommandListener installs and hands back nextTarget as the view's
            // former target, so calls made through the filter can be traced.
            view.Setup(v => v.AddCommandFilter(It.IsAny<IOleCommandTarget>(), out next))
                .Callback(new AddFilter((IOleCommandTarget f, out IOleCommandTarget n) => { filter = f; n = nextTarget.Object; })).Returns(VSConstants.S_OK);
            interop.Setup(i => i.GetActiveTextView()).Returns(view.Object);
            MacroRecorder recorder = new MacroRecorder();
            CommandListener listener = new CommandListener(dte.Object, recorder, interop.Object);
            // Activating a window makes the listener get the active view and add its filter,
            // exactly once.
            windowEvents.Raise(w => w.WindowActivated += null, null, null);
            view.Verify(v => v.AddCommandFilter(It.IsAny<IOleCommandTarget>(), out next), Times.Once());
            // The filter passes commands on to the view's former target. (Typed characters reach the
            // recorder through the loaded package, which needs WPF: they are fed in directly below.)
            Guid group = VSConstants.VSStd2K;
            nextTarget.Setup(t => t.Exec(ref group, (uint)VSConstants.VSStd2KCmdID.LEFT, 0, IntPtr.Zero, IntPtr.Zero)).Returns(7);
            Assert.Equal(7, filter.Exec(ref group, (uint)VSConstants.VSStd2KCmdID.LEFT, 0, IntPtr.Zero, IntPtr.Zero));

            bool cancel = false;
            // A command that runs while nothing is being recorded adds no step.
            BeforeExecute(commandEvents, Std2K, (int)VSConstants.VSStd2KCmdID.BACKTAB, ref cancel);
            Assert.Empty(recorder.GetMacroCommands(Language.CS));

            recorder.Start();
            recorder.OnTypedChar('t');
            BeforeExecute(commandEvents, Std97, (int)VSConstants.VSStd97CmdID.Undo, ref cancel);
            BeforeExecute(commandEvents, Std2K, (int)VSConstants.VSStd2KCmdID.BACKTAB, ref cancel);
            // This id isn't in the supported list, so it records nothing.
            BeforeExecute(commandEvents, Std2K, 0x7FFF, ref cancel);
            BeforeExecute(commandEvents, Std97, FindAll, ref cancel);
            recorder.Stop();
            // Close must remove the same filter object that was added.
            listener.Close();
            view.Verify(v => v.RemoveCommandFilter(filter), Times.Once());

            // Steps 0 to 2 are the typed text, Undo and TabLeft. FindAll expands into
            // search-setting steps, with FindWhat at index 7. Only two ExecuteCommand steps are
            // expected, so the unlisted id and FindAll added none.
            List<string> steps = recorder.GetMacroCommands(Language.CS);
            Assert.Equal("(DTE.ActiveDocument.Selection as EnvDTE.TextSelection).Text = @\"t\";", steps[0]);
            Assert.Equal("DTE.ExecuteCommand(@\"Edit.Undo\");", steps[1]);
            Assert.Equal("DTE.ExecuteCommand(@\"Edit.TabLeft\");", steps[2]);
            Assert.Equal("DTE.Find.FindWhat = @\"needle\";", steps[7]);
            Assert.Equal(2, steps.FindAll(s => s.StartsWith("DTE.ExecuteCommand")).Count);
        }

        delegate void AddFilter(IOleCommandTarget filter, out IOleCommandTarget next);

        static void BeforeExecute(Mock<CommandEvents> events, string guid, int id, ref bool cancel)
        {
            // Raises BeforeExecute with the group GUID and command id, null custom in and out
            // values, and the cancel flag.
            events.Raise(e => e.BeforeExecute += null, guid, id, null, null, cancel);
        }

        [Fact]
        public void SearchMonitorReportsStatusUntilStopped()
        {
            // SetValue calls only the sinks that are advised at the time, so Start has to advise
            // and Stop has to unadvise. The handler sees the SearchStatus value 1, but neither
            // OtherProperty nor the status set after Stop.
            var monitor = new SearchMonitor.Monitor();
            var seen = new List<int>();
            monitor.SearchStatusChange += seen.Add;
            monitor.Start();
            FindManagerDataSource.Current.SetValue("SearchStatus", 1);
            FindManagerDataSource.Current.SetValue("OtherProperty", 5);
            monitor.Stop();
            FindManagerDataSource.Current.SetValue("SearchStatus", 2);
            Assert.Equal(new[] { 1 }, seen);
        }

        [Fact]
        public void SearchListenerRecordsStartedSearchesFromTheFindWindow()
        {
            var dte = MockDte(new Mock<CommandEvents>(), new Mock<WindowEvents>());
            var window = new Mock<Window>();
            // The active window reports this kind at first, so searches started while it is active
            // are recorded.
            window.Setup(w => w.ObjectKind).Returns("{CF2DDC32-8CAD-11D2-9302-005345000000}");
            dte.Setup(d => d.ActiveWindow).Returns(window.Object);
            MacroRecorder recorder = new MacroRecorder();
            SearchListener listener = new SearchListener(dte.Object, recorder);
            recorder.Start();
            listener.Start();
            // Status 1 and then 0 make one search and record its FindWhat step.
            FindManagerDataSource.Current.SetValue("SearchStatus", 1);
            FindManagerDataSource.Current.SetValue("SearchStatus", 0);
            window.Setup(w => w.ObjectKind).Returns("{00000000-0000-0000-0000-000000000000}");
            // The active window now reports another kind, so this new search must not be recorded,
            // and FindWhat appears only once.
            FindManagerDataSource.Current.SetValue("SearchStatus", 1);
            listener.Stop();
            recorder.Stop();
            Assert.Single(recorder.GetMacroCommands(Language.CS).FindAll(s => s == "DTE.Find.FindWhat = @\"needle\";"));
        }
    }
}
