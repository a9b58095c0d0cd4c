/*
 * Tests menu wiring, keyboard-binding text and friendly command names against a package whose
 * services come from a dictionary. TestPackage answers GetService from that dictionary, and
 * Services fills it with a mocked DTE and proffer service before wrapping it in VSServices. Each
 * test builds a Model, attaches the object under test, and checks what it does to the mocks or to
 * a real OleMenuCommandService as the model changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using MideDex.VisualCommander;
using Moq;
using Xunit;

namespace VisualCommander.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Command set id that the mocked Commands.Item calls are keyed by; slot n is looked up
        /// there as id 200 + n, so slot 3 is 203.
        /// </summary>
        const string CmdSet = "{08b4a2cc-a2da-4959-9d46-6dc492080b48}";

        /// <summary>
        /// A package whose services are the mocks given (a mocked Package itself can't be built
        /// here: its assembly's attributes name WPF).
        /// </summary>
        class TestPackage : Package
        {
            public Dictionary<Type, object> services = new Dictionary<Type, object>();

            /// <summary>
            /// Unregistered service types yield null, because TryGetValue leaves the out value at
            /// its default.
            /// </summary>
            protected override object GetService(Type serviceType)
            {
                object service;
                services.TryGetValue(serviceType, out service);
                return service;
            }
        }

        static VSServices Services(Mock<DTE2> dte, Mock<IVsProfferCommands4> proffer)
        {
            var package = new TestPackage();
            package.services[typeof(SDTE)] = dte.Object;
            package.services[typeof(SVsProfferCommands)] = proffer.Object;
            return new VSServices(package);
        }

        [Fact]
        public void MenuCommandsRunUserCommandsBySlotAndPosition()
        {
            // A real OleMenuCommandService is registered as the package's IMenuCommandService, so
            // the commands MenuManager adds can be found and invoked by id.
            var package = new TestPackage();
            var mcs = new OleMenuCommandService(package);
            package.services[typeof(IMenuCommandService)] = mcs;
            package.services[typeof(SDTE)] = new Mock<DTE2>().Object;
            Model model = new Model();
            model.AddSnippet(new Snippet { id = 2, name = "second" });
            model.AddSnippet(new Snippet { id = 1, name = "first" });
            MenuManager menu = new MenuManager(new VSServices(package), model);
            var run = new List<uint>();
            menu.Command += run.Add;
            int commandsWindow = 0;
            menu.Commands += () => commandsWindow++;

            // Ids map as follows: 100 raises Commands, 200 + id runs the command with that id, and
            // 400 + position runs the command at that place in the list. With "second" (id 2)
            // added first, 400 runs 2 and 401 runs 1. After ReorderCommands(1, 0) moves "first" to
            // the front, 400 runs 1, giving 1, 2, 1, 1.
            Invoke(mcs, 100);
            Invoke(mcs, 201);
            Invoke(mcs, 400);
            Invoke(mcs, 401);
            model.ReorderCommands(1, 0);
            Invoke(mcs, 400);
            Assert.Equal(1, commandsWindow);
            Assert.Equal(new uint[] { 1, 2, 1, 1 }, run);
            // Only two commands exist, so there is no position command 402, yet slot commands are
            // registered up to 200 + Limits.MaxCommands().
            Assert.Null(mcs.FindCommand(new CommandID(GuidList.guidVisualCommanderCmdSet, 402)));
            Assert.NotNull(mcs.FindCommand(new CommandID(GuidList.guidVisualCommanderCmdSet, 200 + Limits.MaxCommands())));
        }

        static void Invoke(OleMenuCommandService mcs, int id)
        {
            // FindCommand returns null for an unregistered id, so invoking a missing command fails
            // the test with a NullReferenceException.
            mcs.FindCommand(new CommandID(GuidList.guidVisualCommanderCmdSet, id)).Invoke();
        }

        static Mock<Command> CommandWithBindings(params object[] bindings)
        {
            var c = new Mock<Command>();
            // Bindings comes back as an object array of "scope::keys" strings, the form a DTE
            // Command exposes.
            c.Setup(x => x.Bindings).Returns(bindings);
            return c;
        }

        [Fact]
        public void BindingsAreMenuTextReadOncePerSlot()
        {
            var dte = new Mock<DTE2>();
            var commands = new Mock<Commands>();
            dte.Setup(d => d.Commands).Returns(commands.Object);
            commands.Setup(c => c.Item(CmdSet, 203)).Returns(CommandWithBindings("Global::Ctrl+Shift+3", "Text Editor::Alt+3").Object);
            commands.Setup(c => c.Item(CmdSet, 204)).Returns(CommandWithBindings().Object);
            var cache = new CommandBindingsCache(Services(dte, new Mock<IVsProfferCommands4>()));

            // The scope before "::" is dropped from each binding and the keys are joined with ",
            // "; a command without bindings gives an empty string.
            Assert.Equal("Ctrl+Shift+3, Alt+3", cache.GetBindings(3));
            Assert.Equal("", cache.GetBindings(4));
            // The repeated lookup is served from the cache, so Item(CmdSet, 203) is still called
            // once until Reset empties the cache.
            cache.GetBindings(3);
            commands.Verify(c => c.Item(CmdSet, 203), Times.Once());
            cache.Reset();
            cache.GetBindings(3);
            commands.Verify(c => c.Item(CmdSet, 203), Times.Exactly(2));
        }

        [Fact]
        public void FriendlyNamesFollowTheCommands()
        {
            var proffer = new Mock<IVsProfferCommands4>();
            var renames = new List<string>();
            proffer.Setup(p => p.RenameNamedCommand(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>()))
                .Callback((string from, string to, string localized) => renames.Add(from + " -> " + to));
            Model model = new Model();
            model.AddSnippet(new Snippet { id = 3, name = "&Format all!" });
            new FriendlyCommandNames(Services(new Mock<DTE2>(), proffer), model);
            // The friendly name loses the "&", the space and the "!", and the default name pads
            // the id to two digits.
            Assert.Equal(new[] { "VCmd.Command03 -> VCmd.Formatall" }, renames);

            renames.Clear();
            model.AddSnippet(new Snippet { id = 1, name = "Formatall" });
            // Command 1 takes the name only after command 3 has given it back.
            Assert.Equal(new[] { "VCmd.Formatall -> VCmd.Command03", "VCmd.Command01 -> VCmd.Formatall" }, renames);

            renames.Clear();
            // The change to command 3 is reported together with the delete, after command 1's
            // friendly name goes back to VCmd.Command01.
            model.GetCommand(3).name = "Other";
            model.DeleteCommand(1);
            Assert.Equal(new[] { "VCmd.Formatall -> VCmd.Command01", "VCmd.Command03 -> VCmd.Other" }, renames);
        }
    }
}
