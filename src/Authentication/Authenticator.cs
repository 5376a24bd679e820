using System;
using System.Management;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace PC_Optimisation_Interface.Authentication
{
    public static class Authenticator
    {
        // The motherboard's UUID, which stays the same across reinstalls of Windows
        public static string getHardwareId()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
            {
                foreach (ManagementObject product in searcher.Get())
                {
                    return product["UUID"]?.ToString() ?? "";
                }
            }
            return "";
        }

        public static async Task<UserAccount?> TryLogin(string password)
        {
            string url = "https://functions-endpoint.example/api/Login?code=<FUNCTION_KEY>";

            try
            {
                var requestData = new
                {
                    hardwareId = getHardwareId(),
                    password = password
                };

                var jsonContent = new StringContent(JsonSerializer.Serialize(requestData), Encoding.UTF8, "application/json");

                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.PostAsync(url, jsonContent);
                    string responseContent = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"Login failed with status: {response.StatusCode}. Response: {responseContent}");
                    }

                    LoginResponse loginResponse = JsonSerializer.Deserialize<LoginResponse>(responseContent);
                    return new UserAccount
                    {
                        username = loginResponse.Username,
                        hardwareId = loginResponse.HardwareId,
                        permissionLevel = loginResponse.AuthenticationLevel,
                        expiryDate = loginResponse.ExpiryDate
                    };
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed when trying to login. Error: {ex.Message}");
                return null;
            }
        }

        private class LoginResponse
        {
            public string Username { get; set; }

            public string HardwareId { get; set; }

            public AuthenticationLevel AuthenticationLevel { get; set; }

            public DateTime? ExpiryDate { get; set; }
        }
    }
}
