/*
 * A single user snippet holding its id, name, source code, referenced assemblies, kind, language
 * and version, and build flags. New snippets default to an enabled C# v4 command with no
 * references and no debug information.
 */
using VisualCommanderExt;
using System.Collections.Generic;

namespace MideDex.VisualCommander
{
    public class Snippet
    {
        public uint id;
        public string name;
        public string code;
        public List<string> referencedAssemblies;
        public SnippetType type;
        public Language lang;
        public string langVersion;
        public bool enabled;
        public bool includeDebugInformation;

        public Snippet()
        {
            id = 0;
            name = "";
            code = "";
            referencedAssemblies = new List<string>();
            type = SnippetType.Command;
            lang = Language.CS;
            langVersion = LanguageVersion.v4;
            enabled = true;
            includeDebugInformation = false;
        }

        /// <summary>
        /// The references list is copied, so the clone's list can be edited without changing the
        /// original; the other fields are values or immutable strings.
        /// </summary>
        public Snippet Clone()
        {
            return new Snippet {
                id = id,
                name = name,
                code = code,
                referencedAssemblies = new List<string>(referencedAssemblies),
                type = type,
                lang = lang,
                langVersion = langVersion,
                enabled = enabled,
                includeDebugInformation = includeDebugInformation
            };
        }
    }
}
