/*
 * Lets a user reset a forgotten password in two steps. RequestResetButton_Click posts the entered
 * email as JSON to a reminder endpoint, and its success dialog tells the user to check for a reset
 * key. UpdatePasswordButton_Click posts that key, parsed as a GUID, together with the new password
 * to an update endpoint. Both endpoints reply with a JSON boolean that picks which dialog is
 * shown. Non-success statuses and unparseable replies are thrown and end in a generic error
 * dialog. The update step reads only _password and _confirmPassword, which the two PasswordChanged
 * handlers keep current.
 */
using PC_Optimisation_Interface.Theme;
using System;
using System.Linq;
using System.Text.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.Http;

namespace PC_Optimisation_Interface.MVVM.View
{
    /// <summary>
    /// Interaction logic for ForgotPasswordWindowView.xaml
    /// </summary>
    public partial class ForgotPasswordWindowView : Window
    {
        /// <summary>
        /// Kept in step with the first password box by KeyBox_PasswordChanged. It stays empty until
        /// the user types.
        /// </summary>
        private string _password = "";
        private string _confirmPassword = "";

        public ForgotPasswordWindowView()
        {
            InitializeComponent();
            this.KeyDown += Window_EnterKeyPressed;
        }

        /// <summary>
        /// Enter starts the update step, never the reset request, and only while its button is
        /// enabled, so it cannot start a second update while one is in flight.
        /// </summary>
        private void Window_EnterKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && UpdatePasswordButton.IsEnabled)
            {
                UpdatePasswordButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private async void RequestResetButton_Click(object sender, RoutedEventArgs e)
        {
            string REMINDER_ENDPOINT_URL = "https://functions.example/api/PasswordReminder?code=YOUR_FUNCTION_KEY";
            string emailEntered = EmailAddressBox.Text;
            try
            {
                // Disabled before validation, so repeated clicks cannot send overlapping requests.
                // The finally block re-enables it on every path, including an invalid email.
                ResetPasswordButton.IsEnabled = false;
                // Invalid addresses are rejected locally, without any request being sent.
                if (IsValidEmail(emailEntered))
                {
                    // Create below instance to pass email to azure function
                    var emailReq = new
                    {
                        email = emailEntered
                    };

                    // Send serialised request to azure function
                    var jsonContent = new StringContent(JsonSerializer.Serialize(emailReq), Encoding.UTF8, "application/json");
                    // Each request gets a new HttpClient, which is disposed once the reply has
                    // been read.
                    using (var client = new HttpClient())
                    {
                        var response = await client.PostAsync(REMINDER_ENDPOINT_URL, jsonContent);
                        if (response.IsSuccessStatusCode)
                        {
                            Console.WriteLine("Request for password reminder successful");
                            var responseContent = await response.Content.ReadAsStringAsync();
                            // The body must be a bare JSON true or false. Anything else makes
                            // Deserialize throw and ends in the generic error dialog.
                            bool responseResult = JsonSerializer.Deserialize<bool>(responseContent);

                            Console.WriteLine("Response: " + responseContent);
                            // false means the call succeeded but no key was sent, so the dialog
                            // asks for the email linked to the account.
                            if (responseResult == true)
                            {
                                OutputDialogMessage outputDialog = new OutputDialogMessage("Successfully sent a password reset key, please check your emails and enter the key along with your new password below.");
                                outputDialog.Owner = this;
                                outputDialog.ShowDialog();
                            }
                            else
                            {
                                OutputDialogMessage outputDialog = new OutputDialogMessage("Unable to send a password reset key, please ensure you enter the email address linked to your VELNONIX account.");
                                outputDialog.Owner = this;
                                outputDialog.ShowDialog();
                            }

                        }
                        else
                        {
                            var errorContent = await response.Content.ReadAsStringAsync();
                            // Thrown so that the non-success case shares the catch's error dialog.
                            // The status and body go only to the console.
                            throw new Exception($"Request to send password reminder failed with status: {response.StatusCode}. Response: {errorContent}");
                        }
                    }
                }
                else
                {
                    OutputDialogMessage outputDialog = new OutputDialogMessage("Please enter a valid email address");
                    outputDialog.Owner = this;
                    outputDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

                OutputDialogMessage outputDialog = new OutputDialogMessage("An error occurred when attempting to send a password reset key, please ensure you enter the email address linked to your VELNONIX account.");
                outputDialog.Owner = this;
                outputDialog.ShowDialog();
            }
            finally
            {
                ResetPasswordButton.IsEnabled = true;
            }
        }

        private async void UpdatePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first. The early returns below for bad input still pass through finally,
            // which re-enables it.
            UpdatePasswordButton.IsEnabled = false;
            string RESET_PASS_ENDPOINT_URL = "https://functions.example/api/UpdatePassword?code=YOUR_FUNCTION_KEY";
            try
            {
                // The key text must parse as a GUID. For example, a key with a stray extra
                // character fails here, before any request is made.
                if (!Guid.TryParse(PasswordResetKeyBox.Text, out Guid passwordResetKey))
                {
                    OutputDialogMessage outputDialog = new OutputDialogMessage("Please enter a valid Password Reset Key");
                    outputDialog.Owner = this;
                    outputDialog.ShowDialog();
                    return;
                }

                // Empty passwords and passwords containing a comma are refused.
                if (string.IsNullOrEmpty(_password) || _password.Contains(","))
                {
                    OutputDialogMessage outputDialog = new OutputDialogMessage("Please ensure all boxes are correctly filled and your password does not include a comma");
                    outputDialog.Owner = this;
                    outputDialog.ShowDialog();
                    return;
                }
                // This runs after the comma check, so a mismatched pair that contains a comma gets
                // the comma message first.
                if (_password != _confirmPassword)
                {
                    OutputDialogMessage outputDialog = new OutputDialogMessage("Please ensure your passwords match");
                    outputDialog.Owner = this;
                    outputDialog.ShowDialog();
                    return;
                }
                // The properties are serialised under these exact names, and the key is written as
                // a standard hyphenated GUID string. By this point _confirmPassword equals
                // _password, so sending either one gives the same value.
                var passedObj = new
                {
                    PasswordResetKey = passwordResetKey,
                    NewPassword = _confirmPassword
                };

                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(passedObj), Encoding.UTF8, "application/json");

                using (var client = new HttpClient())
                {
                    var response = await client.PostAsync(RESET_PASS_ENDPOINT_URL, jsonContent);
                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("Request to reset password successful!");
                        var responseContent = await response.Content.ReadAsStringAsync();
                        Console.WriteLine("Response: " + responseContent);

                        // Uses the same bare-boolean reply as the reminder endpoint. Only true
                        // shows the success dialog.
                        if (JsonSerializer.Deserialize<bool>(responseContent) == true)
                        {
                            OutputDialogMessage outputDialog = new OutputDialogMessage("Your password has succesfully been updated, please try login");
                            outputDialog.Owner = this;
                            outputDialog.ShowDialog();
                        }
                        else
                        {
                            OutputDialogMessage outputDialog = new OutputDialogMessage("Your password failed to update, please try again or contact one of the VELNONIX team.");
                            outputDialog.Owner = this;
                            outputDialog.ShowDialog();
                        }


                    }
                    else
                    {
                        // Log the content of the response for debugging
                        var errorContent = await response.Content.ReadAsStringAsync();
                        throw new Exception($"Request to reset password failed with status: {response.StatusCode}. Response: {errorContent}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed when trying to reset password. Error: " + ex.Message);

                OutputDialogMessage outputDialog = new OutputDialogMessage("An error occurred when attempting to updated your password, please try again or contact one of the VELNONIX team.");
                outputDialog.Owner = this;
                outputDialog.ShowDialog();
            }
            finally
            {
                UpdatePasswordButton.IsEnabled = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Both Cancel and this button just close the window. Nothing is cleared or sent.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void KeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox passwordBox)
            {
                // Update the _password field whenever the user types
                _password = passwordBox.Password;

                // The placeholder is the first TextBlock in the box's parent Grid, and it shows
                // only while the box is empty. If the box is not directly inside a Grid, only the
                // field is updated.
                if (passwordBox.Parent is Grid grid)
                {
                    var placeholder = grid.Children.OfType<TextBlock>().FirstOrDefault();
                    if (placeholder != null)
                    {
                        placeholder.Visibility = string.IsNullOrEmpty(passwordBox.Password)
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// Works the same way as KeyBox_PasswordChanged, but writes to _confirmPassword.
        /// </summary>
        private void KeyBoxConfirm_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox passwordBox)
            {
                // Update the _confirmPassword field whenever the user types
                _confirmPassword = passwordBox.Password;

                if (passwordBox.Parent is Grid grid)
                {
                    var placeholder = grid.Children.OfType<TextBlock>().FirstOrDefault();
                    if (placeholder != null)
                    {
                        placeholder.Visibility = string.IsNullOrEmpty(passwordBox.Password)
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                    }
                }
            }
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                // Any parse exception counts as invalid, including the one thrown for null or
                // empty input.
                return false;
            }
        }
    }
}
