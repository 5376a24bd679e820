/*
 * Login dialog. It shows the machine's hardware ID, keeps the typed password in a field and, on
 * the login button or Enter, calls Authenticator.TryLogin while a loading window is shown. For
 * admin, elite, standard and free levels, the account is stored in App and the dialog closes with
 * DialogResult true. Any other level, a null result or an exception shows a not-found message and
 * leaves the window open. Back and Close end the dialog with false.
 */
using PC_Optimisation_Interface.Authentication;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PC_Optimisation_Interface.Theme;

namespace PC_Optimisation_Interface.MVVM.View
{
    /// <summary>
    /// Interaction logic for LoginWindowView.xaml
    /// </summary>

    public partial class LoginWindowView : Window
    {
        /// <summary>
        /// Copied from the PasswordBox on every change; the login click reads only this field.
        /// </summary>
        private string _password = "";

        public LoginWindowView()
        {
            InitializeComponent();
            // Shown so the user can see which hardware ID the password is matched against.
            HardwareIdBox.Text = Authenticator.getHardwareId();
            this.KeyDown += Window_EnterKeyPressed;
        }

        private void Window_EnterKeyPressed(object sender, KeyEventArgs e)
        {
            // Raising ClickEvent ignores IsEnabled, so a disabled button must be checked here, or a
            // second Enter press could start another login.
            if (e.Key == Key.Return && LoginButton.IsEnabled)
            {
                LoginButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// The button is disabled for the whole attempt and re-enabled in finally, so clicks or
        /// Enter presses cannot start overlapping logins.
        /// </summary>
        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            LoginButton.IsEnabled = false;
            LoadingWindowView loadingWindow = new LoadingWindowView("Logging in...");
            loadingWindow.Owner = this;
            loadingWindow.Show();
            try
            {
                UserAccount? userAccount = await Authenticator.TryLogin(_password);
                if (userAccount == null)
                {
                    // A null result is thrown so that the catch below shows the same message as
                    // any other login failure.
                    throw new InvalidOperationException("TryLogin returned null.");
                }
                else
                {
                    UserAccount account = userAccount.Value;
                    App appInstance = (App)Application.Current;
                    // Stored before any level check, so the account is set in App even when its
                    // level is then refused.
                    appInstance.SetUserAccount(account);
                    if (account.permissionLevel == AuthenticationLevel.ADMIN ||
                    account.permissionLevel == AuthenticationLevel.ELITE_ACCESS ||
                    account.permissionLevel == AuthenticationLevel.STANDARD_ACCESS)
                    {
                        loadingWindow.Close();
                        // DialogResult true tells the caller of ShowDialog that login succeeded.
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        // A free account whose expiry is set, is not DateTime.MinValue and lies
                        // before now had paid access that lapsed. The user is told the date and
                        // then let in with free access.
                        if (account.expiryDate != DateTime.MinValue && (account.expiryDate < DateTime.Now && account.expiryDate != null && account.permissionLevel == AuthenticationLevel.FREE_ACCESS))
                        {
                            loadingWindow.Close();
                            var resultWindow = new OutputDialogMessage($"Paid access expired on - {account.expiryDate}, free access permitted")
                            {
                                Owner = this
                            };
                            resultWindow.ShowDialog();
                            this.DialogResult = true;
                            this.Close();
                        }
                        else if (account.permissionLevel == AuthenticationLevel.FREE_ACCESS)
                        {
                            loadingWindow.Close();
                            this.DialogResult = true;
                            this.Close();
                        }
                        else
                        {
                            // Any remaining level, such as NO_ACCESS, is refused and the window
                            // stays open for another try.
                            loadingWindow.Close();
                            var resultWindow = new OutputDialogMessage("Password not found to match this Hardware ID, please enter correct password or sign up for free by pressing 'Sign Up'")
                            {
                                Owner = this
                            };
                            resultWindow.ShowDialog();
                        }
                    }
                }
            }
            catch
            {
                loadingWindow.Close();
                var resultWindow = new OutputDialogMessage("Password not found to match this Hardware ID, please enter correct password or sign up for free by pressing 'Sign Up'")
                {
                    Owner = this
                };
                resultWindow.ShowDialog();
            }
            finally
            {
                LoginButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Stores the password and hides the first TextBlock in the box's parent Grid, used as a
        /// placeholder, while the box holds any text.
        /// </summary>
        private void KeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.PasswordBox passwordBox)
            {
                System.Windows.Controls.Grid parentGrid = passwordBox.Parent as System.Windows.Controls.Grid;
                _password = passwordBox.Password;

                if (parentGrid != null)
                {
                    var textBlock = parentGrid.Children.OfType<System.Windows.Controls.TextBlock>().FirstOrDefault();
                    if (textBlock != null)
                    {
                        textBlock.Visibility = string.IsNullOrEmpty(passwordBox.Password)
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                    }
                }
            }
        }
        private void ForgotPassword_Click(object sender, MouseButtonEventArgs e)
        {
            // Opens ForgotPasswordWindowView as a modal child of this window.
            var forgotPasswordWindow = new ForgotPasswordWindowView
            {
                Owner = this
            };
            forgotPasswordWindow.ShowDialog();
        }
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Back and the close button both end the dialog with false, telling the caller no
            // login happened.
            this.DialogResult = false;
            this.Close();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
