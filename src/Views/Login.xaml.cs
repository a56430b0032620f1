/*
 * Signs a user in as Customer, Shop or Staff by posting credentials as JSON to an endpoint chosen
 * by role, and counts a non-empty list in the response as success. The button handler checks the
 * inputs and shows a loader. On success it replaces the app's main page with a shell picked by
 * role. PerformAutoLoginAsync sends the request and, on success, saves session values to
 * SecureStorage through SaveUserSession. Customer logins also store the device location in
 * AppSettings before the session is saved. InvokeMethodFromOutside runs the same request path
 * without touching the UI.
 */
using EldeLio.Helper;
using EldeLio.Models;
using Microsoft.Maui.Devices.Sensors;
using Newtonsoft.Json;
using System.Net.Http.Json;
using System.Text;

namespace EldeLio.Views;

public partial class Login : ContentPage
{
	public Login()
	{
		InitializeComponent();
	}

    /// <summary>
    /// This is an async void event handler, so the catch below is what turns exceptions into an
    /// alert instead of letting them escape.
    /// </summary>
    private async void Login_Clicked(object sender, EventArgs e)
    {
        // --- UI: loading on ---
        btnLogin.IsEnabled = false;
        loginLoader.IsVisible = true;
        loginLoader.IsRunning = true;

        // --- Capture inputs ---
        var userType = pickerUserType.SelectedItem?.ToString();
        var mobile = entryMobile.Text?.Trim();
        var password = entryPassword.Text?.Trim();

        // The validation returns still pass through finally, so the button and loader are restored
        // on every path.
        try
        {
            // --- Simple validation ---
            if (string.IsNullOrWhiteSpace(userType))
            {
                await Navigation.PushModalAsync(new CustomAlertPage("Validation", "Please select a user type.", "OK"));
                return;
            }

            if (string.IsNullOrWhiteSpace(mobile) || string.IsNullOrWhiteSpace(password))
            {
                await Navigation.PushModalAsync(new CustomAlertPage("Validation", "Please enter both mobile number and password.", "OK"));
                return;
            }

            // --- Call combined logic ---
            var loginSuccess = await PerformAutoLoginAsync(userType, mobile, password);

            // Setting MainPage replaces the whole navigation stack. Every successful role other
            // than Shop, meaning Customer or Staff, gets AppShell.
            if (loginSuccess)
            {
                // Navigate to the right shell based on userType
                if (userType == "Shop")
                {
                    Application.Current.MainPage = new ShopShell();
                }
                else
                {
                    Application.Current.MainPage = new AppShell();
                }
                return;
            }

            // Invalid credentials / endpoint down
            await Navigation.PushModalAsync(new CustomAlertPage(
                "Login Failed",
                "Invalid credentials. Please try again.",
                "OK"));
        }
        catch (Exception ex)
        {
            // This catches network and JSON exceptions from PerformAutoLoginAsync, which does not
            // catch them itself.
            await DisplayAlert("Error", ex.Message, "OK");
        }
        finally
        {
            // --- UI: loading off ---
            btnLogin.IsEnabled = true;
            loginLoader.IsVisible = false;
            loginLoader.IsRunning = false;
        }
    }

