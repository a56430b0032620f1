/*
 * Logs the user out as soon as the page is built: it wipes all secure storage and preferences,
 * then replaces the app's root page with a new login navigation stack, or shows an alert if a step
 * throws.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;
using System.Threading.Tasks;

namespace EldeLio.Views
{
    public partial class ShopLogoutPage : ContentPage
    {
        public ShopLogoutPage()
        {
            InitializeComponent();
            // A constructor cannot await, so the logout is queued on the main thread, where the
            // root-page swap has to run.
            Device.BeginInvokeOnMainThread(async () => await PerformLogoutAsync());
        }

        private async Task PerformLogoutAsync()
        {
            try
            {
                // Both stores are cleared entirely, not just session keys.
                SecureStorage.RemoveAll();
                Preferences.Clear();
                await Task.Delay(200); // Slight delay

                // Go back to main login
                Application.Current!.MainPage = new NavigationPage(new Login());
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"Logout failed: {ex.Message}", "OK");
            }
        }
    }
}
