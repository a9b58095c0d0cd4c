/*
 * Connects the Visual Studio menu system to the rest of the extension by registering menu commands
 * under one command-set GUID and turning each click into one of its events. The fixed items carry
 * hard-coded IDs. Slots 201 to 200+MaxCommands stand for user command ids 1 to MaxCommands. A
 * second set of entries at 400+i is rebuilt from the model's command list on each model Update,
 * with key-binding text added by a CommandBindingsCache. Query-status handlers read the model,
 * Limits and the recording flag just before a menu shows, to set text, visibility and enabled
 * state.
 */
using EnvDTE80;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Task = System.Threading.Tasks.Task;
using Microsoft.VisualStudio.Shell;
using MenuCommand = System.ComponentModel.Design.MenuCommand;

namespace MideDex.VisualCommander
{
    class MenuManager
    {
        /// <summary>
        /// Handler type for every parameterless menu event below. CommandEventHandler carries the
        /// id of the user command that was clicked.
        /// </summary>
        public delegate void EventHandler();
        public delegate void CommandEventHandler(uint id);

        VSServices vsServices;
        Model model;
        /// <summary>
        /// Supplies the key-binding text for each command id. It is reset on each rebuild so the
        /// text follows the current command list.
        /// </summary>
        CommandBindingsCache bindingsCache;
        /// <summary>
        /// Toggled by OnRecordMacro and read by OnRecordMacroQueryStatus to pick the menu text. It
        /// starts false, so the first click starts recording.
        /// </summary>
        bool macroRecordingInProgress;
        /// <summary>
        /// The entries added at 400+i by the last UpdateDynamicMenuCommands, kept so the next
        /// rebuild can remove them before adding new ones.
        /// </summary>
        List<OleMenuCommand> dynamicMenuCommands;
        /// <summary>
        /// The command service the constructor registers everything with. It is kept so
        /// UpdateDynamicMenuCommands can remove and add entries later.
        /// </summary>
        OleMenuCommandService mcs;

        /// <summary>
        /// Raised from the matching click handlers. Each is null-checked first, so a click with no
        /// subscriber does nothing.
        /// </summary>
        public event MenuManager.EventHandler Commands;
        public event MenuManager.EventHandler Extensions;
        public event MenuManager.EventHandler CommonCode;
        public event MenuManager.EventHandler Import;
        public event MenuManager.EventHandler Export;
        public event MenuManager.EventHandler ProfessionalEdition;
        public event MenuManager.EventHandler CommandExamples;
        public event MenuManager.EventHandler ExtensionExamples;
        public event MenuManager.EventHandler StartRecording;
        public event MenuManager.EventHandler StopRecording;
        public event MenuManager.EventHandler RunMacro;
        public event MenuManager.EventHandler EditMacro;
        public event MenuManager.EventHandler SaveMacro;
        public event MenuManager.CommandEventHandler Command;

        public MenuManager(VSServices vsServices_, Model model_)
        {
            vsServices = vsServices_;
            model = model_;
            bindingsCache = new CommandBindingsCache(vsServices);
            macroRecordingInProgress = false;
            dynamicMenuCommands = new List<OleMenuCommand>();

            mcs = vsServices.GetMCS();
            // Plain MenuCommand entries have fixed state. Items whose text or visibility depends
            // on edition, recording or the command count use CreateDynamicMenuCommand so they get
            // a query-status callback.
            mcs.AddCommand(CreateMenuCommand(OnCommands, 100));
            mcs.AddCommand(CreateMenuCommand(OnExtensions, 101));
            mcs.AddCommand(CreateDynamicMenuCommand((s, e) => OnCommonCode(),
                                                    (s, e) => OnCommonCodeQueryStatus(s),
                                                    110));
            mcs.AddCommand(CreateMenuCommand(OnImport, 103));
            mcs.AddCommand(CreateMenuCommand(OnExport, 104));
            mcs.AddCommand(CreateDynamicMenuCommand((s, e) => OnProfessionalEdition(),
                                                    (s, e) => OnProfessionalEditionQueryStatus(s),
                                                    108));
            mcs.AddCommand(CreateMenuCommand(OnCommandExamples, 111));
            mcs.AddCommand(CreateMenuCommand(OnExtensionExamples, 112));
            mcs.AddCommand(CreateDynamicMenuCommand((s, e) => OnRecordMacro(),
                                                    (s, e) => OnRecordMacroQueryStatus(s),
                                                    105));
            mcs.AddCommand(CreateMenuCommand(OnRunMacro, 106));
            mcs.AddCommand(CreateMenuCommand(OnEditMacro, 107));
            mcs.AddCommand(CreateDynamicMenuCommand((s, e) => OnSaveMacro(),
                                                    (s, e) => OnSaveMacroQueryStatus(s),
                                                    109));
            // ID 102 is registered with an empty click handler, so choosing it does nothing.
            mcs.AddCommand(CreateMenuCommand((s, e) => { }, 102));

            // One slot per possible user command. With a limit of 3, IDs 201, 202 and 203 map to
            // command ids 1, 2 and 3.
            for (uint i = 0; i < Limits.MaxCommands(); i++) {
                // A C# for loop shares one variable across iterations. This per-iteration copy
                // gives each lambda its own id instead of the final value of i.
                uint commandIdForLambda = i + 1;
                mcs.AddCommand(CreateDynamicMenuCommand((s, e) => OnCommand(commandIdForLambda),
                                                        (s, e) => OnCommandQueryStatus(s, commandIdForLambda),
                                                        201 + i));
            }

            // Builds the per-command entries once for the current model. Subscribing to Update
            // then rebuilds them whenever the model changes.
            UpdateDynamicMenuCommands();
            model.Update += UpdateDynamicMenuCommands;
        }


