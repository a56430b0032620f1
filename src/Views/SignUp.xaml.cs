/*
 * Registers a new customer, shop or staff account from the sign-up form, and after a successful
 * post credits referral bonuses up the referrer chain. Register_Clicked checks the form, builds
 * the model for the picked account type, stamps it with a hash-derived code and posts it to that
 * type's add endpoint. It reads the reply as a customer list and passes the first entry's referrer
 * code and ID to DistributeReferralBonusAsync. That method walks up to five referrers and records
 * a wallet credit and a referral-income row for each one. The sign-up button stays disabled while
 * the handler runs and is re-enabled when it returns.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using EldeLio.Models;
using MailKit.Security;
using MimeKit;
using MailKit.Net.Smtp;
using EldeLio.Helper;
using Microsoft.Maui.Devices.Sensors;
using EldeLio.Services;
using System.Net.Http.Json;

namespace EldeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUp : ContentPage
    {
        /// <summary>
        /// This is expression-bodied, so the URL is rebuilt from AppSettings.ApiBaseUrl on each
        /// read; the three endpoints differ only in entity name and all use actionType=add.
        /// </summary>
        private static string apiUrlCustomer => AppSettings.ApiBaseUrl + "api/AppAPI/Add_Update_List_Search_Delete_EldeLio_Customers?actionType=add";
        private static string apiUrlShop => AppSettings.ApiBaseUrl + "api/AppAPI/Add_Update_List_Search_Delete_EldeLio_Shop?actionType=add";
        private static string apiUrlStaff => AppSettings.ApiBaseUrl + "api/AppAPI/Add_Update_List_Search_Delete_EldeLio_Staff?actionType=add";

       

        public SignUp()
        {
            
            InitializeComponent();
        }

        /// <summary>
        /// Hashes the raw, untrimmed name followed by the mobile with SHA-256 and keeps the first 8
        /// hex characters, which are the first 4 bytes in uppercase. The same name and mobile
        /// always give the same code, but a trailing space gives a different one.
        /// </summary>
        private string GenerateCustomerCode(string name, string mobile)
        {
            string input = name + mobile;

            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
                // BitConverter writes bytes as "AB-CD-...", so the dashes are removed before the
                // first 8 characters are taken.
                return BitConverter.ToString(hash).Replace("-", "").Substring(0, 8);
            }
        }


        private async void Login_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Login());
        }

        private async void Register_Clicked(object sender, EventArgs e)
        {
            btnSignup.IsEnabled = false; // Disable button to prevent double-click

            // SelectedItem is null when nothing is picked, and the next check treats that as a
            // missing type.
            string userType = pickerUserType.SelectedItem?.ToString();

            if (string.IsNullOrWhiteSpace(userType))
            {
                await DisplayAlert("Validation", "Please select an account type.", "OK");
                btnSignup.IsEnabled = true;
                return;
            }

            if (string.IsNullOrWhiteSpace(entryName.Text) || string.IsNullOrWhiteSpace(entryMobile.Text))
            {
                await DisplayAlert("Validation", "Name and Mobile are required.", "OK");
                btnSignup.IsEnabled = true;
                return;
            }

            // Computed from the untrimmed entries rather than cleanName and cleanMobile; it
            // becomes CustomerCode or ShopCode, and the staff model does not receive it.
            var userCode = GenerateCustomerCode(entryName.Text, entryMobile.Text);

            string apiUrl = "";
            StringContent content = null;
            // ✅ Trim input values
            string cleanMobile = entryMobile.Text.Trim();
            string cleanName = entryName.Text.Trim();
            // Address is optional, so an empty entry stays null instead of throwing.
            string cleanAddress = entryAddress.Text?.Trim();

           

            // ✅ Serialize base on user type
            if (userType == "Customer")
            {
                // Location, image and automatic-address fields start empty and the wallet and
                // referral totals start at zero. The referral code entry fills both ReferCode and
                // ReferredByCode.
                var newCustomer = new EldeLio_Customer
                {
                    Name = cleanName,
                    Mobile = cleanMobile,
                    Email = entryEmail.Text?.Trim(),
                    Address = cleanAddress,
                    ReferCode = entryReferCode.Text?.Trim(),
                    Latitude = "",
                    Longitude = "",
                    AutomaticAddress = "",
                    RegDate = DateTime.Now.ToString("yyyy-MM-dd"),
                    Time = DateTime.Now.ToString("HH:mm:ss"),
                    IsActive = true,
                    CusImage = "",
                    CustomerCode = userCode,
                    ReferredByCode = entryReferCode.Text?.Trim(),
                    WalletBalance = 0,
                    TotalReferralIncome = 0,
                };
                content = new StringContent(JsonConvert.SerializeObject(newCustomer), Encoding.UTF8, "application/json");
                apiUrl = apiUrlCustomer;
            }
            else if (userType == "Shop")
            {
                // The name entry fills both ShopName and ShopHonour, the mobile becomes
                // ShopNumber, and opening hours default to 09:00 AM to 09:00 PM.
                var newShop = new EldeLio_Shop
                {
                    ShopName = cleanName,
                    ShopNumber = cleanMobile,
                    ShopEmail = entryEmail.Text?.Trim(),
                    ShopAddress = cleanAddress,
                    ShopHonour = cleanName,
                    ShopImage = "",
                    IsActive = true,
                    OpeningTime = "09:00 AM",
                    ClosingTime = "09:00 PM",
                    RegDate = DateTime.Now.ToString("yyyy-MM-dd"),
                    Time = DateTime.Now.ToString("HH:mm:ss"),
                    ShopCode = userCode
                };
                content = new StringContent(JsonConvert.SerializeObject(newShop), Encoding.UTF8, "application/json");
                apiUrl = apiUrlShop;

            }
            else if (userType == "Staff")
            {
                // Identity fields get the placeholder "N/A" and PID starts at 0.
                var newStaff = new EldeLio_Staff
                {
                    Name = cleanName,
                    Mobile = cleanMobile,
                    Email = entryEmail.Text?.Trim(),
                    Address = cleanAddress,
                    FatherName = "N/A",
                    Aadhar = "N/A",
                    PAN = "N/A",
                    Image = "",
                    IsActive = true,
                    PID = 0
                };
                content = new StringContent(JsonConvert.SerializeObject(newStaff), Encoding.UTF8, "application/json");
                apiUrl = apiUrlStaff;
            }

            // Reached when the picked type matches none of the three literal strings above, which
            // are compared case-sensitively.
            if (string.IsNullOrEmpty(apiUrl) || content == null)
            {
                await DisplayAlert("Error", "User type not supported.", "OK");
                btnSignup.IsEnabled = true;
                return;
            }

            // ✅ Submit to API
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.PostAsync(apiUrl, content);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseJson = await response.Content.ReadAsStringAsync();
                        // The reply is read as a list of customers whatever the account type, and
                        // only element 0 is used below. An empty list or a null or failed parse
                        // throws and lands in the catch.
                        List<EldeLio_Customer> registeredCustomers = JsonConvert.DeserializeObject<List<EldeLio_Customer>>(responseJson);

                        // Bonuses are distributed before the welcome page appears. CustomerID goes
                        // through Convert.ToInt32, where a null ID becomes 0, and is widened back
                        // to long for the call.
                        await DistributeReferralBonusAsync(registeredCustomers[0].ReferredByCode, Convert.ToInt32(registeredCustomers[0].CustomerID));
                        // PushModalAsync completes once the modal is shown, so the pop below runs
                        // without waiting for OK to be pressed.
                        await Navigation.PushModalAsync(new CustomAlertPage("Success", $"प्रिय" + registeredCustomers[0].Name + " घर तक एप्प में आपका स्वागत है। आपका रजिस्ट्रेशन सफलता पूर्वक किया गया। धन्यवाद ", "OK"));

                        if (userType == "Customer")
                        {

                            // Removes the sign-up page from the navigation stack and returns to
                            // the page that opened it.
                            await Navigation.PopAsync();

                        }
                        else
                        {
                            await Navigation.PopAsync();
                        }

                    }
                    else
                    {
                        // A non-success status shows a generic failure naming the account type,
                        // and the response body is not read.
                        await DisplayAlert("Error", $"Failed to register {userType}.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Network failures and parsing or indexing errors on the reply show up here as the
                // raw exception message.
                await DisplayAlert("Exception", ex.Message, "OK");
            }

            btnSignup.IsEnabled = true; // Re-enable after done
        }
        /// <summary>
        /// Walks the referral chain upward from the new customer's referrer. Level 1, the direct
        /// referrer, gets 5, level 2 gets 4, and so on down to 1 at level 5. The walk stops early
        /// when a code is empty, a lookup fails, or it returns no customer or ID. Example: if C was
        /// referred by B and B by A, who has no referrer, B gets 5, A gets 4, and the loop ends at
        /// level 3 on A's empty code. Any exception ends the walk without telling the caller.
        /// </summary>
        public async Task DistributeReferralBonusAsync(string referredByCode, long newCustomerId)
        {
            try
            {
                var levelBonuses = new Dictionary<int, decimal>
        {
            { 1, 5m },
            { 2, 4m },
            { 3, 3m },
            { 4, 2m },
            { 5, 1m }
        };

                using var client = new HttpClient();
                client.BaseAddress = new Uri(AppSettings.ApiBaseUrl + "api/AppAPI/");

                string currentReferCode = referredByCode;
                int level = 1;
                while (level <= 5)
                {
                    if (string.IsNullOrEmpty(currentReferCode))
                        break;

                    // Fetch referrer customer
                    var referrerContent = new StringContent(JsonConvert.SerializeObject(currentReferCode), Encoding.UTF8, "application/json");
                    // The refer code is sent as a JSON string literal in the body, in quotes, not
                    // as a query parameter.
                    var res = await client.PostAsync("GetCustomerByReferCode", referrerContent);
                    if (!res.IsSuccessStatusCode)
                        break;

                    var referrerJson = await res.Content.ReadAsStringAsync();
                    var referrer = JsonConvert.DeserializeObject<EldeLio_Customer>(referrerJson);
                    if (referrer == null) break;
                    // Without an ID the referrer cannot be credited, so the chain ends here rather
                    // than skipping to the next level.
                    if (!referrer.CustomerID.HasValue) break;
                    long referrerId = referrer.CustomerID.Value;

                    // Levels 1 to 5 always hit the table because the loop condition stops after
                    // level 5.
                    decimal bonus = levelBonuses.ContainsKey(level) ? levelBonuses[level] : 0;

                    // Add wallet transaction for referrer
                    await new WalletService().AddTransactionAsync(new EldeLio_WalletTransaction
                    {
                        CustomerID = referrerId,
                        Amount = bonus,
                        Type = "credit",
                        Description = $"Referral Bonus (Level {level})"
                    });
                    // Add referral income record
                    await SaveReferralIncomeAsync(referrerId, newCustomerId, level, bonus);

                    // Move up the chain - fetch next referrer
                    currentReferCode = referrer.ReferredByCode;
                    // Together with the code reassignment above, the next pass looks up whoever
                    // referred this referrer, one level further up.
                    level++;
                }
            }
            catch (Exception)
            {
            }
        }




        /// <summary>
        /// Posts one referral-income row linking the paid referrer to the newly registered customer
        /// at the given level, stamped with local time. The response is not inspected.
        /// </summary>
        private async Task SaveReferralIncomeAsync(long referrerId, long referredId, int level, decimal amount)
        {
            var referralIncome = new EldeLio_ReferralIncome
            {
                ReferrerCustomerID = referrerId,
                ReferredCustomerID = referredId,
                Level = level,
                Amount = amount,
                EntryDate = DateTime.Now
            };

            var content = new StringContent(JsonConvert.SerializeObject(referralIncome), Encoding.UTF8, "application/json");

            using var client = new HttpClient();
            var response = await client.PostAsync(AppSettings.ApiBaseUrl + "api/AppAPI/AddReferralIncome", content);
        }


        /// <summary>
        /// Looks up a customer by refer code through the same endpoint the bonus walk uses and
        /// returns its CustomerID. It returns 0 when the request fails, the body deserializes to
        /// null or the ID is missing. Network exceptions are not caught here.
        /// </summary>
        public async Task<long> GetCustomerIdByReferCodeAsync(string referCode)
        {
            using (var client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(referCode), Encoding.UTF8, "application/json");
                var res = await client.PostAsync(AppSettings.ApiBaseUrl + "api/AppAPI/GetCustomerByReferCode", content);
                if (res.IsSuccessStatusCode)
                {
                    var json = await res.Content.ReadAsStringAsync();
                    var customer = JsonConvert.DeserializeObject<EldeLio_Customer>(json);
                    return customer?.CustomerID ?? 0;
                }
            }
            return 0;
        }


        /// <summary>
        /// Checks location-when-in-use permission and asks for it only if it is not already
        /// granted. It then requests a best-accuracy fix with a 15-second timeout and stores the
        /// coordinates in AppSettings. A denied permission, a null fix or any exception leaves the
        /// stored values unchanged.
        /// </summary>
        private async Task PrefetchLocationAsync()
        {
            try
            {
                var status = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                    status = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>();

                if (status == PermissionStatus.Granted)
                {
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest
                    {
                        DesiredAccuracy = GeolocationAccuracy.Best,
                        Timeout = TimeSpan.FromSeconds(15)
                    });
                    if (location != null)
                    {
                        AppSettings.Latitude = location.Latitude;
                        AppSettings.Longitude = location.Longitude;
                    }
                }
            }
            catch { }
        }

    }
}
