/*
 * Groups a user's snippets into command, extension and common-code lists plus one macro snippet.
 * The getters hand out the live lists, so callers such as ExportDialog add to them directly. The
 * setters replace a list or the macro outright.
 */
using System.Collections.Generic;

namespace MideDex.VisualCommander
{
    public class Snippets
    {
        List<Snippet> commands;
        List<Snippet> extensions;
        List<Snippet> commonCode;
        Snippet macro;

        public Snippets()
        {
            commands = new List<Snippet>();
            extensions = new List<Snippet>();
            commonCode = new List<Snippet>();
            // The default macro is a VB v4 command named "Temporary macro" with id 0.
            macro = new Snippet();
            macro.type = SnippetType.Command;
            macro.id = 0;
            macro.name = "Temporary macro";
            macro.lang = Language.VB;
            macro.langVersion = LanguageVersion.v4;
        }

        public List<Snippet> GetCommands()
        {
            return commands;
        }

        public void SetCommands(List<Snippet> newCommands)
        {
            commands = newCommands;
        }

        public List<Snippet> GetExtensions()
        {
            return extensions;
        }

        public void SetExtensions(List<Snippet> newExtensions)
        {
            extensions = newExtensions;
        }

        public List<Snippet> GetCommonCode()
        {
            return commonCode;
        }

        public void SetCommonCode(List<Snippet> newCommonCode)
        {
            commonCode = newCommonCode;
        }

        public Snippet GetMacro()
        {
            return macro;
        }

        /// <summary>
        /// Accepts null, which ExportDialog uses to leave the macro out of an export, so GetMacro
        /// can return null.
        /// </summary>
        public void SetMacro(Snippet newMacro)
        {
            macro = newMacro;
        }
    }
}
