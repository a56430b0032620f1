/*
 * Reloads the signed-in customer each time the page appears and binds the page to it. If the load
 * fails, it shows an alert and leaves the previous binding context unchanged.
 */
using EldeLio.Services;

namespace EldeLio.Views
{
    /// <summary>
    /// The signed-in customer's details, reloaded each time the page is shown.
    /// </summary>
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!await CustomerService.Instance.LoadCustomerAsync())
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Customer details not found. Please try again.", "OK");
                return;
            }

            BindingContext = CustomerService.Instance.CurrentCustomer;
        }
    }
}
