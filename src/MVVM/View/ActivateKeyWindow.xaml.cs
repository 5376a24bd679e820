/*
 * Lets the signed-in user redeem a subscription key. The window fills the email box from the app's
 * stored account, and the activate button (or Enter) posts that value and the typed key to a
 * remote function. TryActivateAccount turns every outcome into an ActivateKeyReturn, so a failure
 * comes back as Success false with NO_ACCESS rather than as an exception. On success, the click
 * handler copies the returned level and expiry into the app's stored UserAccount and saves it
 * back. A loading window covers the wait, and a message dialog reports the result.
 */
using PC_Optimisation_Interface.Authentication;
using PC_Optimisation_Interface.Theme;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace PC_Optimisation_Interface.MVVM.View
{
    public partial class ActivateKeyWindow : Window
    {
        public ActivateKeyWindow()
        {
            InitializeComponent();

            // The account's username is shown in EmailBox and is later sent as the discordId field
            // of the request body.
            UserAccount user = ((App)Application.Current).GetUserAccount();
            EmailBox.Text = user.username;
            // Enter is routed through Window_EnterKeyPressed, so a keyboard press follows the same
            // path as a mouse click.
            KeyDown += Window_EnterKeyPressed;
        }
        private void Window_EnterKeyPressed(object sender, KeyEventArgs e)
        {
            // IsEnabled doubles as the in-progress flag set by ActivateButton_Click, so Enter is
            // ignored while an activation is running.
            if (e.Key == Key.Return && ActivateButton.IsEnabled)
            {
                // Trigger the activate button's click event
                ActivateButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }
        private async void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling first stops a second click or Enter from starting a parallel request; the
            // finally block re-enables the button on every path, including the returns inside try.
            ActivateButton.IsEnabled = false;

            // Start async task to activate account on DB
            LoadingWindowView loadingWindow = new LoadingWindowView("Activating key...");
            loadingWindow.Owner = this;
            loadingWindow.Show();

            try
            {
                string keyText = SubscriptionKeyBox.Text;
                // TryActivateAccount catches its own errors, so a failed activation normally
                // arrives here as Success false, not as an exception.
                ActivateKeyReturn result = await TryActivateAccount(EmailBox.Text, keyText);

                if (result.Success)
                {
                    // Create new user object with new access level retrieved from DB and store on local machine
                    App app = (App)Application.Current;
                    // Only permissionLevel and expiryDate are changed on the fetched account
                    // before SetUserAccount stores it.
                    UserAccount user = app.GetUserAccount();
                    user.permissionLevel = result.AuthenticationLevel;
                    user.expiryDate = result.ExpiryDate;
                    app.SetUserAccount(user);

                    // The loading window is closed before the modal dialog, so the two are never
                    // shown together.
                    loadingWindow.Close();

                    // Show success message to user
                    OutputDialogMessage outputDialog = new OutputDialogMessage("The subscription key was successfully activated! You should now have the correct access", null, null);
                    outputDialog.Owner = this;
                    outputDialog.ShowDialog();

                    return;
                }
                else
                {
                    loadingWindow.Close();

                    // Activation unsuccessful, present go to user
                    OutputDialogMessage outputDialog = new OutputDialogMessage("Failed to activated subscription key, if you have already activated, check your access level on dashboard", null, null);
                    outputDialog.Owner = this;
                    outputDialog.ShowDialog();

                    return;
                }

            }
            catch (Exception ex)
            {
                // Only exceptions raised outside TryActivateAccount reach here, for example from
                // reading or storing the account; they are logged and no dialog is shown.
                loadingWindow.Close();
                Console.WriteLine("Failed to activate subscription " + ex.Message);
            }
            finally
            {
                ActivateButton.IsEnabled = true;
            }
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Validates the key as a GUID, posts discordId and the key as JSON, and maps a success
        /// body to level and expiry. Any exception, including a bad key format or a non-success
        /// status, is caught and returned as Success false with NO_ACCESS and a null expiry.
        /// Example: the key "abc" fails Guid.TryParse, throws, and yields that failure result
        /// without any network call.
        /// </summary>
        public static async Task<ActivateKeyReturn> TryActivateAccount(string discordId, string subscriptionKey)
        {

            string url = "https://functions-endpoint.example/api/ActivateSubscriptionKey?code=<FUNCTION_KEY>";

            try
            {
                // Parsing into a Guid rejects malformed input before any request is made, and the
                // serializer then writes the key in Guid's standard hyphenated form.
                if (!Guid.TryParse(subscriptionKey, out Guid subscriptionKeyGuid))
                {
                    throw new Exception("Invalid subscription key format.");
                }

                // Prepare data to send in the body of the POST request
                var requestData = new
                {
                    discordId = discordId,       // discordId in the body
                    subscriptionKey = subscriptionKeyGuid // subscriptionKey in the body
                };

                // Convert the request data to JSON
                var jsonContent = new StringContent(JsonSerializer.Serialize(requestData), Encoding.UTF8, "application/json");

                // Create an HttpClient instance
                using (HttpClient client = new HttpClient())
                {

                    // Make the POST request
                    HttpResponseMessage response = await client.PostAsync(url, jsonContent);

                    // Check if the response is successful (200 status code)
                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("Request to extend successful!");

                        // The body is deserialized with default System.Text.Json options, which
                        // match names case-sensitively, so the response keys must match
                        // ActivateResponse's property names exactly.
                        string responseContent = await response.Content.ReadAsStringAsync();

                        // Deserialize the response into an ActivateResponse object
                        ActivateResponse activationResponse = JsonSerializer.Deserialize<ActivateResponse>(responseContent);

                        Console.WriteLine("Response: " + responseContent);

                        return new ActivateKeyReturn
                        {
                            AuthenticationLevel = activationResponse.AuthenticationLevel,
                            ExpiryDate = activationResponse.ExpiryDate,
                            Success = true
                        };
                    }
                    else
                    {
                        // If the response wasn't successful, throw with the error response
                        string errorResponse = await response.Content.ReadAsStringAsync();
                        // Throwing routes a non-success status into the catch below, so callers
                        // get the same failure result as for a bad key.
                        throw new Exception($"Request to extend failed with status: {response.StatusCode}. Response: {errorResponse}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed when trying to activate subscription. Error: {ex.Message}");
                return new ActivateKeyReturn
                {
                    AuthenticationLevel = AuthenticationLevel.NO_ACCESS,
                    ExpiryDate = null,
                    Success = false
                };
            }
        }

    }
    /// <summary>
    /// Shape of the success body; TryActivateAccount reads only AuthenticationLevel and ExpiryDate
    /// from it.
    /// </summary>
    public class ActivateResponse
    {
        public string HardwareId { get; set; }

        public string UserId { get; set; }

        public AuthenticationLevel AuthenticationLevel { get; set; }

        /// <summary>
        /// Nullable, so a missing or null expiry in the response stays null.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }

        public string Message { get; set; }
    }
    /// <summary>
    /// Result handed back to the UI; Success separates a real activation from the fallback value
    /// with NO_ACCESS and a null expiry.
    /// </summary>
    public class ActivateKeyReturn
    {
        public AuthenticationLevel AuthenticationLevel { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public bool Success { get; set; }
    }
}
