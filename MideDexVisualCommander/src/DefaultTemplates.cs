using System.Collections.Generic;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// The code a new snippet starts with, kept in Resources as cs_/vb_ + command, extension,
    /// common_code and macro.
    /// </summary>
    class DefaultTemplates
    {
        const string StatementsPlaceholder = "$statements$";

        public static string GetTemplate(Language lang, SnippetType type)
        {
            string name;
            switch (type)
            {
                case SnippetType.Command: name = "command"; break;
                case SnippetType.Extension: name = "extension"; break;
                case SnippetType.CommonCode: name = "common_code"; break;
                default: throw ExceptionHandler.FailException();
            }
            return GetResource(lang, name);
        }

        /// <summary>
        /// The macro template with the recorded statements as its Run body, one per line.
        /// </summary>
        public static string InstantiateMacro(Language lang, List<string> statements)
        {
            List<string> lines = new List<string>();
            foreach (string s in statements)
                lines.Add("        " + s);
            return GetResource(lang, "macro").Replace(StatementsPlaceholder, string.Join("\n", lines));
        }

        static string GetResource(Language lang, string name)
        {
            return Resources.ResourceManager.GetString((lang == Language.CS ? "cs_" : "vb_") + name, Resources.Culture);
        }
    }
}
