/*
 * Shows a spinner page at startup, then tries to sign in again with the user type, mobile and
 * password kept in SecureStorage. If that works, a shell is chosen by user type; otherwise a
 * navigation page holding Login is shown.
 */
using System;
using EldeLio.Converter;
using EldeLio.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace EldeLio
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // Lets Shell navigation find CartPage by the name "CartPage".
            Routing.RegisterRoute("CartPage", typeof(Views.CartPage));
            // The spinner stays up until the login check below replaces MainPage.
            MainPage = GetLoadingPage();
            // Not awaited, as a constructor can't await; the method catches its own errors.
            CheckAutoLoginAsync();
        }

        private ContentPage GetLoadingPage()
        {
            return new ContentPage
            {
                Content = new ActivityIndicator
                {
                    IsRunning = true,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Color = Colors.Blue
                }
            };
        }

        private async void CheckAutoLoginAsync()
        {
            try
            {
                string userType = await SecureStorage.GetAsync("userType");
                string mobile = await SecureStorage.GetAsync("mobile");
                string password = await SecureStorage.GetAsync("password");

                // All three stored values must be non-blank, or the Login page is shown.
                if (!string.IsNullOrWhiteSpace(userType) &&
                    !string.IsNullOrWhiteSpace(mobile) &&
                    !string.IsNullOrWhiteSpace(password))
                {
                    var login = new Login();
                    var loginSuccess = await login.InvokeMethodFromOutside(userType, mobile, password);
                    if (loginSuccess)
                    {
                        SetMainPage(userType);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Auto-login failed: " + ex.Message);
            }

            // Reached on missing values, a failed login or an exception.
            MainPage = new NavigationPage(new Login());
        }

        private void SetMainPage(string userType)
        {
            // Only an exact, case-sensitive "Shop" gets ShopShell; any other value gets AppShell.
            if (userType == "Shop")
                MainPage = new ShopShell();
            else
                MainPage = new AppShell();
        }
    }
}
