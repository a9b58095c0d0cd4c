/*
 * Collects a name and a registration key, checks both, and closes with a true dialog result only
 * when both checks pass.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace MideDex.VisualCommander
{
    public partial class RegistrationDialog : Window
    {
        RegistrationInformation info;

        public RegistrationDialog()
        {
            InitializeComponent();
            helpLink.Click += OnHelp;
        }

        public RegistrationInformation GetRegistrationInformation()
        {
            return info;
        }

        private void buttonRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // info is set before the checks, so after a rejected attempt it holds the rejected
                // values; only a true dialog result marks it as accepted.
                info = new RegistrationInformation(textBoxName.Text.Trim(), textBoxKey.Text.Trim());
                if (info.name.Length == 0)
                {
                    System.Windows.MessageBox.Show("Please enter the name.", "Registration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Verify reports a bad key by throwing; its message is shown and the dialog stays
                // open for another attempt.
                try
                {
                    ProfessionalRegistration.Verify(info.key);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Registration", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                DialogResult = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        private void OnHelp(object sender, RoutedEventArgs args)
        {
            try
            {
                // Opens the help page through the shell.
                Process.Start("https://vendor.example/visual-commander/professional_edition.html");
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }
    }
}