        void OnCommonCode()
        {
            try
            {
                if (CommonCode != null)
                    CommonCode();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnCommonCodeQueryStatus(object sender)
        {
            try
            {
                OleMenuCommand menuCommand = sender as OleMenuCommand;
                // Common code is shown and usable only in the professional edition. Otherwise it
                // is both hidden and disabled.
                if (menuCommand != null)
                    menuCommand.Visible = menuCommand.Enabled = Limits.IsProfessionalEdition();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnProfessionalEdition()
        {
            try
            {
                if (ProfessionalEdition != null)
                    ProfessionalEdition();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnProfessionalEditionQueryStatus(object sender)
        {
            try
            {
                OleMenuCommand menuCommand = sender as OleMenuCommand;
                // The same item either reports the registered edition or offers registration,
                // depending on Limits.IsProfessionalEdition.
                if (menuCommand != null)
                    menuCommand.Text = Limits.IsProfessionalEdition() ?
                        "Professional Edition" : "Register Professional Edition...";
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnRecordMacro()
        {
            try
            {
                // The flag flips before the event is raised. If a subscriber throws, the flag
                // still holds the new state, and the menu text follows it.
                if (macroRecordingInProgress)
                {
                    macroRecordingInProgress = false;
                    if (StopRecording != null)
                        StopRecording();
                }
                else
                {
                    macroRecordingInProgress = true;
                    if (StartRecording != null)
                        StartRecording();
                }
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnRecordMacroQueryStatus(object sender)
        {
            try
            {
                OleMenuCommand menuCommand = sender as OleMenuCommand;
                if (menuCommand != null)
                    menuCommand.Text = macroRecordingInProgress ? "Stop Macro Recording" : "Record Macro";
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnSaveMacro()
        {
            try
            {
                if (SaveMacro != null)
                    SaveMacro();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnSaveMacroQueryStatus(object sender)
        {
            try
            {
                OleMenuCommand menuCommand = sender as OleMenuCommand;
                // Disabled once the command list reaches the limit Limits.MaxCommands reports,
                // which is the same limit that sizes the fixed slots.
                if (menuCommand != null)
                    menuCommand.Enabled = model.GetCommands().Count < Limits.MaxCommands();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnCommand(uint id)
        {
            try
            {
                if (Command != null)
                    Command(id);
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnCommandQueryStatus(object sender, uint id)
        {
            try
            {
                OleMenuCommand menuCommand = sender as OleMenuCommand;
                if (menuCommand != null)
                {
                    Snippet c = model.GetCommand(id);
                    bool isVisible = c != null;
                    // Fixed slots are never shown, even when their command exists. They are only
                    // enabled, and given the command's name, when model.GetCommand finds that id.
                    menuCommand.Visible = false;
                    menuCommand.Enabled = isVisible;
                    if (isVisible)
                        menuCommand.Text = c.name;
                }
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnDynamicMenuCommand(Snippet c)
        {
            try
            {
                if (Command != null)
                    Command(c.id);
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnDynamicMenuCommandQueryStatus(object sender, Snippet c)
        {
            try
            {
                OleMenuCommand menuCommand = sender as OleMenuCommand;
                if (menuCommand != null)
                {
                    string bindings = bindingsCache.GetBindings(c.id);
                    // Without bindings the text is just the name. With bindings the name is padded
                    // so the binding text lines up across entries.
                    menuCommand.Text = c.name + (bindings.Length > 0 ? GetBindingsPadding(c.name) + bindings : "");
                    menuCommand.Visible = true;
                }
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        string GetBindingsPadding(string name)
        {
            // Converts the width gap to a count of spaces. For example, a longest width of 120, a
            // name width of 80 and a space width of 4 give (120-80)/4 = 10 spaces, followed by "
            // \t". Convert.ToInt32 rounds a fractional count to the nearest even whole number.
            int paddingLength = Convert.ToInt32((GetMaxBindingsCommandNameLength() - MenuText.MeasureWidth(name)) / MenuText.MeasureSpaceWidth());
            return new string(' ', paddingLength) + " \t";
        }

        double GetMaxBindingsCommandNameLength()
        {
            // Only commands that have bindings count toward the widest name. When none have any,
            // the result is 0.
            var max = 0.0;
            foreach (var c in model.GetCommands())
            {
                if (bindingsCache.GetBindings(c.id).Length > 0)
                    max = Math.Max(max, MenuText.MeasureWidth(c.name));
            }

            return max;
        }

        void OnCommands(object sender, EventArgs args)
        {
            try
            {
                if (Commands != null)
                    Commands();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnExtensions(object sender, EventArgs args)
        {
            try
            {
                if (Extensions != null)
                    Extensions();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnCommandExamples(object sender, EventArgs args)
        {
            try
            {
                if (CommandExamples != null)
                    CommandExamples();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnExtensionExamples(object sender, EventArgs args)
        {
            try
            {
                if (ExtensionExamples != null)
                    ExtensionExamples();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnImport(object sender, EventArgs args)
        {
            try
            {
                if (Import != null)
                    Import();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnExport(object sender, EventArgs args)
        {
            try
            {
                if (Export != null)
                    Export();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnRunMacro(object sender, EventArgs args)
        {
            try
            {
                if (RunMacro != null)
                    RunMacro();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        void OnEditMacro(object sender, EventArgs args)
        {
            try
            {
                if (EditMacro != null)
                    EditMacro();
            }
            catch (Exception exc) {
                ExceptionHandler.UnhandledException(exc);
            }
        }

        private void UpdateDynamicMenuCommands()
        {
            // Old entries leave the service before new ones are added, because new entries reuse
            // IDs 400, 401 and so on, and the service allows only one command per ID.
            foreach (var c in dynamicMenuCommands)
                mcs.RemoveCommand(c);
            dynamicMenuCommands.Clear();
            // Cleared here so binding text is looked up again for the rebuilt list.
            bindingsCache.Reset();

            uint i = 0;
            // Each lambda captures the Snippet object itself (foreach gives a fresh variable per
            // iteration). A click sends that snippet's id, and the label uses its name, until the
            // next rebuild.
            foreach (var c in model.GetCommands())
            {
                var menuCommand = CreateDynamicMenuCommand((s, e) => OnDynamicMenuCommand(c),
                                                           (s, e) => OnDynamicMenuCommandQueryStatus(s, c),
                                                           400 + i);
                mcs.AddCommand(menuCommand);
                dynamicMenuCommands.Add(menuCommand);
                i++;
            }
        }

        MenuCommand CreateMenuCommand(System.EventHandler onClick, uint id)
        {
            CommandID c = new CommandID(GuidList.guidVisualCommanderCmdSet, (int)id);
            // A plain MenuCommand has no BeforeQueryStatus hook, so these entries keep their
            // default text and state.
            return new MenuCommand(onClick, c);
        }

        OleMenuCommand CreateDynamicMenuCommand(System.EventHandler onClick, System.EventHandler onQueryStatus, uint id)
        {
            CommandID c = new CommandID(GuidList.guidVisualCommanderCmdSet, (int)id);
            OleMenuCommand menuCommand = new OleMenuCommand(onClick, c);
            // The query-status handler runs before the menu is shown, which lets the text and
            // state follow the current model.
            menuCommand.BeforeQueryStatus += onQueryStatus;
            return menuCommand;
        }
    }
}
