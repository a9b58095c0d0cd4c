/*
 * Lets the user edit a list of assembly references, one per line, and hands back the edited list
 * after OK.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MideDex.VisualCommander
{
    public partial class ReferencesDialog : Window
    {
        List<string> assemblies;

        public ReferencesDialog(List<string> assemblies)
        {
            InitializeComponent();

            string s = "";
            foreach (string assembly in assemblies)
            {
                if (s.Length > 0) s += Environment.NewLine;
                s += assembly;
            }
            textBoxReferences.Text = s;
        }

        public List<string> GetReferences()
        {
            // Returns the list built in buttonOK_Click; the constructor never assigns this field,
            // so before OK it is null.
            return assemblies;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Splitting on both \r and \n with empty entries removed turns "a\r\n\r\nb" into
                // [a, b]. Lines are not trimmed, so a line of spaces stays as an entry.
                assemblies = new List<string>(textBoxReferences.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                DialogResult = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }
    }
}
