/*
 * Maps each snippet's identity to the tool window pane editing it. GetWindow indexes the
 * dictionary directly, so it throws unless IsOpen is true for that key.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Keeps the one open editor pane of each snippet, keyed by snippet type, id and example flag.
    /// </summary>
    public class OpenEditorsManager
    {
        public class SnippetInfo
        {
            SnippetType type;
            uint id;
            bool example;

            /// <summary>
            /// Only type, id and the flag are kept, so infos built from different Snippet objects
            /// of one snippet compare equal.
            /// </summary>
            public SnippetInfo(Snippet s, bool example_)
            {
                type = s.type;
                id = s.id;
                example = example_;
            }

            public override bool Equals(object o)
            {
                SnippetInfo other = o as SnippetInfo;
                return other != null && other.type == type && other.id == id && other.example == example;
            }

            public override int GetHashCode()
            {
                // The flag takes the lowest bit, e.g. type 1, id 5: (397 ^ 5) * 2 + 1 = 785.
                return ((int)type * 397 ^ (int)id) * 2 + (example ? 1 : 0);
            }
        }

        Dictionary<SnippetInfo, ToolWindowPane> windows = new Dictionary<SnippetInfo, ToolWindowPane>();

        public bool IsOpen(SnippetInfo info)
        {
            return windows.ContainsKey(info);
        }

        public ToolWindowPane GetWindow(SnippetInfo info)
        {
            return windows[info];
        }

        public void Add(SnippetInfo info, ToolWindowPane window)
        {
            windows[info] = window;
        }

        /// <summary>
        /// Returning right after Remove stops the enumeration of a changed dictionary; an unknown
        /// window is ignored.
        /// </summary>
        public void Remove(ToolWindowPane window)
        {
            foreach (var p in windows)
            {
                if (p.Value == window)
                {
                    windows.Remove(p.Key);
                    return;
                }
            }
        }
    }
}
