/*
 * Converts a language and version pair to the combo box text "C# " or "VB " followed by the
 * version, parses that text back, and fills a combo box with the allowed choices.
 */
using System.Windows.Controls;

namespace MideDex.VisualCommander
{
    class LanguageUI
    {
        public static string ToString(Language lang, string langVersion)
        {
            return (lang == Language.CS ? "C#" : "VB") + " " + langVersion;
        }

        public static Language LangFromString(string lang)
        {
            // Parsing reverses ToString: the first two characters pick the language, and
            // everything from index 3 onward is the version.
            return lang.Substring(0, 2) == "C#" ? Language.CS : Language.VB;
        }

        public static string LangVersionFromString(string lang)
        {
            return lang.Substring(3);
        }

        public static void FillComboBox(ComboBox cb, bool showCS6, bool showCS8)
        {
            // C# v4 and VB v4 are always offered; the other C# versions appear only when their
            // flag is set.
            cb.Items.Add(ToString(Language.CS, LanguageVersion.v4));
            if (showCS6)
            {
                cb.Items.Add(ToString(Language.CS, LanguageVersion.v6));
            }
            if (showCS8)
            {
                cb.Items.Add(ToString(Language.CS, LanguageVersion.v8));
            }
            cb.Items.Add(ToString(Language.VB, LanguageVersion.v4));
        }
    }
}
