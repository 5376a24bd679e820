using PC_Optimisation_Interface.Authentication;
using PC_Optimisation_Interface.Hardware;
using PC_Optimisation_Interface.MVVM.View;
using System.Windows;

namespace PC_Optimisation_Interface
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private UserAccount _userAccount;
        private HardwareInfo _hardwareInfo;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The login dialog closes before the main window exists, so the app must not end with it
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            LoginWindowView loginWindow = new LoginWindowView();
            if (loginWindow.ShowDialog() == true)
            {
                // The memory modules are read only once a login has passed, for the dashboard
                _hardwareInfo = new HardwareInfo();
                MainWindow = new MainWindow();
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                MainWindow.Show();
            }
            else
            {
                Shutdown();
            }
        }

        public UserAccount GetUserAccount()
        {
            return _userAccount;
        }

        public void SetUserAccount(UserAccount userAccount)
        {
            _userAccount = userAccount;
        }

        public HardwareInfo GetHardwareInfo()
        {
            return _hardwareInfo;
        }
    }
}
