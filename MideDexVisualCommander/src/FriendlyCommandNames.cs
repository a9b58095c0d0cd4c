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
        // The friendly name of each renamed slot, by command id.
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
            Dictionary<uint, string> names = new Dictionary<uint, string>();
            HashSet<string> used = new HashSet<string>();
            for (uint id = 1; id <= Limits.MaxCommands(); id++)
            {
                Snippet c = model.GetCommand(id);
                string name = c != null ? Prefix + ToCommandName(c.name) : SlotName(id);
                // A name already taken, or one with no valid character, keeps the slot's own name.
                if (name == Prefix || !used.Add(name))
                    name = SlotName(id);
                names[id] = name;
            }

            // Names that change are given back first, so no two slots hold one name at once.
            foreach (var p in new List<KeyValuePair<uint, string>>(currentNames))
            {
                string name;
                if (!names.TryGetValue(p.Key, out name) || name != p.Value)
                {
                    vs.RenameCommand(p.Value, SlotName(p.Key));
                    currentNames.Remove(p.Key);
                }
            }
            foreach (var p in names)
            {
                if (p.Value != SlotName(p.Key) && !currentNames.ContainsKey(p.Key))
                {
                    vs.RenameCommand(SlotName(p.Key), p.Value);
                    currentNames[p.Key] = p.Value;
                }
            }
        }

        static string SlotName(uint id)
        {
            return Prefix + "Command" + id.ToString("D2");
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
