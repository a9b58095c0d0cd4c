/*
 * Static helpers shared by the dialogs: they build data-bound grid columns, map a ListView
 * selection back to item positions, and show an open-file prompt filtered to .vcmd files. The
 * prompt returns the chosen path, or null when the user cancels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MideDex.VisualCommander {

class DialogHelper
{
    public static void AddColumn(GridViewColumnCollection columns, string name, string bindingName)
    {
        GridViewColumn gvc = new GridViewColumn();
        gvc.Header = name;
        // Each cell shows the property named by bindingName on the row's item, read through WPF
        // data binding.
        gvc.DisplayMemberBinding = new Binding(bindingName);
        columns.Add(gvc);
    }

    public static List<int> SelectedItemIndexes(ListView listView)
    {
        List<int> res = new List<int>();

        // Indexes follow the order of SelectedItems. If one object sits in Items twice, IndexOf
        // returns its first position both times.
        foreach (var item in listView.SelectedItems)
        {
            res.Add(listView.Items.IndexOf(item));
        }

        return res;
    }

    public static string FileDialogFilter()
    {
        return "Visual Commander (*.vcmd)|*.vcmd|All files|*.*";
    }

    public static void ShowNoSnippetFound(Snippet snippet)
    {
        MessageBox.Show("No implementation found.",
            snippet.name + " execution error",
            MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public static string GetImportFileName()
    {
        using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
        {
            openFileDialog.Filter = FileDialogFilter();
            // Cancelling or closing the dialog yields null, so callers must check before using the
            // path.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return openFileDialog.FileName;
            }
            else
            {
                return null;
            }
        }
    }
}

} // namespace
