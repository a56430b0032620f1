/*
 * Loads and shows the logged-in shop's name, mobile number and image each time the page appears.
 * It reads the stored mobile and password from SecureStorage and passes them to ShopService to
 * fetch the shop record. Missing credentials, no record found, or a thrown exception each produce
 * an alert instead.
 */
using EldeLio.Models;
using EldeLio.Services;
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using EldeLio;

namespace EldeLio.Views
{
    public partial class ShopHomePage : ContentPage
    {
        public ShopHomePage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// This runs on every appearance, so the labels are refilled each time the page is shown.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Get saved shop mobile and password from SecureStorage
                string shopNumber = await SecureStorage.GetAsync("mobile");
                string password = await SecureStorage.GetAsync("password");

                // Both values must be non-empty before any backend request is made.
                if (!string.IsNullOrEmpty(shopNumber) && !string.IsNullOrEmpty(password))
                {
                    ShopService shopService = new ShopService();

                    // Fetch shop details from backend
                    EldeLio_Shop loginShop = await shopService.GetLoggedInShopDetailsAsync(shopNumber, password);

                    // When the service returns null, the labels and image keep whatever they
                    // showed before.
                    if (loginShop != null)
                    {
                        lblShopName.Text = loginShop.ShopName;
                        lblShopMobile.Text = $"📞 {loginShop.ShopNumber}";
                        imgShop.Source = loginShop.ShopImage;
                    }
                    else
                    {
                        await DisplayAlert("Error", "Shop details not found.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Shop login info missing.", "OK");
                }
            }
            catch (Exception ex)
            {
                // The exception's message is appended after a line break in the alert text.
                await DisplayAlert("Error", "Unable to load shop data.\n" + ex.Message, "OK");
            }
        }
    }
}
