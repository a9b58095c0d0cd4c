using System;
using System.Collections.Generic;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Key bindings of the reserved command slots as menu text, e.g. "Ctrl+Shift+1". Each slot is
    /// read once from the DTE's commands until Reset.
    /// </summary>
    class CommandBindingsCache
    {
        VSServices vs;
        Dictionary<uint, string> bindings;

        public CommandBindingsCache(VSServices vs_)
        {
            vs = vs_;
            bindings = new Dictionary<uint, string>();
        }

        /// <summary>
        /// The bindings of slot 200 + id, several joined with ", "; empty when there are none.
        /// </summary>
        public string GetBindings(uint id)
        {
            string text;
            if (!bindings.TryGetValue(id, out text))
            {
                text = ReadBindings(id);
                bindings[id] = text;
            }
            return text;
        }

        public void Reset()
        {
            bindings.Clear();
        }

        string ReadBindings(uint id)
        {
            object[] commandBindings;
            try
            {
                commandBindings = vs.GetDTE().Commands.Item("{" + GuidList.guidVisualCommanderCmdSetString + "}", (int)(200 + id)).Bindings as object[];
            }
            catch (ArgumentException)
            {
                // The command set has no such slot.
                return "";
            }
            List<string> keys = new List<string>();
            if (commandBindings != null)
            {
                foreach (object b in commandBindings)
                {
                    // A binding reads "Scope::Keys", e.g. "Global::Ctrl+Shift+1".
                    string binding = b.ToString();
                    int scopeEnd = binding.IndexOf("::");
                    keys.Add(scopeEnd >= 0 ? binding.Substring(scopeEnd + 2) : binding);
                }
            }
            return string.Join(", ", keys);
        }
    }
}
