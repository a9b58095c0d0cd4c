/*
 * Takes a snapshot of the Visual Studio Find object's settings and later replays it as macro
 * source. ToExecutableStatements emits one assignment per setting to DTE.Find, in C# or VB syntax.
 * It then emits a call to Execute that shows a message box and returns when nothing is found. Enum
 * settings are written as qualified member names, and strings and booleans go through MacroUtils,
 * so the generated code compiles in the chosen language.
 */
using System;
using System.Collections.Generic;
using EnvDTE;

namespace MideDex.VisualCommander {

public class MacroFind : IMacroCommand
{
    private vsFindAction action;
    private bool backwards;
    private string filesOfType;
    private string findWhat;
    private bool keepModifiedDocumentsOpen;
    private bool matchCase;
    private bool matchInHiddenText;
    private bool matchWholeWord;
    private vsFindPatternSyntax patternSyntax;
    private string replaceWith;
    private vsFindResultsLocation resultsLocation;
    private string searchPath;
    private bool searchSubfolders;
    private vsFindTarget target;

    /// <summary>
    /// Each setting is stored in a field at construction, so later changes to the live Find object
    /// don't alter the recorded search.
    /// </summary>
    public MacroFind(Find find)
    {
        this.action = find.Action;
        this.backwards = find.Backwards;
        this.filesOfType = find.FilesOfType;
        this.findWhat = find.FindWhat;
        this.keepModifiedDocumentsOpen = find.KeepModifiedDocumentsOpen;
        this.matchCase = find.MatchCase;
        this.matchInHiddenText = find.MatchInHiddenText;
        this.matchWholeWord = find.MatchWholeWord;
        this.patternSyntax = find.PatternSyntax;
        this.replaceWith = find.ReplaceWith;
        this.resultsLocation = find.ResultsLocation;
        this.searchPath = find.SearchPath;
        this.searchSubfolders = find.SearchSubfolders;
        this.target = find.Target;
    }

    public List<string> ToExecutableStatements(Language lang)
    {
        var eol = MacroUtils.EndOfLineSuffix(lang);
        var res = new List<string>();
        // Blank lines before and after set the recorded find apart from neighbouring statements.
        res.Add("");
        // An enum's ToString yields its member name, for example
        // EnvDTE.vsFindAction.vsFindActionFind.
        res.Add("DTE.Find.Action = EnvDTE.vsFindAction." + this.action + eol);
        res.Add("DTE.Find.Backwards = " + MacroUtils.CreateBoolLiteral(this.backwards, lang) + eol);
        res.Add("DTE.Find.FilesOfType = " + MacroUtils.CreateStringLiteral(this.filesOfType, lang) + eol);
        res.Add("DTE.Find.FindWhat = " + MacroUtils.CreateStringLiteral(this.findWhat, lang) + eol);
        res.Add("DTE.Find.KeepModifiedDocumentsOpen = " + MacroUtils.CreateBoolLiteral(this.keepModifiedDocumentsOpen, lang) + eol);
        res.Add("DTE.Find.MatchCase = " + MacroUtils.CreateBoolLiteral(this.matchCase, lang) + eol);
        res.Add("DTE.Find.MatchInHiddenText = " + MacroUtils.CreateBoolLiteral(this.matchInHiddenText, lang) + eol);
        res.Add("DTE.Find.MatchWholeWord = " + MacroUtils.CreateBoolLiteral(this.matchWholeWord, lang) + eol);
        res.Add("DTE.Find.PatternSyntax = EnvDTE.vsFindPatternSyntax." + this.patternSyntax + eol);
        res.Add("DTE.Find.ReplaceWith = " + MacroUtils.CreateStringLiteral(this.replaceWith, lang) + eol);
        res.Add("DTE.Find.ResultsLocation = EnvDTE.vsFindResultsLocation." + this.resultsLocation + eol);
        res.Add("DTE.Find.SearchPath = " + MacroUtils.CreateStringLiteral(this.searchPath, lang) + eol);
        res.Add("DTE.Find.SearchSubfolders = " + MacroUtils.CreateBoolLiteral(this.searchSubfolders, lang) + eol);
        res.Add("DTE.Find.Target = EnvDTE.vsFindTarget." + this.target + eol);

        // The searched text is folded into the message and escaped as a whole. The four leading
        // spaces indent the statement inside the generated if block.
        string msgStmt = "    System.Windows.MessageBox.Show("
            + MacroUtils.CreateStringLiteral("The following specified text was not found: " + this.findWhat, lang)
            + ", \"Find\")" + eol;

        // Any language other than C# gets VB syntax, with = for comparison and If...Then...End If.
        // The generated return skips the statements that follow when the search fails.
        if (lang == Language.CS)
        {
            res.Add("if (DTE.Find.Execute() == EnvDTE.vsFindResult.vsFindResultNotFound)");
            res.Add("{");
            res.Add(msgStmt);
            res.Add("    return;");
            res.Add("}");
        }
        else
        {
            res.Add("If (DTE.Find.Execute() = EnvDTE.vsFindResult.vsFindResultNotFound) Then");
            res.Add(msgStmt);
            res.Add("    return");
            res.Add("End If");
        }

        res.Add("");

        return res;
    }
}

} // namespace
