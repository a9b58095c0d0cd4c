using System.Collections.Generic;
using System.Text;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Professional edition: names each command's reserved slot after the command, e.g.
    /// VCmd.Command03 becomes VCmd.FormatAll for a command named "Format all", so key bindings and
    /// the command window show the name. Done again each time the model changes.
    /// </summary>
    class FriendlyCommandNames
    {
        const string Prefix = "VCmd.";

        VSServices vs;
        Model model;
        // The name each slot (command id) has now.
        Dictionary<uint, string> currentNames;

        public FriendlyCommandNames(VSServices vs_, Model model_)
        {
            vs = vs_;
            model = model_;
            currentNames = new Dictionary<uint, string>();
            Update();
            model.Update += Update;
        }

        void Update()
        {
            HashSet<string> used = new HashSet<string>();
            for (uint id = 1; id <= Limits.MaxCommands(); id++)
            {
                string slotName = Prefix + "Command" + id.ToString("D2");
                Snippet c = model.GetCommand(id);
                string name = c != null ? Prefix + ToCommandName(c.name) : slotName;
                // A name already taken, or one with no valid character, keeps the slot's own name.
                if (name == Prefix || !used.Add(name))
                    name = slotName;

                string current;
                if (!currentNames.TryGetValue(id, out current))
                    current = slotName;
                if (name != current)
                {
                    vs.RenameCommand(current, name);
                    currentNames[id] = name;
                }
            }
        }

        /// <summary>
        /// Keeps letters, digits and underscores, the characters of a command name: "&Format all!"
        /// gives "Formatall".
        /// </summary>
        static string ToCommandName(string name)
        {
            StringBuilder s = new StringBuilder();
            foreach (char ch in name)
            {
                if (char.IsLetterOrDigit(ch) || ch == '_')
                    s.Append(ch);
            }
            return s.ToString();
        }
    }
}
