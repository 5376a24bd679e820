/*
 * Shows a panel of eight graphics-related buttons and keeps each one's last-run time on screen.
 * Loaded starts a cancellable loop that, about every 100 ms, writes a time text into every
 * button's template. The text is read from the main window's execution log reader by the button's
 * label. Unloaded cancels that loop and awaits it. Each click disables all buttons, has a
 * ScriptExecuter fetch and run the listed files under the name opti-scripts, and then re-enables
 * them.
 */
using PC_Optimisation_Interface.ReadExecutionLogTasks;
using PC_Optimisation_Interface.Script_Execution;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PC_Optimisation_Interface.MVVM.View
{
    public partial class GpuView : System.Windows.Controls.UserControl
    {
		/// <summary>
		/// Replaced on every Loaded event; cancelling it is what ends the refresh loop.
		/// </summary>
		private System.Threading.CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Kept so Unloaded can await the loop once it has been cancelled.
        /// </summary>
        private System.Threading.Tasks.Task _backgroundTask;

        /// <summary>
        /// Handed as-is to each ScriptExecuter below along with opti-scripts.
        /// </summary>
        private readonly string connectionString = "EoreHqgsrlqw@kwwsv=22sfrswl1eore1fruh1zlqgrzv1qhw2>TxhxhHqgsrlqw@kwwsv=22sfrswl1txhxh1fruh1zlqgrzv1qhw2>IlohHqgsrlqw@kwwsv=22sfrswl1iloh1fruh1zlqgrzv1qhw2>WdeohHqgsrlqw@kwwsv=22sfrswl1wdeoh1fruh1zlqgrzv1qhw2>VkduhgDffhvvVljqdwxuh@vy@5355044035)vv@e)vuw@fr)vs@uowi{)vh@538803505;W56=36=6;])vw@535803505;W48=36=6;])vls@31313130588158815881588)vsu@kwwsv)vlj@M84Jt648Tx}57(5Et6j(5ENkt;Kp{;veQLzWPvXmU[3E<n3(6G";

        public GpuView()
        {
            InitializeComponent();
			this.Loaded += UserControl_Loaded;
            this.Unloaded += UserControl_Unloaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A new source for each load, since a token cancelled on an earlier unload stays
            // cancelled.
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            // The first refresh runs synchronously here, before the method reaches its first
            // await.
            _backgroundTask = RunBackgroundTask(_cancellationTokenSource.Token);
        }

        private async System.Threading.Tasks.Task RunBackgroundTask(System.Threading.CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    getLastExecutionTime();
                    // The token makes the wait end early on cancellation by throwing, which the
                    // next catch turns into a loop exit.
                    await System.Threading.Tasks.Task.Delay(100, token);
                }
                catch (System.OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Other exceptions are only logged, and the loop keeps polling.
                    Console.WriteLine("Exception in GpuView background task: " + ex.Message);
                }
            }
        }
		
		private void getLastExecutionTime()
        {
            // Invoke runs the update on the UI thread and waits for it. Each button's label is
            // both the key for GetLastExecutedTimeDetailedButton and what decides which time
            // appears in that button's LastExecutedTimeTextBlock template part. If the part is not
            // found, the null cast succeeds but setting Text throws, and the loop catches it.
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
                ((TextBlock)Button_8.Template.FindName("LastExecutedTimeTextBlock", Button_8)).Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(Button_8.Content.ToString());

            });
        }
		
        /// <summary>
        /// Cancels first and then awaits the loop, so its remaining code runs only after the loop
        /// has exited.
        /// </summary>
        private async void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSource?.Cancel();
            if (_backgroundTask != null)
            {
                await _backgroundTask;
            }
        }

        //Nvidia HD Profile RBAR Off
        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            // All buttons are disabled so no other script can be started from this panel while
            // this one runs.
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            // Two files are passed, and the label is the same string the refresh loop uses for
            // this button's time.
            await executer.DownloadAndExecuteScript(new List<string> { "nvidiaProfileInspector.exe", "HD Profile_RBAR_OFF.nip" }, Button_1.Content.ToString(), "", "", true, "");
			ToggleButtons(true);
        }

        //Nvidia HD Profile RBAR On
        private async void Button2_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            // Same pair of files as Button1_Click except for the second name.
            await executer.DownloadAndExecuteScript(new List<string> { "nvidiaProfileInspector.exe", "HD Profile_RBAR_ON.nip" }, Button_2.Content.ToString(), "", "", true, "");
			ToggleButtons(true);
        }

        //Complete Nvidia Hidden
        private async void Button3_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            await executer.DownloadAndExecuteScript(new List<string> { "CompleteNvidiaHidden.bat" }, Button_3.Content.ToString(), "", "", true, "");
			ToggleButtons(true);
        }

        private async void Button4_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            // This call and Button5_Click's are the ones in this panel passing show-ps-window as
            // the last argument.
            await executer.DownloadAndExecuteScript(new List<string> { "C++.ps1" }, Button_4.Content.ToString(), "", "", true, "show-ps-window");
			ToggleButtons(true);
        }


        private async void Button5_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            await executer.DownloadAndExecuteScript(new List<string> { "Direct X.ps1" }, Button_5.Content.ToString(), "", "", true, "show-ps-window");
			ToggleButtons(true);
        }

        //AMD Hidden Settings
        private async void Button6_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            var executer = new ScriptExecuter(connectionString, "opti-scripts");
            await executer.DownloadAndExecuteScript(new List<string> { "AMD GPU Hidden Settings.bat" }, Button_6.Content.ToString(), "", "", true, "");
			ToggleButtons(true);
        }
		
		private async void Button7_Click(object sender, RoutedEventArgs e)
        {
			ToggleButtons(false);
			var executer = new ScriptExecuter(connectionString, "opti-scripts");
			// The label passed here is what links this run to the time shown on Button_7.
			await executer.DownloadAndExecuteScript(new List<string> { "msi.ps1" }, Button_7.Content.ToString(), "", "", true, "");
			ToggleButtons(true);
		}
		
		private async void Button8_Click(object sender, RoutedEventArgs e)
        {
			ToggleButtons(false);
			var executer = new ScriptExecuter(connectionString, "opti-scripts");
			await executer.DownloadAndExecuteScript(new List<string> { "Amd_Driver_Settings.png" }, Button_8.Content.ToString(), "", "", true, "");
			// Buttons come back on only after the awaited call completes.
			ToggleButtons(true);
		}
		
		/// <summary>
		/// Reaches every Button in the visual tree below this control, including ones inside
		/// templates.
		/// </summary>
		private void ToggleButtons(bool isEnabled)
        {
            foreach (var child in FindVisualChildren<Button>(this))
            {
                child.IsEnabled = isEnabled;
            }
        }
		
		/// <summary>
		/// Depth-first and pre-order: each match is yielded before its descendants, and the walk
		/// still searches inside it. A Button holding another Button in its template yields the
		/// outer one, then the inner. A null root yields nothing, and the tree is only walked as
		/// the result is enumerated.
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

                    // Recursion handles every depth, so a child's results follow the child itself
                    // in order.
                    foreach (var childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
