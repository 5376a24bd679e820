/*
 * Modal text prompt: OK stores the box text in UserInput with a true result, and Cancel stores an
 * empty string with false.
 */
using System.Windows;

namespace PC_Optimisation_Interface.Theme
{
    public partial class InputDialog : Window
    {
        public string UserInput { get; private set; }

        public InputDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            UserInput = InputTextBox.Text;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            UserInput = "";
            DialogResult = false;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Leaves DialogResult and UserInput unset, so ShowDialog returns false and UserInput
            // stays null unless it was set earlier.
            Close();
        }
    }
}
