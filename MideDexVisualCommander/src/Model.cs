/*
 * Holds the user's snippets and the read-only examples, split into commands, extensions and common
 * code, plus a macro and global settings. Every mutating method edits the lists that the Snippets
 * objects return in place, or swaps them, and then raises Update so listeners such as MenuManager
 * rebuild. The exceptions are InitAllSnippets, InitExamples and SetGlobalSettings, which replace
 * state without raising Update. Ids are small positive integers unique within each list and filled
 * from the lowest gap.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MideDex.VisualCommander
{
    class Model
    {
        public delegate void EventHandler();
        public event Model.EventHandler Update;

        /// <summary>
        /// User-owned snippets. AddSnippet, the deletes, the sorts and Import act on this set.
        /// </summary>
        Snippets snippets;
        /// <summary>
        /// Example snippets. Only UpdateSnippet with example true and ChangeExampleExtensionStatus
        /// modify it.
        /// </summary>
        Snippets examples;
        GlobalSettings globalSettings;


        public Model()
        {
            snippets = new Snippets();
            examples = new Snippets();
            globalSettings = new GlobalSettings();
        }

        public uint GetNewCommandID()
        {
            return GetNewID(snippets.GetCommands());
        }

        public uint GetNewExtensionID()
        {
            return GetNewID(snippets.GetExtensions());
        }

        public uint GetNewCommonCodeID()
        {
            return GetNewID(snippets.GetCommonCode());
        }

        public void AddSnippet(Snippet s)
        {
            // New snippets always go into the user set, never into the examples.
            SelectList(s.type, false).Add(s);
            FireUpdate();
        }

        public void UpdateSnippet(Snippet newSnippet, bool example)
        {
            List<Snippet> l = SelectList(newSnippet.type, example);
            // An update for an id that is not in the list is ignored, and no Update is raised.
            Snippet oldSnippet = FindSnippet(l, newSnippet.id);
            if (oldSnippet == null)
                return;

            // The new snippet replaces the old one at the same index, so menu order is kept.
            int i = l.IndexOf(oldSnippet);
            l[i] = newSnippet;
            FireUpdate();
        }

        public Snippet GetMacro()
        {
            return snippets.GetMacro();
        }

        public void SetMacro(Snippet macro)
        {
            snippets.SetMacro(macro);
            FireUpdate();
        }

        public void DeleteCommand(uint id)
        {
            List<Snippet> l = snippets.GetCommands();
            // When no snippet has the id, FindSnippet returns null and Remove finds nothing. The
            // list is unchanged, but Update still fires.
            l.Remove(FindSnippet(l, id));
            FireUpdate();
        }

        public void DeleteExtension(uint id)
        {
            List<Snippet> l = snippets.GetExtensions();
            l.Remove(FindSnippet(l, id));
            FireUpdate();
        }

        public void DeleteCommonCode(uint id)
        {
            List<Snippet> l = snippets.GetCommonCode();
            l.Remove(FindSnippet(l, id));
            FireUpdate();
        }

        public void ChangeExtensionStatus(uint id, bool enabled)
        {
            // The id must exist. A missing id leaves FindSnippet returning null, and setting
            // enabled then throws.
            FindSnippet(snippets.GetExtensions(), id).enabled = enabled;
            FireUpdate();
        }

        public void ChangeExampleExtensionStatus(uint id, bool enabled)
        {
            FindSnippet(examples.GetExtensions(), id).enabled = enabled;
            FireUpdate();
        }

        public void SortCommands()
        {
            // Ampersands are dropped only for ordering, so "&Build" sorts as "Build". The stored
            // names keep them.
            snippets.SetCommands(snippets.GetCommands().OrderBy(c => c.name.Replace("&", "")).ToList());
            FireUpdate();
        }

        public void ReorderCommands(int sourceIndex, int targetIndex)
        {
            Reorder(GetCommands(), sourceIndex, targetIndex);
        }

        public void SortExtensions()
        {
            snippets.SetExtensions(snippets.GetExtensions().OrderBy(c => c.name).ToList());
            FireUpdate();
        }

        public void ReorderExtensions(int sourceIndex, int targetIndex)
        {
            Reorder(GetExtensions(), sourceIndex, targetIndex);
        }

        public void SortCommonCode()
        {
            snippets.SetCommonCode(snippets.GetCommonCode().OrderBy(c => c.name).ToList());
            FireUpdate();
        }

        public void ReorderCommonCode(int sourceIndex, int targetIndex)
        {
            Reorder(GetCommonCode(), sourceIndex, targetIndex);
        }

        public void InitAllSnippets(Snippets snippets_)
        {
            // Swaps the whole set without raising Update. Listeners built before this call keep
            // showing the old lists until the next change.
            snippets = snippets_;
        }

        public void InitExamples(Snippets snippets_)
        {
            examples = snippets_;
        }

        public void Import(Snippets externalSnippets)
        {
            // Imported commands keep their ids only when the user has no commands yet. Otherwise
            // each gets the lowest free id. Importing stops as soon as the limit is reached, so
            // later commands are dropped.
            bool emptySnippets = GetCommands().Count == 0;
            foreach (var c in externalSnippets.GetCommands())
            {
                if (GetCommands().Count >= Limits.MaxCommands())
                    break;
                if (!emptySnippets)
                    c.id = GetNewCommandID();
                GetCommands().Add(c);
            }

            foreach (var e in externalSnippets.GetExtensions())
            {
                if (GetExtensions().Count >= Limits.MaxExtensions())
                    break;
                // Extensions are always renumbered, and they stop at Limits.MaxExtensions.
                e.id = GetNewExtensionID();
                GetExtensions().Add(e);
            }

            // Common code is imported only in the professional edition, with no count limit.
            if (Limits.IsProfessionalEdition())
            {
                foreach (var c in externalSnippets.GetCommonCode())
                {
                    c.id = GetNewCommonCodeID();
                    GetCommonCode().Add(c);
                }
            }

            FireUpdate();
        }

        public Snippets GetAllSnippets()
        {
            return snippets;
        }

        public List<Snippet> GetCommands()
        {
            return snippets.GetCommands();
        }

        public List<Snippet> GetExtensions()
        {
            return snippets.GetExtensions();
        }

        public List<Snippet> GetCommonCode()
        {
            return snippets.GetCommonCode();
        }

        public List<Snippet> GetCommandExamples()
        {
            return examples.GetCommands();
        }

        public List<Snippet> GetExtensionExamples()
        {
            return examples.GetExtensions();
        }

        public int GetCommandsCount()
        {
            return GetCommands().Count;
        }

        public int GetExtensionsCount()
        {
            return GetExtensions().Count;
        }

        public Snippet GetCommand(uint id)
        {
            return FindSnippet(snippets.GetCommands(), id);
        }

        public Snippet GetExtension(uint id)
        {
            return FindSnippet(snippets.GetExtensions(), id);
        }

        public Snippet GetCommonCode(uint id)
        {
            return FindSnippet(snippets.GetCommonCode(), id);
        }

        public Snippet GetExampleCommand(uint id)
        {
            return FindSnippet(examples.GetCommands(), id);
        }

        public Snippet GetExampleExtension(uint id)
        {
            return FindSnippet(examples.GetExtensions(), id);
        }

        public GlobalSettings GetGlobalSettings()
        {
            return globalSettings;
        }

        public void SetGlobalSettings(GlobalSettings globalSettings_)
        {
            globalSettings = globalSettings_;
        }


        void FireUpdate()
        {
            if (Update != null)
                Update();
        }

        /// <summary>
        /// Returns the lowest unused id starting at 1. Ids {1,2,4} give 3. Ids {1,2,3} run the loop
        /// to its end and give 4. An empty list gives 1.
        /// </summary>
        static uint GetNewID(List<Snippet> list)
        {
            uint i;
            for(i = 1; i <= list.Count; ++i)
                if (FindSnippet(list, i) == null)
                    break;
            return i;
        }

        static Snippet FindSnippet(List<Snippet> list, uint id)
        {
            foreach (var x in list)
                if (x.id == id)
                    return x;
            return null;
        }

        List<Snippet> SelectList(SnippetType type, bool example)
        {
            // Picks the example or user set first, then the list for the type. An unknown type
            // throws.
            Snippets p = example ? examples : snippets;
            switch (type)
            {
                case SnippetType.Command: return p.GetCommands();
                case SnippetType.Extension: return p.GetExtensions();
                case SnippetType.CommonCode: return p.GetCommonCode();
                default: throw ExceptionHandler.FailException();
            }
        }

        void Reorder(List<Snippet> list, int sourceIndex, int targetIndex)
        {
            // The target index applies to the list after removal. For example, [A,B,C] with source
            // 0 and target 2 becomes [B,C] and then [B,C,A].
            Snippet c = list[sourceIndex];
            list.RemoveAt(sourceIndex);
            list.Insert(targetIndex, c);
            FireUpdate();
        }
    }
}
