using PC_Optimisation_Interface.MVVM.View;
using PC_Optimisation_Interface.MVVM.ViewModel;
using PC_Optimisation_Interface.ReadExecutionLogTasks;
using System;
using System.Windows;

namespace PC_Optimisation_Interface
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public ReadExecutionLogTask ReadExecutionLogTask { get; } = new ReadExecutionLogTask();

        public MainWindow()
        {
            InitializeComponent();
            ContentArea.Content = new DashboardViewModel();
        }

        public static MainWindow GetMainWindow()
        {
            return (MainWindow)Application.Current.MainWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReadExecutionLogTask.Start();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ReadExecutionLogTask.Stop();
        }

        // Each view model is shown through the DataTemplate that picks its view
        private void DashboardButton_Click(object sender, RoutedEventArgs e)
        {
            ContentArea.Content = new DashboardViewModel();
        }

        private void WindowsButton_Click(object sender, RoutedEventArgs e)
        {
            ContentArea.Content = new WindowsViewModel();
        }

        private void GpuButton_Click(object sender, RoutedEventArgs e)
        {
            ContentArea.Content = new GpuViewModel();
        }

        private void CleanHealthCheckButton_Click(object sender, RoutedEventArgs e)
        {
            ContentArea.Content = new CleanHealthCheckViewModel();
        }

        private void StreamSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            ContentArea.Content = new StreamSettingsViewModel();
        }

        private void ChatNowButton_Click(object sender, RoutedEventArgs e)
        {
            ChatNowWindowView chatWindow = new ChatNowWindowView
            {
                Owner = this
            };
            chatWindow.Show();
        }
    }
}
