/*
 * Code-behind for a WPF view whose buttons each download a fixed list of named scripts through
 * ScriptExecuter and run them, while a polling loop keeps each button's last-run text current.
 * Loaded starts that loop with a fresh CancellationTokenSource and Unloaded cancels and awaits it,
 * so every load is paired with one stop. On each tick the loop takes every listed button's label,
 * passes it to GetLastExecutedTimeDetailedButton, and writes the result into a text block inside
 * that button's template. Each click handler disables every button in the view before awaiting the
 * download and re-enables them afterwards, so no second run can start from these buttons while one
 * is in progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PC_Optimisation_Interface.Script_Execution;
using System.Windows.Media.Animation;
using SetDisplayFrequency;
using PC_Optimisation_Interface.Theme;

namespace PC_Optimisation_Interface.MVVM.View
{
    public partial class WindowsView : UserControl
    {
        /// <summary>
        /// Replaced on every Loaded, so each load gets its own token, and a token cancelled by an
        /// earlier Unloaded never stops a later loop.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Held so Unloaded can await the loop's end after cancelling it.
        /// </summary>
        private Task _backgroundTask;
        /// <summary>
        /// Passed unchanged as the first argument to every ScriptExecuter this view creates,
        /// together with the fixed name opti-scripts.
        /// </summary>
        private readonly string connectionString = "EoreHqgsrlqw@kwwsv=22sfrswl1eore1fruh1zlqgrzv1qhw2>TxhxhHqgsrlqw@kwwsv=22sfrswl1txhxh1fruh1zlqgrzv1qhw2>IlohHqgsrlqw@kwwsv=22sfrswl1iloh1fruh1zlqgrzv1qhw2>WdeohHqgsrlqw@kwwsv=22sfrswl1wdeoh1fruh1zlqgrzv1qhw2>VkduhgDffhvvVljqdwxuh@vy@5355044035)vv@e)vuw@fr)vs@uowi{)vh@538803505;W56=36=6;])vw@535803505;W48=36=6;])vls@31313130588158815881588)vsu@kwwsv)vlj@M84Jt648Tx}57(5Et6j(5ENkt;Kp{;veQLzWPvXmU[3E<n3(6G";
        public WindowsView()
        {
            this.InitializeComponent();
            // Both handlers are attached here so the polling loop lives exactly as long as the
            // control stays in the visual tree.
            this.Loaded += UserControl_Loaded;
            this.Unloaded += UserControl_Unloaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A new source is needed because a cancelled CancellationTokenSource cannot be reset
            // for reuse.
            _cancellationTokenSource = new CancellationTokenSource();
            // The loop is started without awaiting, so Loaded returns at once. It starts on the UI
            // thread and its awaits resume there through the dispatcher's synchronization context.
            _backgroundTask = RunBackgroundTask(_cancellationTokenSource.Token);
        }

        private async Task RunBackgroundTask(CancellationToken token)
        {
            // The check at the top stops the loop even when cancellation arrives between a refresh
            // and the next delay.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    getLastExecutionTime();
                    // At 100 ms per delay the labels refresh about ten times a second. Passing the
                    // token makes the delay end early with OperationCanceledException on cancel.
                    await Task.Delay(100, token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is the normal exit, so it leaves the loop silently instead of
                    // being logged.
                    break;
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a template that lacks the named text block, is
                    // logged and the loop carries on with the next tick.
                    Console.WriteLine("Exception in WindowsView background task: " + ex.Message);
                }
            }
        }

        private void getLastExecutionTime()
        {
            // The loop already runs on the UI thread, so Invoke runs this block synchronously. The
            // template lookups and Text writes below require the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var readExecutionLogTask = MainWindow.GetMainWindow().ReadExecutionLogTask;

                Button b1 = this.Button_1;
                // FindName searches the button's applied template for that element name. The cast
                // assumes the element is a TextBlock, and a null result makes the next line throw
                // into the loop's catch.
                TextBlock uiElement1 = (TextBlock)b1.Template.FindName("LastExecutedTimeTextBlock", b1);
                // The button's Content string is the lookup key. The click handlers pass the same
                // string to DownloadAndExecuteScript, so the label must match in both places.
                uiElement1.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b1.Content.ToString());

                Button b2 = this.Button_2;
                TextBlock uiElement2 = (TextBlock)b2.Template.FindName("LastExecutedTimeTextBlock", b2);
                uiElement2.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b2.Content.ToString());

                Button b3 = this.Button_3;
                TextBlock uiElement3 = (TextBlock)b3.Template.FindName("LastExecutedTimeTextBlock", b3);
                uiElement3.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b3.Content.ToString());

                Button b4 = this.Button_4;
                TextBlock uiElement4 = (TextBlock)b4.Template.FindName("LastExecutedTimeTextBlock", b4);
                uiElement4.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b4.Content.ToString());

                Button b6 = this.Button_6;
                TextBlock uiElement6 = (TextBlock)b6.Template.FindName("LastExecutedTimeTextBlock", b6);
                uiElement6.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b6.Content.ToString());

                Button b7 = this.Button_7;
                TextBlock uiElement7 = (TextBlock)b7.Template.FindName("LastExecutedTimeTextBlock", b7);
                uiElement7.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b7.Content.ToString());

                Button b8 = this.Button_8;
                TextBlock uiElement8 = (TextBlock)b8.Template.FindName("LastExecutedTimeTextBlock", b8);
                uiElement8.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b8.Content.ToString());

                Button b9 = this.Button_9;
                TextBlock uiElement9 = (TextBlock)b9.Template.FindName("LastExecutedTimeTextBlock", b9);
                uiElement9.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b9.Content.ToString());

                Button b11 = this.Button_11;
                TextBlock uiElement11 = (TextBlock)b11.Template.FindName("LastExecutedTimeTextBlock", b11);
                uiElement11.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b11.Content.ToString());

                Button b12 = this.Button_12;
                TextBlock uiElement12 = (TextBlock)b12.Template.FindName("LastExecutedTimeTextBlock", b12);
                uiElement12.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b12.Content.ToString());

                Button b13 = this.Button_13;
                TextBlock uiElement13 = (TextBlock)b13.Template.FindName("LastExecutedTimeTextBlock", b13);
                uiElement13.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b13.Content.ToString());

                Button b14 = this.Button_14;
                TextBlock uiElement14 = (TextBlock)b14.Template.FindName("LastExecutedTimeTextBlock", b14);
                uiElement14.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b14.Content.ToString());

                Button b15 = this.Button_15;
                TextBlock uiElement15 = (TextBlock)b15.Template.FindName("LastExecutedTimeTextBlock", b15);
                uiElement15.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b15.Content.ToString());

                Button b16 = this.Button_16;
                TextBlock uiElement16 = (TextBlock)b16.Template.FindName("LastExecutedTimeTextBlock", b16);
                uiElement16.Text = readExecutionLogTask.GetLastExecutedTimeDetailedButton(b16.Content.ToString());
            });
        }

        private async void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The null-conditional guard covers an Unloaded that runs when Loaded never did.
            _cancellationTokenSource?.Cancel();
            if (_backgroundTask != null)
            {
                // Awaiting lets the loop exit through its cancellation catch before this handler
                // finishes. A fault from the task would surface here in an async void method.
                await _backgroundTask;
            }
        }

        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            // The whole view's buttons are disabled, not just the sender, so two script runs from
            // this view never overlap.
            ToggleButtons(false);
            // A new executer is built per click, so no executer state is kept between runs.
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            // The list gives the script names to fetch. The button label is passed as the name for
            // this run, and the remaining arguments are the same fixed values used by most
            // handlers.
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "Allow Scripts.cmd" }, this.Button_1.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button2_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            // ShowDialog blocks until the user answers. Setting Owner to the main window keeps the
            // dialog centred on and above it.
            bool? result = new OutputDialogOption("This will apply a power plan that will increase your CPU performance + temperature, only run this if you have sufficient cooling. Do you want to apply?", null, null)
            {
                Owner = MainWindow.GetMainWindow()
            }.ShowDialog();

            // ShowDialog returns a nullable bool. Only an explicit true applies the plan, while
            // false or null skips it.
            if (result == true)
            {
                ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
                await scriptExecuter.DownloadAndExecuteScript(new List<string> { "HD.pow", "Windows_ImportPowerPlan.bat" }, this.Button_2.Content.ToString(), "", "", true, "");
            }
            // Buttons are re-enabled whether or not the user confirmed.
            ToggleButtons(true);
        }

        private async void Button3_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "WindowsPersonalise.ps1" }, this.Button_3.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button4_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            // Both named files are requested in one call, in the order listed.
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "Disable Backround Apps.ps1", "Disable Throttling and Background Process.reg" }, this.Button_4.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button6_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "OptimiseWindows.ps1" }, this.Button_6.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button7_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            // Five scripts go in one call under a single button label.
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "DisableConsumerFeatures.ps1", "DisableActivityHistory.ps1", "DisableTelem.ps1", "DisableStorageSense.ps1", "DisableHomeGroup.ps1" }, this.Button_7.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button8_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "SetDisplayForPerformance.ps1" }, this.Button_8.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button9_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "DisableBackgroundApps.ps1" }, this.Button_9.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button11_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "DisableGameDVR.ps1" }, this.Button_11.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button12_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "DisableLocationTracking.ps1" }, this.Button_12.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button13_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            // This is the only handler that passes show-ps-window as the last argument. Every
            // other handler passes an empty string there.
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "RestorePoint.ps1", "RunRestorePoint.ps1" }, this.Button_13.Content.ToString(), "", "", true, "show-ps-window");
            ToggleButtons(true);
        }

        private async void Button14_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "HDBalanced.pow", "Windows_ImportBalancedPowerPlan.bat" }, this.Button_14.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button15_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            // The display change is a synchronous call made before the download starts. Only the
            // donothing.bat run is then passed to the executer under this button's label.
            SetMaxDisplayFrequency.SetAllDisplayToMaxFrequency();
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "donothing.bat" }, this.Button_15.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private async void Button16_Click(object sender, RoutedEventArgs e)
        {
            ToggleButtons(false);
            ScriptExecuter scriptExecuter = new ScriptExecuter(connectionString, "opti-scripts");
            SetMaxDisplayFrequency.SetAllDisplayToMaxFrequency();
            await scriptExecuter.DownloadAndExecuteScript(new List<string> { "RestoreWindowsDefault.ps1" }, this.Button_16.Content.ToString(), "", "", true, "");
            ToggleButtons(true);
        }

        private void ToggleButtons(bool isEnabled)
        {
            // The walk covers the view's whole visual tree, so buttons nested in panels or
            // templates are toggled too.
            foreach (var button in FindVisualChildren<Button>(this))
            {
                button.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// This is a recursive, lazy depth-first walk that yields each match before that match's
        /// own descendants. For example, if a Grid holds Button B, which contains Button C,
        /// followed by Button D, it yields B, then C, then D.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // The child count is read again on each pass, and the walk depends on the tree not
                // changing while it is being enumerated.
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    // A matching node is yielded but is still searched below, so nested matches
                    // are not skipped.
                    if (child is T visualChild)
                    {
                        yield return visualChild;
                    }

                    // Every child is recursed into, including ones that did not match, so the walk
                    // reaches all depths of the tree.
                    foreach (var childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