    // --- PRIVATE: actual login + persist session ---
    private async Task<bool> PerformAutoLoginAsync(string userType, string mobile, string password)
    {
        // An unknown userType gives a null URL and returns false before any request is made. For
        // that reason BuildLoginModel's null branch is never reached from here.
        var apiUrl = GetApiUrl(userType);
        if (string.IsNullOrEmpty(apiUrl))
        {
            return false;
        }

        var loginObj = BuildLoginModel(userType, mobile, password);
        // JSON property names come from the anonymous type's members, so a Shop login sends
        // {"ShopMobile":...,"ShopPassword":...}.
        var content = new StringContent(JsonConvert.SerializeObject(loginObj), Encoding.UTF8, "application/json");


        using var client = new HttpClient();

        // The endpoint takes the action from the query string, for example
        // ".../ManageEldeLioShop?actionType=login".
        var response = await client.PostAsync(apiUrl + "?actionType=login", content);
        if (!response.IsSuccessStatusCode)
        {
            return false;
        }

        var result = await response.Content.ReadAsStringAsync();

        // Success requires a non-empty deserialized list, and only the first element's ID is kept.
        // A body of "[]" or "null" falls through to return false.
        switch (userType)
        {
            case "Customer":
                {
                    var customers = JsonConvert.DeserializeObject<List<EldeLio_Customer>>(result);
                    if (customers != null && customers.Any())
                    {
                        // The prefetch swallows its own errors, so it cannot fail the login. It
                        // can still delay the session save while a permission prompt is open or a
                        // location lookup of up to 10 seconds runs.
                        await PrefetchLocationAsync();
                        await SaveUserSession(userType, mobile, password, customerid: customers[0].CustomerID.ToString());

                        return true;
                    }

                    break;
                }

            case "Shop":
                {
                    var shops = JsonConvert.DeserializeObject<List<EldeLio_Shop>>(result);
                    if (shops != null && shops.Any())
                    {
                        var shop = shops[0];
                        await SaveUserSession(userType, mobile, password, shopID: shop.ShopID.ToString());
                        
                        return true;
                    }

                    break;
                }

            case "Staff":
                {
                    var staffMembers = JsonConvert.DeserializeObject<List<EldeLio_Staff>>(result);
                    if (staffMembers != null && staffMembers.Any())
                    {
                        // Staff sessions store no ID, only the three common keys.
                        await SaveUserSession(userType, mobile, password);

                        return true;
                    }

                    break;
                }
            default:
                {
                    break;
                }
        }

        return false;
    }

    // --- Small helpers to keep it tidy ---
    private async Task SaveUserSession(string userType, string mobile, string password, string? customerid = null, string? shopID = null)
    {
        // userType, mobile and password are written on every call, while customerid and shopid are
        // written only when supplied. A customerid or shopid saved by an earlier session is not
        // removed here.
        await SecureStorage.SetAsync("userType", userType);
        await SecureStorage.SetAsync("mobile", mobile);
        await SecureStorage.SetAsync("password", password);
        if (!string.IsNullOrEmpty(customerid))
            await SecureStorage.SetAsync("customerid", customerid);
        if (!string.IsNullOrEmpty(shopID))
            await SecureStorage.SetAsync("shopid", shopID);
    }

    // --- Small helpers to keep it tidy ---
    // these provide the proper body per role
    private object BuildLoginModel(string userType, string mobile, string password)
    {
        return userType switch
        {
            "Customer" or "Staff" => new { Mobile = mobile, Password = password },
            "Shop" => new { ShopMobile = mobile, ShopPassword = password },
            _ => null
        };
    }

    private string GetApiUrl(string userType)
    {
        return userType switch
        {
            "Customer" => AppSettings.ApiBaseUrl + "api/PortalAPI/Add_Update_List_Search_Delete_EldeLio_Customers",
            "Shop" => AppSettings.ApiBaseUrl + "api/PortalAPI/ManageEldeLioShop",
            "Staff" => AppSettings.ApiBaseUrl + "api/PortalAPI/Add_Update_List_Search_Delete_EldeLio_Staff",
            _ => null
        };
    }

    // --- Helper: warm up location so maps/page later is snappy ---
    private async Task PrefetchLocationAsync()
    {
        try
        {
            // Permission is requested only when it is not already granted. If it is denied, the
            // AppSettings coordinates stay unchanged.
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            if (status == PermissionStatus.Granted)
            {
                // The timeout limits the wait to 10 seconds. A null location also leaves the
                // earlier coordinates in place.
                var req = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                var loc = await Geolocation.GetLocationAsync(req);
                if (loc != null)
                {
                    EldeLio.Helper.AppSettings.Latitude = loc.Latitude;
                    EldeLio.Helper.AppSettings.Longitude = loc.Longitude;
                }
            }
        }
        catch
        {
            // ignore any errors so login UX is never affected
        }
    }

    private async void SignUp_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new SignUp());
    }

    // --- Entry point for outside callers, backed by the same logic ---
    public async Task<bool> InvokeMethodFromOutside(string userType, string mobile, string password)
    {
        // No input checks happen here, so null or blank values go straight into the request.
        var loginSuccess = await PerformAutoLoginAsync(userType, mobile, password);

        if(loginSuccess) 
        { 
            // This runs for every role on success, so Shop and Staff also get a location prefetch.
            // Customer already had one inside PerformAutoLoginAsync, so it runs a second time.
            await PrefetchLocationAsync();
        }

        return loginSuccess;
    }
}
