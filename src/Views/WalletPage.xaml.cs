/*
 * Shows the current customer's wallet entries and their summed balance each time the page appears.
 * If no customer is held, or the ID is not positive, it first loads one through the shared
 * CustomerService instance and stops with an alert if that fails.
 */
using EldeLio.Services;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldeLio.Views
{
    public partial class WalletPage : ContentPage
    {
        public WalletPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Ensure customer data is loaded
            if (CustomerService.Instance.CurrentCustomer == null || CustomerService.Instance.CustomerID <= 0)
            {
                bool success = await CustomerService.Instance.LoadCustomerAsync();
                if (!success)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Customer details not found. Please try again.", "OK");
                    // Returning here leaves the list and balance label as they were.
                    return;
                }
            }

            // Load wallet data
            int customerId = CustomerService.Instance.CustomerID;
            WalletService walletService = new WalletService();
            var walletData = await walletService.GetWalletAsync(customerId);

            // Bind data to CollectionView
            WalletCollectionView.ItemsSource = walletData ?? new List<EldeLio.Models.EldeLio_WalletDTO>();

            // Update Wallet Balance
            decimal totalBalance = walletData?.Sum(x => x.Wallet.Amount) ?? 0;
            WalletBalanceLabel.Text = $"₹ {totalBalance:F2}";
        }
    }
}
