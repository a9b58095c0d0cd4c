/*
 * Null-object adapter for the plain text editor. It claims no messages or commands, returning
 * false with result 0 so callers keep their own handling, and it returns null for both find target
 * interfaces.
 */
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Windows.Forms;

namespace MideDex.VisualCommander {
    class TextCodeEditorAdapter : ICodeEditorAdapter {
        public bool PreProcessMessage( ref Message m ) {
            return false;
        }

        public bool Exec( ref System.Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, System.IntPtr pvaIn, System.IntPtr pvaOut, out int result ) {
            result = 0;
            return false;
        }

        public bool QueryStatus( ref System.Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, System.IntPtr pCmdText, out int result ) {
            result = 0;
            return false;
        }

        public void Close() {
        }

        public IVsFindTarget GetFindTarget() {
            return null;
        }

        public IVsFindTarget2 GetFindTarget2() {
            return null;
        }
    }
}
