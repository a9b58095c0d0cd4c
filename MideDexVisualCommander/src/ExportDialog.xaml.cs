/*
 * Lets the user pick which snippets to export and a target file. The constructor lists every
 * command, extension and common-code snippet by name, in that order, with all rows selected. The
 * export button asks for a file name and then builds a new Snippets object from the rows still
 * selected. The caller reads GetSelectedSnippets and GetFileName after the dialog returns true;
 * both stay null if the user never completes an export.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace MideDex.VisualCommander
{
    public partial class ExportDialog : Window
    {
        Snippets snippets;
        Snippets selectedSnippets;
        string fileName;

        public ExportDialog(Snippets snippets_)
        {
            snippets = snippets_;
            selectedSnippets = null;
            fileName = null;
            InitializeComponent();
            GridView gv = new GridView();
            listView1.View = gv;
            DialogHelper.AddColumn(gv.Columns, "Name", "Name");
            // Rows are added commands first, then extensions, then common code; buttonExport_Click
            // relies on this order to map row indexes back to snippets.
            foreach (Snippet command in snippets.GetCommands())
            {
                listView1.Items.Add(new ListItem(command.name));
            }
            foreach (Snippet extension in snippets.GetExtensions())
            {
                listView1.Items.Add(new ListItem(extension.name));
            }
            foreach (Snippet commonCode in snippets.GetCommonCode())
            {
                listView1.Items.Add(new ListItem(commonCode.name));
            }
            // Every row starts selected, so exporting without changes includes all snippets.
            listView1.SelectAll();
            listView1.Focus();
        }

        public Snippets GetSelectedSnippets()
        {
            return selectedSnippets;
        }

        public string GetFileName()
        {
            return fileName;
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.Filter = DialogHelper.FileDialogFilter();
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        fileName = dlg.FileName;
                    }
                    else
                    {
                        // Cancelling the file dialog leaves this dialog open and selectedSnippets
                        // unchanged.
                        return;
                    }
                }
                selectedSnippets = new Snippets();
                // The exported set carries no macro, so the temporary macro is left out of an
                // export.
                selectedSnippets.SetMacro(null);
                List<int> indexes = DialogHelper.SelectedItemIndexes(listView1);
                // One running index walks the three lists in row order. Example: with 2 commands
                // and 1 extension, the extension is row 2, so a selection of {0, 2} exports the
                // first command and the extension.
                int i = 0;
                foreach (Snippet command in snippets.GetCommands())
                {
                    if (indexes.Contains(i))
                    {
                        selectedSnippets.GetCommands().Add(command);
                    }
                    i++;
                }
                foreach (Snippet extension in snippets.GetExtensions())
                {
                    if (indexes.Contains(i))
                    {
                        selectedSnippets.GetExtensions().Add(extension);
                    }
                    i++;
                }
                foreach (Snippet commonCode in snippets.GetCommonCode())
                {
                    if (indexes.Contains(i))
                    {
                        selectedSnippets.GetCommonCode().Add(commonCode);
                    }
                    i++;
                }
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        /// <summary>
        /// Row object that exposes only the snippet name for display.
        /// </summary>
        private class ListItem
        {
            public ListItem(string name)
            {
                Name = name;
            }

            public string Name { get; set; }
        }
    }
}
