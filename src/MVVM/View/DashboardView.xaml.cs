/*
 * Drives the dashboard panel. When it loads, a background loop opens LibreHardwareMonitor once. It
 * then refreshes CPU and GPU temperatures every 500 ms on a worker thread and pushes them into the
 * text blocks and two half-circle gauges, along with the account and RAM details held by App.
 * UpdateArc draws each gauge by turning a temperature between 30 and 100 into a swept angle and a
 * colour. The loop's cancellation source and task are created on Loaded; on Unloaded the loop is
 * stopped and awaited before the hardware monitor is closed. Two buttons open a key-entry dialog
 * or a purchase link chosen by permission level.
 */
using LibreHardwareMonitor.Hardware;
using Path = System.Windows.Shapes.Path;
using PC_Optimisation_Interface.Hardware;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PC_Optimisation_Interface.Authentication;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Windows.Shapes;

namespace PC_Optimisation_Interface.MVVM.View
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : UserControl
    {
        /// <summary>
        /// Recreated on every Loaded event; cancelling it ends the polling loop in
        /// RunBackgroundTask.
        /// </summary>
        private System.Threading.CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// The running polling loop. Unloaded awaits it before closing _computer, so no sensor
        /// update runs against a closed monitor.
        /// </summary>
        private Task _backgroundTask;
        /// <summary>
        /// Full path of latestNews.png beside the executable, exposed for XAML binding because the
        /// control is its own DataContext.
        /// </summary>
        public string AppPath { get; set; }
        private Computer _computer;
        /// <summary>
        /// Latest readings in °C, written by UpdateSensors on a worker thread and read inside the
        /// dispatcher callback; -1 means the hardware or sensor was not found.
        /// </summary>
        private double _gpuTemperature;
        private double _cpuTemperature;
        /// <summary>
        /// Hardware items and temperature sensors are picked once by InitializeSensors. Any of them
        /// may stay null, which UpdateSensors and the name displays handle.
        /// </summary>
        private IHardware _gpu;
        private ISensor _gpuTemp;
        private IHardware _cpu;
        private ISensor _cpuTemp;
        private App _appInstance;
        /// <summary>
        /// Refreshed from App on each tick; its RAM fields fill the three RAM text blocks.
        /// </summary>
        private HardwareInfo _hardwareInfo;

        public DashboardView()
        {
            InitializeComponent();
            this.Loaded += UserControl_Loaded;
            this.Unloaded += UserControl_Unloaded;
            // A value of 30 equals the lower limit, so both gauges start with an empty arc in the
            // lowest colour until the first reading arrives.
            UpdateArc(30, "CpuTempArc", 30, 100);
            UpdateArc(30, "GpuTempArc", 30, 100);
            CpuTempDisplay.Text = "N/A";
            GpuTempDisplay.Text = "N/A";
            _appInstance = (App)Application.Current;
            AppPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "latestNews.png");
            // Makes AppPath and the other public members reachable by bindings in the XAML.
            DataContext = this;

            // Hidden until the first tick knows the permission level and decides whether to show
            // it.
            UpgradeButton.Visibility = Visibility.Hidden;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A fresh source on each load lets the view be unloaded and loaded again, each time
            // starting a new loop and opening a new monitor.
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            _backgroundTask = RunBackgroundTask(_cancellationTokenSource.Token);
        }
        /// <summary>
        /// Opens the monitor once, then repeats a UI refresh and a 500 ms wait until cancelled.
        /// UpdateUIAsync catches its own errors, so a failing tick does not stop the loop; only a
        /// failure while opening the monitor or during the wait ends it.
        /// </summary>
        private async Task RunBackgroundTask(System.Threading.CancellationToken token)
        {
            try
            {
                await openComputerAsync();
                while (!token.IsCancellationRequested)
                {
                    await UpdateUIAsync();
                    // Passing the token ends the wait at once on cancellation by throwing
                    // OperationCanceledException, which is caught below as a normal stop.
                    await Task.Delay(500, token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in DashboardView background task: " + ex.Message);
            }
        }
        /// <summary>
        /// Refreshes the sensor fields off the UI thread, then builds the account and hardware
        /// strings and applies every control change in one dispatcher call. Any exception is
        /// written to the console and that tick is skipped.
        /// </summary>
        private async Task UpdateUIAsync()
        {
            try
            {
                // Hardware Update() calls may be slow, so they run on the thread pool.
                await Task.Run(() => UpdateSensors());

                UserAccount userAccount = _appInstance.GetUserAccount();
                _hardwareInfo = _appInstance.GetHardwareInfo();
                var permissionLevel = userAccount.permissionLevel;
                string permissionString = "";
                // Maps each known AuthenticationLevel to its label; any other value shows
                // "Unknown".
                switch (permissionLevel)
                {
                    case AuthenticationLevel.ADMIN:
                        permissionString = "Admin";
                        break;

                    case AuthenticationLevel.ELITE_ACCESS:
                        permissionString = "Elite Access";
                        break;

                    case AuthenticationLevel.STANDARD_ACCESS:
                        permissionString = "Standard Access";
                        break;

                    case AuthenticationLevel.FREE_ACCESS:
                        permissionString = "Free Access";
                        break;

                    case AuthenticationLevel.NO_ACCESS:
                        permissionString = "No Access";
                        break;

                    default:
                        permissionString = "Unknown";
                        break;
                }

                // A null expiry date shows as N/A.
                string expiryString = userAccount.expiryDate?.ToString() ?? "N/A";
                string permissionDisplayString = "Account Permission: " + permissionString;
                string expiryDisplayString = "Expiration Date: " + expiryString;
                string cpuNameDisplayString = _cpu?.Name ?? "N/A";
                string gpuNameDisplayString = _gpu?.Name ?? "N/A";

                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The CPU reading shows one decimal and the GPU reading none. A missing sensor
                    // appears as -1.0°C or -1°C, while its gauge stays empty because UpdateArc
                    // clamps.
                    CpuTempDisplay.Text = _cpuTemperature.ToString("F1") + "°C";
                    GpuTempDisplay.Text = _gpuTemperature.ToString("F0") + "°C";
                    UpdateArc(_cpuTemperature, "CpuTempArc", 30, 100);
                    UpdateArc(_gpuTemperature, "GpuTempArc", 30, 100);
                    HardwareIdDisplay.Text = "Hardware ID: " + userAccount.hardwareId;
                    PermissionLevelDisplay.Text = permissionDisplayString;
                    ExpirationDateDisplay.Text = expiryDisplayString;
                    CpuNameDisplay.Text = cpuNameDisplayString;
                    GpuNameDisplay.Text = gpuNameDisplayString;
                    RamIdDisplay.Text = "RAM Part No: " + _hardwareInfo.ramId;
                    RamSpeedDisplay.Text = "RAM Speed: " + _hardwareInfo.ramConfiguredSpeed + " MHz";
                    RamCapacityDisplay.Text = "RAM Capacity: " + _hardwareInfo.ramCapacity + " GB";

                    // Standard accounts are offered the elite upgrade and free accounts a
                    // purchase. UpgradeKeyButton_Click picks its link by these same two levels.
                    if (userAccount.permissionLevel == AuthenticationLevel.STANDARD_ACCESS)
                    {
                        UpgradeButton.Visibility = Visibility.Visible;
                        UpgradeButton.Content = "ELITE UPGRADE";
                    }
                    else if (userAccount.permissionLevel == AuthenticationLevel.FREE_ACCESS)
                    {
                        UpgradeButton.Visibility = Visibility.Visible;
                        UpgradeButton.Content = "BUY NOW";
                    }
                    else
                    {
                        UpgradeButton.Visibility = Visibility.Hidden;
                    }

                    // Free accounts get the redeem button outlined in the hex accent colour; all
                    // other levels get white.
                    if (userAccount.permissionLevel == AuthenticationLevel.FREE_ACCESS)
                    {
                        RedeemKeyButton.Background = new SolidColorBrush(Colors.Transparent);
                        RedeemKeyButton.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8D4FFF"));
                        RedeemKeyButton.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8D4FFF"));
                    }
                    else
                    {
                        RedeemKeyButton.Background = new SolidColorBrush(Colors.Transparent);
                        RedeemKeyButton.Foreground = new SolidColorBrush(Colors.White);
                        RedeemKeyButton.BorderBrush = new SolidColorBrush(Colors.White);
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception while updating UI: " + ex.Message);
            }
        }
        /// <summary>
        /// Creates and opens the monitor with GPU, CPU and motherboard enabled, then picks the
        /// sensors, all on a thread-pool thread. This must finish before UpdateSensors has anything
        /// to read.
        /// </summary>
        private async Task openComputerAsync()
        {
            await Task.Run(() =>
            {
                _computer = new Computer
                {
                    IsGpuEnabled = true,
                    IsCpuEnabled = true,
                    IsMotherboardEnabled = true
                };
                _computer.Open();
                InitializeSensors();
            });
        }

        /// <summary>
        /// Scans the monitored hardware once. For an NVIDIA or AMD GPU it sets _gpu and takes the
        /// first temperature sensor named "GPU Core". For a CPU it sets _cpu and takes the first
        /// temperature sensor named "Core (Tctl/Tdie)" or "Core Average". When several of one kind
        /// are listed, _gpu or _cpu ends as the last one.
        /// </summary>
        private void InitializeSensors()
        {
            foreach (var hardwareItem in _computer.Hardware)
            {
                if (hardwareItem.HardwareType == HardwareType.GpuNvidia ||
                    hardwareItem.HardwareType == HardwareType.GpuAmd)
                {
                    _gpu = hardwareItem;
                    foreach (var sensor in hardwareItem.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Temperature &&
                            sensor.Name == "GPU Core")
                        {
                            _gpuTemp = sensor;
                            break;
                        }
                    }
                }
                else if (hardwareItem.HardwareType == HardwareType.Cpu)
                {
                    _cpu = hardwareItem;
                    foreach (var sensor in hardwareItem.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Temperature)
                        {
                            if (sensor.Name == "Core (Tctl/Tdie)" || sensor.Name == "Core Average")
                            {
                                _cpuTemp = sensor;
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Refreshes the chosen hardware and copies its sensor value into the temperature fields,
        /// using -1 when the hardware or sensor was not found.
        /// </summary>
        private void UpdateSensors()
        {
            if (_gpu != null)
            {
                _gpu.Update();
                _gpuTemperature = _gpuTemp?.Value ?? -1;
            }
            else
            {
                _gpuTemperature = -1;
            }

            if (_cpu != null)
            {
                _cpu.Update();
                _cpuTemperature = _cpuTemp?.Value ?? -1;
            }
            else
            {
                _cpuTemperature = -1;
            }
        }
        /// <summary>
        /// This is async void because it is an event handler. Cancelling and then awaiting the loop
        /// ensures the last sensor update has finished before the monitor is closed; if Loaded
        /// never ran, nothing is closed.
        /// </summary>
        private async void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSource?.Cancel();

            if (_backgroundTask != null)
            {
                await _backgroundTask;
                _computer?.Close();
            }
        }
        /// <summary>
        /// Turns a value into an arc: percentage is 1 at minLimit and 0 at maxLimit, and the end
        /// angle is percentage × 180. At 65 with limits 30 and 100, percentage is 1 − 35/70 = 0.5
        /// and the end angle is 90, giving a quarter arc from the left to the top, stroked with
        /// GetColorForValue(0.5). At 30 the angle is 180, the end point equals the start and no arc
        /// shows.
        /// </summary>
        public void UpdateArc(double value, string arcName, double minLimit, double maxLimit)
        {
            double percentage = 1 - ((value - minLimit) / (maxLimit - minLimit));
            // Values outside the limits, such as the -1 of a missing sensor, are clamped so the
            // arc stays within the half-circle.
            percentage = Math.Max(0, Math.Min(1, percentage));
            double endAngle = percentage * 180;

            // Looks up the named Path in the XAML; an unknown name leaves everything unchanged.
            Path arc = (Path)this.FindName(arcName);

            if (arc != null)
            {
                arc.Data = CreateArcSegment(90, endAngle);
                arc.Stroke = GetColorForValue(1 - percentage);
            }
        }
        /// <summary>
        /// Builds a one-figure path that starts at the left end (0, radius) of the horizontal
        /// diameter and sweeps clockwise, which is upward on screen, to the end point. The
        /// small-arc flag fits because the sweep never exceeds 180 degrees.
        /// </summary>
        private Geometry CreateArcSegment(double radius, double endAngle)
        {
            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure
            {
                StartPoint = new Point(0, radius)
            };

            ArcSegment arcSegment = new ArcSegment
            {
                Size = new Size(radius, radius),
                SweepDirection = SweepDirection.Clockwise,
                IsLargeArc = false,
                Point = CalculateArcEndPoint(radius, endAngle)
            };

            pathFigure.Segments.Add(arcSegment);
            pathGeometry.Figures.Add(pathFigure);

            return pathGeometry;
        }
        /// <summary>
        /// The angle is measured anticlockwise from the right end of the diameter around the centre
        /// (radius, radius); y is subtracted because screen y grows downward. With radius 90, 0°
        /// gives (180, 90), 90° gives (90, 0) and 180° gives (0, 90).
        /// </summary>
        private Point CalculateArcEndPoint(double radius, double endAngle)
        {
            double endAngleRadians = endAngle * Math.PI / 180;
            double x = radius + radius * Math.Cos(endAngleRadians);
            double y = radius - radius * Math.Sin(endAngleRadians);

            return new Point(x, y);
        }
        /// <summary>
        /// Maps 0–1 to a colour. Below 0.3 it moves from blue (0,0,255) towards cyan by raising
        /// green; from 0.3 to 1 it moves from green (0,255,0) to red. At 0.5 the ratio is 0.2/0.7 ≈
        /// 0.286, giving red 72 and green 182 after the byte casts truncate.
        /// </summary>
        private SolidColorBrush GetColorForValue(double value)
        {
            value = Math.Max(0, Math.Min(1, value));
            Color color;
            if (value < 0.3)
            {
                double ratio = value / 0.3;
                byte r = 0;
                byte g = (byte)(255 * ratio);
                byte b = 255;
                color = Color.FromRgb(r, g, b);
            }
            else
            {
                double ratio = (value - 0.3) / 0.7;
                byte r = (byte)(255 * ratio);
                byte g = (byte)(255 * (1 - ratio));
                byte b = 0;
                color = Color.FromRgb(r, g, b);
            }
            return new SolidColorBrush(color);
        }

        // redeem key button method
        private void RedeemKeyButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast yields null if the main window is of another type, leaving the dialog
            // without an owner. ShowDialog blocks until the key window closes.
            var mainWindow = Application.Current.MainWindow as MainWindow;
            var keyWindow = new ActivateKeyWindow
            {
                Owner = mainWindow
            };
            keyWindow.ShowDialog();
        }

        // upgrade key button method
        private void UpgradeKeyButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the account at click time. The button is visible only for free and standard
            // levels, which are the two levels given a link here.
            var userAccount = _appInstance.GetUserAccount();
            string websiteUrl = "";
            if (userAccount.permissionLevel == AuthenticationLevel.FREE_ACCESS)
            {
                websiteUrl = "https://store.example/store";
            }
            else if (userAccount.permissionLevel == AuthenticationLevel.STANDARD_ACCESS)
            {
                websiteUrl = "https://buy.stripe.com/PAYMENT_LINK_PLACEHOLDER";
            }
            // UseShellExecute hands the link to the shell so it opens in the default browser.
            Process.Start(new ProcessStartInfo
            {
                FileName = websiteUrl,
                UseShellExecute = true
            });
        }
    }
}
