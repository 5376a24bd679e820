/*
 * Shows six buttons that each apply an OBS stream preset, and keeps a last-executed time under
 * each button up to date. While the control is loaded, a background loop asks the main window's
 * ReadExecutionLogTask for each button's time every 100 ms. It writes each time into a text block
 * inside that button's template, on the UI thread. Unloading cancels the loop and awaits its exit.
 * Each click asks for confirmation and then passes a fixed pair of file names and the OBS profile
 * folder to ScriptExecuter, with every button disabled for the duration.
 */
using Azure.Storage.Blobs.Models;
using PC_Optimisation_Interface.Authentication;
using PC_Optimisation_Interface.ReadExecutionLogTasks;
using PC_Optimisation_Interface.Script_Execution;
using PC_Optimisation_Interface.Theme;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text.Json.Nodes;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shell;
using System.Threading;

namespace PC_Optimisation_Interface.MVVM.View
{
    /// <summary>
    /// Interaction logic for StreamSettingsView.xaml
    /// </summary>
    public partial class StreamSettingsView : UserControl
    {
        /// <summary>
        /// Created anew on every Loaded, so each load starts a fresh loop; Unloaded cancels the
        /// current one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Kept so that Unloaded can await the loop's exit.
        /// </summary>
        private Task _backgroundTask;
        // Store your connection string as a constant or configuration setting
        private readonly string connectionString = "EoreHqgsrlqw@kwwsv=22sfrswl1eore1fruh1zlqgrzv1qhw2>TxhxhHqgsrlqw@kwwsv=22sfrswl1txhxh1fruh1zlqgrzv1qhw2>IlohHqgsrlqw@kwwsv=22sfrswl1iloh1fruh1zlqgrzv1qhw2>WdeohHqgsrlqw@kwwsv=22sfrswl1wdeoh1fruh1zlqgrzv1qhw2>VkduhgDffhvvVljqdwxuh@vy@5355044035)vv@e)vuw@fr)vs@uowi{)vh@538803505;W56=36=6;])vw@535803505;W48=36=6;])vls@31313130588158815881588)vsu@kwwsv)vlj@M84Jt648Tx}57(5Et6j(5ENkt;Kp{;veQLzWPvXmU[3E<n3(6G";

        public StreamSettingsView()
        {
            InitializeComponent();

            // Loaded and Unloaded can fire more than once as the control enters and leaves the
            // tree. For that reason the loop is started and stopped in these handlers rather than
            // in the constructor.
            this.Loaded += UserControl_Loaded;
            this.Unloaded += UserControl_Unloaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _backgroundTask = RunBackgroundTask(_cancellationTokenSource.Token);
        }

