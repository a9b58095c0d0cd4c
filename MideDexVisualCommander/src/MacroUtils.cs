/*
 * Formats values as literals for generated C# or VB code. C# verbatim strings and VB strings both
 * escape a quote by doubling it, so one Replace serves both languages: say "hi" becomes @"say
 * ""hi""" in C#.
 */
using System;

namespace MideDex.VisualCommander {
class MacroUtils
{
    public static string CreateStringLiteral(string s, Language lang)
    {
        string verbatim = lang == Language.CS ? "@" : "";
        return verbatim + "\"" + s.Replace("\"", "\"\"") + "\"";
    }

    public static string CreateBoolLiteral(bool b, Language lang)
    {
        // bool.ToString gives True or False, which is valid in VB. C# needs lowercase.
        string boolLiteral = b.ToString();
        if (lang == Language.CS)
        {
            boolLiteral = boolLiteral.ToLowerInvariant();
        }
        return boolLiteral;
    }

    public static string EndOfLineSuffix(Language lang)
    {
        return lang == Language.CS ? ";" : "";
    }
}

} // namespace
