using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using VisualCommanderExt;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Compiles and runs user commands. A command's compiled assembly is kept by its id until
    /// Reset, which the controller calls on every model change.
    /// </summary>
    class CommandsRunner
    {
        UserAssembliesResolver resolver;
        ReferenceManager referenceManager;
        Dictionary<uint, Assembly> compiledCommands;

        public CommandsRunner(UserAssembliesResolver resolver_, ReferenceManager referenceManager_)
        {
            resolver = resolver_;
            referenceManager = referenceManager_;
            compiledCommands = new Dictionary<uint, Assembly>();
        }

        /// <summary>
        /// A compile failure throws CompilationException to the caller.
        /// </summary>
        public void Run(Snippet command, DTE2 DTE, Package package, List<string> commonCodeAssemblies)
        {
            Assembly assembly;
            if (!compiledCommands.TryGetValue(command.id, out assembly))
            {
                assembly = Compiler.CompileInMemory(command, referenceManager.GetAllReferences(command.referencedAssemblies, commonCodeAssemblies)).GetAssembly();
                compiledCommands[command.id] = assembly;
            }

            ICommand c = Activator.CreateCommand(assembly);
            if (c == null)
            {
                DialogHelper.ShowNoSnippetFound(command);
                return;
            }
            RunCommandWithReferences(c, DTE, package, command.name, CommonCodeManager.GetAllReferences(command, commonCodeAssemblies), resolver);
        }

        public void Reset()
        {
            compiledCommands.Clear();
        }

        /// <summary>
        /// The references are in the resolver while the command runs. An exception from the
        /// command is shown, not passed on.
        /// </summary>
        public static void RunCommandWithReferences(ICommand command, DTE2 DTE, Package package, string name, List<string> references, UserAssembliesResolver resolver)
        {
            resolver.AddRange(references);
            try
            {
                command.Run(DTE, package);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "[Visual Commander] Command \"" + name + "\" exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                resolver.RemoveRange(references);
            }
        }
    }
}
