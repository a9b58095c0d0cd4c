/*
 * Records a macro as an ordered list of commands, searches and runs of typed text, and turns it
 * into statements for a chosen language. Typed characters collect in a buffer, which is flushed as
 * one text entry before each command or search and on Stop. This keeps the entries in the order
 * they happened.
 */
using System.Collections.Generic;

namespace MideDex.VisualCommander
{
    public class MacroRecorder
    {
        bool recordingInProgress;
        string typedText;
        List<IMacroCommand> recordedCommands;

        public MacroRecorder()
        {
            recordingInProgress = false;
            typedText = "";
            recordedCommands = new List<IMacroCommand>();
        }

        public void Start()
        {
            typedText = "";
            recordedCommands.Clear();
            recordingInProgress = true;
        }

        public void Stop()
        {
            recordingInProgress = false;
            StoreTypedTextToCommands();
        }

        public void OnTypedChar(char c)
        {
            typedText += c;
        }

        public void OnCommand(string commandName)
        {
            StoreTypedTextToCommands();
            recordedCommands.Add(new MacroCommand(commandName));
        }

        public void OnSearch(MacroFind m)
        {
            StoreTypedTextToCommands();
            recordedCommands.Add(m);
        }

        public bool IsRecordingInProgress()
        {
            return recordingInProgress;
        }

        /// <summary>
        /// Concatenates each recorded entry's statements in recording order.
        /// </summary>
        public List<string> GetMacroCommands(Language lang)
        {
            List<string> res = new List<string>();
            foreach (IMacroCommand c in recordedCommands)
            {
                res.AddRange(c.ToExecutableStatements(lang));
            }
            return res;
        }

        /// <summary>
        /// Example: typing "ab", then a command, then "c" and Stop records the text "ab", the
        /// command, and then the text "c"; an empty buffer adds nothing.
        /// </summary>
        private void StoreTypedTextToCommands()
        {
            if (typedText.Length > 0)
            {
                recordedCommands.Add(new MacroText(typedText));
                typedText = "";
            }
        }
    }
}
