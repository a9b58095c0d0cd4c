using System;
using System.Collections.Generic;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using VlasovStudio.VSInterop;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Feeds the macro recorder while it records: supported IDE commands and FindAll searches from
    /// the DTE's command events, and typed text through a command filter put into each text view
    /// that becomes active.
    /// </summary>
    class CommandListener
    {
        const string AllCommandsGuid = "{00000000-0000-0000-0000-000000000000}";

        DTE2 dte;
        MacroRecorder macroRecorder;
        IVSInterop vsInterop;
        // Kept alive, or the DTE drops the event handlers with them.
        CommandEvents commandEvents;
        WindowEvents windowEvents;
        Dictionary<IVsTextView, VsTextViewCommandFilter> filters;

        public CommandListener(DTE2 dte_, MacroRecorder macroRecorder_, IVSInterop vsInterop_)
        {
            dte = dte_;
            macroRecorder = macroRecorder_;
            vsInterop = vsInterop_;
            filters = new Dictionary<IVsTextView, VsTextViewCommandFilter>();

            commandEvents = dte.Events.get_CommandEvents(AllCommandsGuid, 0);
            commandEvents.BeforeExecute += OnBeforeExecute;
            windowEvents = dte.Events.get_WindowEvents(null);
            windowEvents.WindowActivated += OnWindowActivated;
            AddFilterToActiveView();
        }

        public void Close()
        {
            commandEvents.BeforeExecute -= OnBeforeExecute;
            windowEvents.WindowActivated -= OnWindowActivated;
            foreach (var p in filters)
                p.Key.RemoveCommandFilter(p.Value);
            filters.Clear();
        }

        void OnBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            try
            {
                if (!macroRecorder.IsRecordingInProgress())
                    return;
                if (SupportedMacroCommands.IsFindAll(Guid, ID))
                    macroRecorder.OnSearch(new MacroFind(dte.Find));
                else if (SupportedMacroCommands.IsSupported(Guid, ID))
                    macroRecorder.OnCommand(dte.Commands.Item(Guid, ID).Name);
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
        }

        void OnWindowActivated(Window gotFocus, Window lostFocus)
        {
            try
            {
                AddFilterToActiveView();
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
        }

        /// <summary>
        /// Once per view: the filter is put in front of the view's command chain and passes every
        /// command on to the target that was there before.
        /// </summary>
        void AddFilterToActiveView()
        {
            IVsTextView view = vsInterop.GetActiveTextView();
            if (view == null || filters.ContainsKey(view))
                return;
            VsTextViewCommandFilter filter = new VsTextViewCommandFilter();
            IOleCommandTarget next;
            if (view.AddCommandFilter(filter, out next) == VSConstants.S_OK)
            {
                filter.Next = next;
                filters.Add(view, filter);
            }
        }
    }
}
