/*
 * A small window whose text comes from the constructor argument; callers show it as a busy
 * indicator and close it themselves.
 */
using System.Windows;
using System.Windows.Controls;

namespace PC_Optimisation_Interface.MVVM.View
{
    /// <summary>
    /// Interaction logic for LoadingWindowView.xaml
    /// </summary>
    public partial class LoadingWindowView : Window
    {
        public LoadingWindowView(string displayMessage)
        {
            InitializeComponent();

            DisplayTextBlock.Text = displayMessage;
        }
    }
}
