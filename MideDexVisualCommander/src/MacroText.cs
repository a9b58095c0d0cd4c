/*
 * Turns typed text into one macro statement that replaces the active document's selection. C#
 * needs a cast to EnvDTE.TextSelection because Selection is typed as object, while VB's late
 * binding reaches Text directly.
 */
using System.Collections.Generic;

namespace MideDex.VisualCommander {
class MacroText : IMacroCommand
{
    private string text;

    public MacroText(string text_)
    {
        this.text = text_;
    }

    public List<string> ToExecutableStatements(Language lang)
    {
        string selection = lang == Language.CS
            ? "(DTE.ActiveDocument.Selection as EnvDTE.TextSelection)"
            : "DTE.ActiveDocument.Selection";

        return new List<string>()
        {
            selection + ".Text = " +
                MacroUtils.CreateStringLiteral(text, lang) + MacroUtils.EndOfLineSuffix(lang)
        };
    }
}

} // namespace
