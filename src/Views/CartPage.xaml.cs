/*
 * Shows the customer's cart from CartStore and sends it as an order. OnAppearing settles the
 * customer ID, from NavigationData or else by loading the signed-in customer. It then loads the
 * cart for that ID before anything is shown, and every later handler uses the stored ID. Quantity
 * edits reprice one item and refresh the total. Removal changes the shown list only after
 * CartStore.ClearFromDatabaseAsync reports success. Placing an order posts one order row per item,
 * then clears each product and empties the cart in memory.
 */
using System.Text;
using EldeLio.Helper;
using EldeLio.Models;
using EldeLio.Services;
using EldeLio.ViewModels;
using Newtonsoft.Json;

namespace EldeLio.Views
{
    /// <summary>
    /// The customer's cart: quantities, removal and placing the order, one order row per item.
    /// </summary>
    public partial class CartPage : ContentPage
    {
        private long _customerId;

        public CartPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            _customerId = NavigationData.CustomerID;
            // A positive ID from the previous page wins. The saved login is tried only when that
            // ID is 0 or less.
            if (_customerId <= 0 && await CustomerService.Instance.LoadCustomerAsync())
                _customerId = CustomerService.Instance.CustomerID;

            if (_customerId <= 0)
            {
                await DisplayAlert("Error", "Customer not loaded", "OK");
                return;
            }

            await CartStore.LoadFromApiAsync(_customerId);
            ShowCart();
        }

        private void ShowCart()
        {
            // Setting ItemsSource to null first makes the list rebind even when GetAll returns the
            // same collection object as before.
            CartCollectionView.ItemsSource = null;
            CartCollectionView.ItemsSource = CartStore.GetAll();
            ShowTotal();
        }

        private void ShowTotal()
        {
            lblTotal.Text = $"Total: ₹{CartStore.GetTotalAmount():F2}";
        }

        private void OnQuantityChanged(object sender, TextChangedEventArgs e)
        {
            // The equality test skips events whose text already matches the item, such as the
            // Entry being filled from its binding, so the item is not repriced needlessly.
            if (sender is Entry entry && entry.BindingContext is CartItem item && item.Quantity != e.NewTextValue)
            {
                item.Quantity = e.NewTextValue;
                CartStore.UpdateItemPrice(item);
                ShowTotal();
            }
        }

        private async void OnRemoveClicked(object sender, EventArgs e)
        {
            if (sender is Button button && button.CommandParameter is CartItem item)
            {
                if (await CartStore.ClearFromDatabaseAsync(_customerId, item.Product.ProductID ?? 0))
                {
                    // The item leaves the shown collection only after the clear succeeds, so a
                    // failure keeps the cart as it was.
                    CartStore.GetAll().Remove(item);
                    ShowCart();
                }
                else
                {
                    await DisplayAlert("Error", "Unable to remove the item.", "OK");
                }
            }
        }

        private async void OnPlaceOrderClicked(object sender, EventArgs e)
        {
            var items = CartStore.GetAll();
            if (items.Count == 0)
            {
                await DisplayAlert("Cart", "Your cart is empty.", "OK");
                return;
            }

            var orders = items.Select(item =>
            {
                // The unit price is BaseMRP when it is positive, else ProductMRP. For example, a
                // total of 300.00 at a BaseMRP of 150 sends a Quantity of 2, and a price of 0
                // sends a Quantity of 0 instead of dividing.
                decimal unitPrice = item.Product.BaseMRP > 0 ? item.Product.BaseMRP : Convert.ToDecimal(item.Product.ProductMRP);
                return new EldeLio_Order
                {
                    CustomerID = _customerId,
                    ProductID = item.Product.ProductID ?? 0,
                    ShopID = item.Product.ShopID ?? item.Shop?.ShopID ?? 0,
                    Quantity = unitPrice > 0 ? item.TotalPrice / unitPrice : 0,
                    TotalAmount = item.TotalPrice,
                    PaybleAmount = item.TotalPrice,
                    DeliveryAddress = CustomerService.Instance.CurrentCustomer?.Address
                };
            }).ToList();

            try
            {
                using var client = new HttpClient();
                var content = new StringContent(JsonConvert.SerializeObject(orders), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(
                    AppSettings.ApiBaseUrl + "api/ValdelioAPI/ManageEldeLioOrder?actionType=add", content);

                // Only a success status clears the cart. A failure status or an exception falls
                // through to the same retry message below.
                if (response.IsSuccessStatusCode)
                {
                    // The products are cleared one by one, and their results are not checked
                    // before the in-memory cart is emptied.
                    foreach (var order in orders)
                        await CartStore.ClearFromDatabaseAsync(_customerId, order.ProductID);
                    CartStore.ClearInMemory();
                    ShowCart();
                    await DisplayAlert("Order", "Your order is placed.", "OK");
                    return;
                }
            }
            catch
            {
            }
            await DisplayAlert("Order", "The order could not be placed. Please try again.", "OK");
        }
    }
}
