/*
 * Same message-and-optional-link window as OutputDialogMessage, with a Cancel button added so the
 * caller can read a yes or no choice from the dialog result.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;

namespace PC_Optimisation_Interface.Theme
{
    public partial class OutputDialogOption : Window
    {
        /// <summary>
        /// Leave this true only when the window is shown with ShowDialog, because setting
        /// DialogResult on a window opened with Show throws InvalidOperationException.
        /// </summary>
        public bool IsDialogLaunched { get; set; } = true;

        public OutputDialogOption(string message, string hyperlinkText = null, string hyperlinkUrl = null)
        {
            InitializeComponent();
            SetupDialogMessage(message, hyperlinkText, hyperlinkUrl);
        }

        private void SetupDialogMessage(string message, string hyperlinkText, string hyperlinkUrl)
        {
            DialogMessageDisplay.Inlines.Clear();
            DialogMessageDisplay.Inlines.Add(new Run(message));

            // Both link arguments must be non-empty for a link to appear, and the URL must be
            // absolute for the Uri constructor to accept it.
            if (!string.IsNullOrEmpty(hyperlinkText) && !string.IsNullOrEmpty(hyperlinkUrl))
            {
                var hyperlink = new Hyperlink(new Run(hyperlinkText))
                {
                    NavigateUri = new System.Uri(hyperlinkUrl)
                };
                hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
                DialogMessageDisplay.Inlines.Add(hyperlink);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute hands the URL to the default handler instead of trying to run it as
            // a program.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsDialogLaunched)
            {
                DialogResult = true;
            }
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsDialogLaunched)
            {
                // A false result also ends ShowDialog, so the caller can tell Cancel from OK.
                DialogResult = false;
            }
            Close();
        }
    }
}
