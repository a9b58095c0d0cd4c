/*
 * Exposes a VSCodeEditorAdapter through the ICodeEditor interface, passing text access, reset,
 * clearing of the modified state and navigation straight to it. It wraps the adapter's control in
 * a one-pixel grey border. When snippet references change, it merges them with the common-code
 * list held since construction, using the ReferenceManager, and hands the result to the adapter.
 */
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace MideDex.VisualCommander {
    class VSCodeEditor : ICodeEditor {
        VSCodeEditorAdapter adapter;
        ReferenceManager referenceManager;
        List<string> commonCode;

        public VSCodeEditor( VSCodeEditorAdapter adapter_, ReferenceManager referenceManager_, List<string> commonCode_ ) {
            adapter = adapter_;
            referenceManager = referenceManager_;
            commonCode = commonCode_;
        }

        public string GetText() {
            return adapter.GetText();
        }

        public void ResetSnippet( Snippet s ) {
            adapter.ResetSnippet( s );
        }

        public void ClearModified() {
            adapter.ClearModified();
        }

        public void NavigateTo( int line, int column ) {
            adapter.NavigateTo( line, column );
        }

        public object GetUIControl() {
            return new Border {
                BorderBrush = new SolidColorBrush( Color.FromRgb( 0xA0, 0xA0, 0xA0 ) ),
                BorderThickness = new System.Windows.Thickness( 1 ),
                Child = adapter.GetUIControl()
            };
        }

        public void UpdateSnippetReferences( List<string> snippetReferences ) {
            // commonCode is the same list object passed to the constructor, so changes made to
            // that list elsewhere are seen here.
            adapter.UpdateReferences( referenceManager.GetAllReferences( snippetReferences, commonCode ) );
        }
    }
}
