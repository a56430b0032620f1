/*
 * Holds the signed-in customer in one shared instance and reloads it on demand. LoadCustomerAsync
 * reads the saved mobile and password from SecureStorage, posts them to the customers login
 * action, and keeps the first customer in the returned list. The shortcut properties all read
 * CurrentCustomer, so they stay null, or 0 for CustomerID, until a load succeeds.
 */
using System.Text;
using EldeLio.Helper;
using EldeLio.Models;
using Newtonsoft.Json;

namespace EldeLio.Services
{
    /// <summary>
    /// The signed-in customer, loaded with the stored mobile and password through the customers
    /// login call; every failure leaves no customer and returns false.
    /// </summary>
    public class CustomerService
    {
        public static CustomerService Instance { get; } = new CustomerService();

        public EldeLio_Customer? CurrentCustomer { get; private set; }

        /// <summary>
        /// With no customer this gives 0, and pages treat an ID of 0 or less as not loaded.
        /// </summary>
        public int CustomerID => Convert.ToInt32(CurrentCustomer?.CustomerID ?? 0);
        public string? CustomerName => CurrentCustomer?.Name;
        public string? CustomerCode => CurrentCustomer?.CustomerCode;
        public string? AutomaticAddress => CurrentCustomer?.AutomaticAddress;

        public async Task<bool> LoadCustomerAsync()
        {
            // Cleared first, so a failed or thrown load never leaves the previous customer in
            // place.
            CurrentCustomer = null;
            try
            {
                string? mobile = await SecureStorage.GetAsync("mobile");
                string? password = await SecureStorage.GetAsync("password");
                // If either value is missing or blank, the method returns false without calling
                // the server.
                if (string.IsNullOrWhiteSpace(mobile) || string.IsNullOrWhiteSpace(password))
                    return false;

                using var client = new HttpClient();
                var content = new StringContent(
                    JsonConvert.SerializeObject(new { Mobile = mobile, Password = password }),
                    Encoding.UTF8,
                    "application/json");

                var response = await client.PostAsync(
                    AppSettings.ApiBaseUrl + "api/PortalAPI/Add_Update_List_Search_Delete_EldeLio_Customers?actionType=login",
                    content);
                if (!response.IsSuccessStatusCode)
                    return false;

                var json = await response.Content.ReadAsStringAsync();
                // The login answer is read as a list. An empty list or JSON null leaves no
                // customer, and the method returns false.
                CurrentCustomer = JsonConvert.DeserializeObject<List<EldeLio_Customer>>(json)?.FirstOrDefault();
                return CurrentCustomer != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
