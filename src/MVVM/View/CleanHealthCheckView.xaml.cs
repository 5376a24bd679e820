/*
 * Shows a panel of seven cleanup and repair buttons and keeps each button's last-run time current.
 * Loaded starts a loop that redraws every button's time text about every 100 ms. The text comes
 * from the main window's execution log reader, looked up by the button's label. Unloaded cancels
 * that loop and waits for it to end. Each click handler disables all buttons, has a ScriptExecuter
 * fetch and run one or more named files under the name opti-scripts, then re-enables the buttons,
 * and two handlers first show a modal notice.
 */
using PC_Optimisation_Interface.ReadExecutionLogTasks;
using PC_Optimisation_Interface.Script_Execution;
using PC_Optimisation_Interface.Theme;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PC_Optimisation_Interface.MVVM.View
{
    public partial class CleanHealthCheckView : System.Windows.Controls.UserControl
    {
		/// <summary>
		/// Created anew on every Loaded event and cancelled on Unloaded; its token is the only
		/// thing that stops the refresh loop.
		/// </summary>
		private System.Threading.CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// The running refresh loop, kept so Unloaded can wait for it to finish after cancelling.
        /// </summary>
        private System.Threading.Tasks.Task _backgroundTask;

        /// <summary>
        /// Passed unchanged to every ScriptExecuter created below, together with the name
        /// opti-scripts.
        /// </summary>
        private readonly string connectionString = "EoreHqgsrlqw@kwwsv=22sfrswl1eore1fruh1zlqgrzv1qhw2>TxhxhHqgsrlqw@kwwsv=22sfrswl1txhxh1fruh1zlqgrzv1qhw2>IlohHqgsrlqw@kwwsv=22sfrswl1iloh1fruh1zlqgrzv1qhw2>WdeohHqgsrlqw@kwwsv=22sfrswl1wdeoh1fruh1zlqgrzv1qhw2>VkduhgDffhvvVljqdwxuh@vy@5355044035)vv@e)vuw@fr)vs@uowi{)vh@538803505;W56=36=6;])vw@535803505;W48=36=6;])vls@31313130588158815881588)vsu@kwwsv)vlj@M84Jt648Tx}57(5Et6j(5ENkt;Kp{;veQLzWPvXmU[3E<n3(6G";

		public CleanHealthCheckView()
        {
            InitializeComponent();
			// WPF can raise Loaded and Unloaded more than once for a control that is removed and
			// re-added, and each pair starts and stops its own loop.
			this.Loaded += UserControl_Loaded;
            this.Unloaded += UserControl_Unloaded;
		}

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A fresh source per load means the token cancelled on an earlier unload is never
            // reused.
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            // The method runs synchronously up to its first await, so the first refresh happens
            // before this handler returns.
            _backgroundTask = RunBackgroundTask(_cancellationTokenSource.Token);
        }

        private async System.Threading.Tasks.Task RunBackgroundTask(System.Threading.CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    getLastExecutionTime();
                    // Passing the token lets cancellation cut the 100 ms wait short by throwing
                    // OperationCanceledException, which ends the loop below.
                    await System.Threading.Tasks.Task.Delay(100, token);
                }
                catch (System.OperationCanceledException)
                {
                    // Cancellation is the normal exit, so it is not logged.
                    break;
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a missing template part, is written to the
                    // console and the loop goes on to its next pass.
                    Console.WriteLine("Exception in CleanHealthCheckView background task: " + ex.Message);
                }
            }
        }
		
		private void getLastExecutionTime()
        {
            // Invoke blocks until the update has run on the UI thread, the only thread allowed to
            // touch the buttons. For each button, FindName looks up the TextBlock named
            // LastExecutedTimeTextBlock inside its applied template. The button's label text is
            // the key given to GetLastExecutedTimeDetailedButton, so changing a label changes
            // which entry is shown. If a template lacks that part, FindName gives null, the cast
            // passes it through, and setting Text throws inside the loop's try.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var readExecutionLogTask = MainWindow.GetMainWindow().ReadExecutionLogTask;

                ((TextBlock)Button_1.Template.FindName("LastExecutedTimeTextBlock", Button_1)).Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(Button_1.Content.ToString());
                ((TextBlock)Button_2.Template.FindName("LastExecutedTimeTextBlock", Button_2)).Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(Button_2.Content.ToString());
                ((TextBlock)Button_3.Template.FindName("LastExecutedTimeTextBlock", Button_3)).Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(Button_3.Content.ToString());
                ((TextBlock)Button_4.Template.FindName("LastExecutedTimeTextBlock", Button_4)).Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(Button_4.Content.ToString());
                ((TextBlock)Button_5.Template.FindName("LastExecutedTimeTextBlock", Button_5)).Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(Button_5.Content.ToString());
                ((TextBlock)Button_6.Template.FindName("LastExecutedTimeTextBlock", Button_6)).Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(Button_6.Content.ToString());
                ((TextBlock)Button_7.Template.FindName("LastExecutedTimeTextBlock", Button_7)).Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(Button_7.Content.ToString());

            });
        }
		
        /// <summary>
        /// This is async void because it is an event handler. Cancel is issued first, then the rest
        /// of the handler waits until the loop has left its last pass.
        /// </summary>
        private async void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSource?.Cancel();
            if (_backgroundTask != null)
            {
                await _backgroundTask;
            }
        }

        //Delete Temporary Files
        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            // Disabling every button first keeps other scripts from being started from this panel
            // while this one runs.
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            // The button's label is the second argument, the same string the refresh loop uses for
            // its time lookup.
            await executer.DownloadAndExecuteScript(new List<string> { "Delete Temporary Files.cmd" }, Button_1.Content.ToString(), "", "", true, "");
			ToggleButtons(true);
        }

        //Delete Log Files
        private async void Button2_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            await executer.DownloadAndExecuteScript(new List<string> { "Delete Log Files.cmd" }, Button_2.Content.ToString(), "", "", true, "");
			ToggleButtons(true);
        }

        //Reduce Startup/Loading Times
        private async void Button3_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            await executer.DownloadAndExecuteScript(new List<string> { "RemovePrefetchFiles.ps1" }, Button_3.Content.ToString(), "", "", true, "");
			ToggleButtons(true);
        }

        //Clear Windows Update Cache
        private async void Button4_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            await executer.DownloadAndExecuteScript(new List<string> { "Delete Windows Update Cache.cmd" }, Button_4.Content.ToString(), "", "", true, "");
			ToggleButtons(true);
        }

        //Disk CleanUp
        private async void Button5_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            // The notice is modal and owned by the main window, so the script cannot start until
            // the user closes it.
            var outputDialog = new OutputDialogMessage("When the process completes, a Disk Cleanup window will appear, but it will not show directly on your screen. Instead, look for it flashing in your taskbar at the bottom. You’ll need to click it to finish the process.", null, null)
            {
                Owner = MainWindow.GetMainWindow()
            };

            var diagResult = outputDialog.ShowDialog();

            // HasValue is true for both a true and a false result, so the script runs whenever
            // ShowDialog returns a result, not only on confirmation.
            if (diagResult.HasValue)
            {
                var executer = new ScriptExecuter(connectionString, "opti-scripts");
                await executer.DownloadAndExecuteScript(new List<string> { "DiskCleanUp.bat" }, Button_5.Content.ToString(), "", "", true, "");
            }

            // Buttons are re-enabled on both paths, whether or not the script ran.
            ToggleButtons(true);
        }

        //SFC Scan - Windows Repair
        private async void Button6_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            // Two files are listed here, and this is the only call in the panel that passes false
            // as the fifth argument.
            await executer.DownloadAndExecuteScript(new List<string> { "SFCScan.ps1", "RunSFCScan.ps1" }, Button_6.Content.ToString(), "", "", false, "show-ps-window");
            ToggleButtons(true);
        }

        //DISM scan and repair
        private async void Button7_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);

            var outputDialog = new OutputDialogMessage("This process may take some time. If it gets stuck during step 3 you can close the window.", null, null)
            {
                Owner = MainWindow.GetMainWindow()
            };

            // Same pattern as Button5_Click: the modal notice must be closed before anything runs.
            var diagResult = outputDialog.ShowDialog();

            if (diagResult.HasValue)
            {
                var executer = new ScriptExecuter(connectionString, "opti-scripts");
                // Unlike the other notice-gated call, this one also passes show-ps-window as the
                // last argument.
                await executer.DownloadAndExecuteScript(new List<string> { "DISM Scan and Repair.ps1" }, Button_7.Content.ToString(), "", "", true, "show-ps-window");
            }

            ToggleButtons(true);
        }

        /// <summary>
        /// Walks the whole visual tree under this control, so buttons nested in panels or inside
        /// other controls' templates are switched too.
        /// </summary>
        private void ToggleButtons(bool isEnabled)
        {
            foreach (var child in FindVisualChildren<Button>(this))
            {
                child.IsEnabled = isEnabled;
            }
        }
		
		/// <summary>
		/// This is a depth-first, pre-order generator: a match is yielded before its descendants,
		/// and the walk still descends into it. For a Grid holding a Button whose template holds
		/// another Button, the outer Button comes first, then the inner one. A null root yields
		/// nothing, and because of yield return nothing is visited until the result is enumerated.
		/// </summary>
		private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);

                    if (child is T visualChild)
                    {
                        yield return visualChild;
                    }

                    // Recursion reaches every level, so results from deeper levels follow their
                    // ancestor in order.
                    foreach (var childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
