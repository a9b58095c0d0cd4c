using System.Collections.Generic;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Windows.Forms;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// The code editing part of the edit snippet window.
    /// </summary>
    public interface ICodeEditor
    {
        string GetText();
        void ResetSnippet(Snippet s);
        void ClearModified();
        void NavigateTo(int line, int column);
        object GetUIControl();
        void UpdateSnippetReferences(List<string> snippetReferences);
    }

    /// <summary>
    /// What the edit snippet tool window forwards to the code editor: keys, commands and find.
    /// </summary>
    public interface ICodeEditorAdapter
    {
        bool PreProcessMessage(ref Message m);
        bool Exec(ref System.Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, System.IntPtr pvaIn, System.IntPtr pvaOut, out int result);
        bool QueryStatus(ref System.Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, System.IntPtr pCmdText, out int result);
        void Close();
        IVsFindTarget GetFindTarget();
        IVsFindTarget2 GetFindTarget2();
    }
}
