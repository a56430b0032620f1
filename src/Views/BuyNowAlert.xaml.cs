using EldeLio.Services;
using Microsoft.Maui.Controls;
using System;

namespace EldeLio.Views
{
    public partial class BuyNowAlert : ContentPage
    {
        /// <summary>
        /// Hides Page.Title; the header label binds to this property through BindingContext = this.
        /// </summary>
        public string Title { get; set; }
        public string Message { get; set; }

        public BuyNowAlert(string title, string message)
        {
            InitializeComponent();
            Title = title;
            Message = message;
            // Set after Title and Message are assigned; the properties raise no change notice, so
            // later assignments would not reach the labels.
            BindingContext = this;
        }

        // ❌ यह "और सामान जोड़े" बटन है: यह अलर्ट को बंद करता है
        private async void OnCloseClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        // ✅ यह "ऑर्डर करें" बटन है:
        private async void OnOrderClicked(object sender, EventArgs e)
        {
            // 1. सबसे पहले CustomerID लाओ
            bool loaded = await CustomerService.Instance.LoadCustomerAsync();

            // The prompt closes whether or not loading succeeded, so the cart or error appears
            // over the page beneath.
            await Navigation.PopModalAsync();

            // A zero or negative ID counts as not loaded.
            if (loaded && CustomerService.Instance.CustomerID > 0)
            {
                // 2. ID मिल गई तो कार्ट पेज पर भेजो
                await Shell.Current.GoToAsync($"{nameof(CartPage)}?customerId={CustomerService.Instance.CustomerID}");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Customer not loaded", "OK");
            }
        }
    }
}