        /// <summary>
        /// Polls until cancelled. An exception from one refresh is logged and the loop continues,
        /// so a failing tick does not stop later updates. Cancellation during Task.Delay throws
        /// OperationCanceledException and breaks out of the loop; cancellation between ticks is
        /// caught by the while check.
        /// </summary>
        private async Task RunBackgroundTask(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // The first refresh runs immediately on load, before the first delay.
                    getLastExecutionTime();

                    await Task.Delay(100, token); // Wait for 100ms or cancel event
                }
                catch (OperationCanceledException)
                {
                    // Task was canceled, exit loop
                    break;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception in StreamSettingsView background task: " + ex.Message);
                }
            }
        }

        private void getLastExecutionTime()
        {
            // Invoke blocks the loop until the UI thread has run the update, because template
            // parts and TextBlocks may only be touched on the dispatcher thread.
            Application.Current.Dispatcher.Invoke(() => {
                // Each button's Content string is the key used to look up its time, and the click
                // handlers pass the same string to DownloadAndExecuteScript. Relabelling a button
                // therefore changes which entries it shows. If a template has not been applied
                // yet, FindName returns null and setting Text throws. RunBackgroundTask logs that
                // and retries on the next tick.
                ReadExecutionLogTask logTask = MainWindow.GetMainWindow().ReadExecutionLogTask;

                ((TextBlock)Button_1.Template.FindName("LastExecutedTimeTextBlock", Button_1)).Text = logTask.GetLastExecutedTimeDetailedButton(Button_1.Content.ToString());
                ((TextBlock)Button_2.Template.FindName("LastExecutedTimeTextBlock", Button_2)).Text = logTask.GetLastExecutedTimeDetailedButton(Button_2.Content.ToString());
                ((TextBlock)Button_3.Template.FindName("LastExecutedTimeTextBlock", Button_3)).Text = logTask.GetLastExecutedTimeDetailedButton(Button_3.Content.ToString());
                ((TextBlock)Button_4.Template.FindName("LastExecutedTimeTextBlock", Button_4)).Text = logTask.GetLastExecutedTimeDetailedButton(Button_4.Content.ToString());
                ((TextBlock)Button_5.Template.FindName("LastExecutedTimeTextBlock", Button_5)).Text = logTask.GetLastExecutedTimeDetailedButton(Button_5.Content.ToString());
                ((TextBlock)Button_6.Template.FindName("LastExecutedTimeTextBlock", Button_6)).Text = logTask.GetLastExecutedTimeDetailedButton(Button_6.Content.ToString());
            });
        }

        /// <summary>
        /// Awaiting rather than blocking keeps the UI thread free, which the loop's
        /// Dispatcher.Invoke needs in order to finish its current step. The null checks cover an
        /// Unloaded that arrives before any Loaded.
        /// </summary>
        private async void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSource?.Cancel();
            if (_backgroundTask != null)
            {
                await _backgroundTask;
            }
        }

        /// <summary>
        /// All six handlers follow this pattern and differ only in the file pair and in whose
        /// Content is passed. The buttons stay disabled across both the confirmation and the
        /// download.
        /// </summary>
        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);

            OutputDialogOption optionDialog = new OutputDialogOption("This will overwrite your current OBS stream settings. Do you want to continue?", null, null);
            optionDialog.Owner = MainWindow.GetMainWindow();

            // ShowDialog returns bool?, and comparing it with true treats both false and null as a
            // cancel.
            if (optionDialog.ShowDialog() == true)
            {
                // User confirmed they want to continue
                ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
                // Targets the OBS profile named Untitled under the roaming AppData folder.
                string profileFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obs-studio", "basic", "profiles", "Untitled");

                // The list names the two settings files for this preset. The button's Content is
                // the same string getLastExecutionTime uses to look up this button's time. The
                // empty string, true and "OBSSettings" are forwarded unchanged.
                await scriptExecuter.DownloadAndExecuteScript(new List<string> { "basic_NVIDIA_MIN.ini", "streamEncoder_NVIDIA_MIN.json" }, Button_1.Content.ToString(), profileFilePath, "", true, "OBSSettings");
            }

            ToggleButtons(true);
        }
        /// <summary>
        /// Same flow as Button1_Click, using the NVIDIA REC file pair.
        /// </summary>
        private async void Button2_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);

            OutputDialogOption optionDialog = new OutputDialogOption("This will overwrite your current OBS stream settings. Do you want to continue?", null, null);
            optionDialog.Owner = MainWindow.GetMainWindow();

            if (optionDialog.ShowDialog() == true)
            {
                // User confirmed they want to continue
                ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
                string profileFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obs-studio", "basic", "profiles", "Untitled");

                await scriptExecuter.DownloadAndExecuteScript(new List<string> { "basic_NVIDIA_REC.ini", "streamEncoder_NVIDIA_REC.json" }, Button_2.Content.ToString(), profileFilePath, "", true, "OBSSettings");
            }

            ToggleButtons(true);
        }
        /// <summary>
        /// Same flow as Button1_Click, using the NVIDIA HIGH file pair.
        /// </summary>
        private async void Button3_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);

            OutputDialogOption optionDialog = new OutputDialogOption("This will overwrite your current OBS stream settings. Do you want to continue?", null, null);
            optionDialog.Owner = MainWindow.GetMainWindow();

            if (optionDialog.ShowDialog() == true)
            {
                // User confirmed they want to continue
                ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
                string profileFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obs-studio", "basic", "profiles", "Untitled");

                await scriptExecuter.DownloadAndExecuteScript(new List<string> { "basic_NVIDIA_HIGH.ini", "streamEncoder_NVIDIA_HIGH.json" }, Button_3.Content.ToString(), profileFilePath, "", true, "OBSSettings");
            }

            ToggleButtons(true);
        }
        /// <summary>
        /// Same flow as Button1_Click, using the AMD MIN file pair.
        /// </summary>
        private async void Button4_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);

            OutputDialogOption optionDialog = new OutputDialogOption("This will overwrite your current OBS stream settings. Do you want to continue?", null, null);
            optionDialog.Owner = MainWindow.GetMainWindow();

            if (optionDialog.ShowDialog() == true)
            {
                // User confirmed they want to continue
                ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
                string profileFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obs-studio", "basic", "profiles", "Untitled");

                await scriptExecuter.DownloadAndExecuteScript(new List<string> { "basic_AMD_MIN.ini", "streamEncoder_AMD_MIN.json" }, Button_4.Content.ToString(), profileFilePath, "", true, "OBSSettings");
            }

            ToggleButtons(true);
        }
        /// <summary>
        /// Same flow as Button1_Click, using the AMD REC file pair.
        /// </summary>
        private async void Button5_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);

            OutputDialogOption optionDialog = new OutputDialogOption("This will overwrite your current OBS stream settings. Do you want to continue?", null, null);
            optionDialog.Owner = MainWindow.GetMainWindow();

            if (optionDialog.ShowDialog() == true)
            {
                // User confirmed they want to continue
                ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
                string profileFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obs-studio", "basic", "profiles", "Untitled");

                await scriptExecuter.DownloadAndExecuteScript(new List<string> { "basic_AMD_REC.ini", "streamEncoder_AMD_REC.json" }, Button_5.Content.ToString(), profileFilePath, "", true, "OBSSettings");
            }

            ToggleButtons(true);
        }
        /// <summary>
        /// Same flow as Button1_Click, using the AMD HIGH file pair.
        /// </summary>
        private async void Button6_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);

            OutputDialogOption optionDialog = new OutputDialogOption("This will overwrite your current OBS stream settings. Do you want to continue?", null, null);
            optionDialog.Owner = MainWindow.GetMainWindow();

            if (optionDialog.ShowDialog() == true)
            {
                // User confirmed they want to continue
                ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
                string profileFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obs-studio", "basic", "profiles", "Untitled");

                await scriptExecuter.DownloadAndExecuteScript(new List<string> { "basic_AMD_HIGH.ini", "streamEncoder_AMD_HIGH.json" }, Button_6.Content.ToString(), profileFilePath, "", true, "OBSSettings");
            }

            ToggleButtons(true);
        }
        /// <summary>
        /// Walks the whole visual tree below this control, so every Button is toggled, including
        /// any inside templates, not only the six presets.
        /// </summary>
        private void ToggleButtons(bool isEnabled)
        {
            foreach (var child in FindVisualChildren<Button>(this))
            {
                child.IsEnabled = isEnabled;
            }
        }
        /// <summary>
        /// Depth-first and pre-order: a matching child is yielded before its own descendants. The
        /// iterator is lazy, so the tree is walked only as the caller enumerates. A null root
        /// yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // The child count is read again on each pass, and recursion continues into
                // non-matching children, so buttons nested under panels are still found.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T visual)
                    {
                        yield return visual;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

    }
}
