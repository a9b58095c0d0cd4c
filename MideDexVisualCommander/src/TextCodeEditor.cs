/*
 * Presents a snippet's code in a multi-line WPF TextBox set up for code: Return and Tab are taken
 * as input, scroll bars appear only when needed, and the text uses Consolas.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace MideDex.VisualCommander {
    /// <summary>
    /// Plain TextBox fallback editor. Navigation moves the caret; modification tracking and
    /// reference updates do nothing here.
    /// </summary>
    class TextCodeEditor : ICodeEditor {
        TextBox textBox;
        public TextCodeEditor( Snippet s ) {
            textBox = new TextBox();
            textBox.AcceptsReturn = true;
            textBox.AcceptsTab = true;
            textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            textBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            textBox.FontFamily = new FontFamily( "Consolas" );
            // Scales whatever size the TextBox already has, so a size of 12 becomes 14.4.
            textBox.FontSize *= 1.2;
            textBox.Text = s.code;
        }

        public string GetText() {
            return textBox.Text;
        }

        public void ResetSnippet( Snippet s ) {
            textBox.Text = s.code;
        }

        public void ClearModified() {
        }

        public void NavigateTo( int line, int column ) {
            textBox.CaretIndex = textBox.GetCharacterIndexFromLineIndex( line ) + column;
            textBox.ScrollToLine( line );
            textBox.Focus();
        }

        public object GetUIControl() {
            return textBox;
        }

        public void UpdateSnippetReferences( List<string> snippetReferences ) {
        }
    }
}
