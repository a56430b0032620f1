/*
 * Reads the stored shop id when the page appears, fetches all grouped customer orders from the API
 * and binds only the parts belonging to that shop to the collection view. Load failures are
 * reported in alerts instead of being thrown.
 */
using EldeLio.ViewModels;
using EldeLio.Views;
using Microsoft.Maui.Platform;
using Mopups.Services;
using Newtonsoft.Json;

namespace EldeLio.Views;

public partial class ShopOrdersPage : ContentPage
{
    private readonly int _shopId;

    public ShopOrdersPage()
    {
        InitializeComponent();

    }
    /// <summary>
    /// Runs on every appearance, so the list reloads each time the page is shown; a missing or
    /// non-numeric stored value shows an alert and loads nothing.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        string shopIdStr = await SecureStorage.GetAsync("shopid");

        if (int.TryParse(shopIdStr, out int shopId))
        {
            await LoadOrdersForShop(shopId);
        }
        else
        {
            await DisplayAlert("Error", "Invalid or missing shop ID.", "OK");
        }
    }

    private async Task LoadOrdersForShop(int shopId)
    {
        try
        {
            using var client = new HttpClient();

            // The request carries no body, so narrowing to one shop happens on the client below.
            var response = await client.PostAsync(EldeLio.Helper.AppSettings.ApiBaseUrl + "api/ShopAPI/GetCustomerOrderWithShopDetails", null);

            var orders = new List<CustomerOrderGroupedViewModel>();

            if (!response.IsSuccessStatusCode)
            {
                await DisplayAlert("Error", "Failed to load orders.", "OK");
                return;
            }
            else
            {
                var json = await response.Content.ReadAsStringAsync();
                 orders = JsonConvert.DeserializeObject<List<CustomerOrderGroupedViewModel>>(json);

            }
            
                // Each order yields one row per shop entry whose ShopID matches; an order with
                // shops 3 and 5 gives one row when shopId is 5. A null deserialization result
                // leaves ItemsSource null.
                var filteredOrders = orders?
                .SelectMany(o => o.Shops
                    .Where(s => s.ShopID == shopId)
                    .Select(s => new { o.CustomerName,  o.DeliveryAddress,o.OrderDate,
                        Products = s.Products
                        .Select(p => new { p.ProductName,p.ProductImage, p.Quantity,p.Amount  })
                        .ToList()
                    }))
                    .ToList();
                ShopOrdersCollectionView.ItemsSource = filteredOrders;
        }
         
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Error loading shop orders.\n{ex.Message}", "OK");
        }
    }

    /// <summary>
    /// Flags are checked in priority order, so a rejected order reads Rejected even if also
    /// delivered; all flags false or null give Pending.
    /// </summary>
    private string GetStatus(EldeLio_Order p)
    {
        if (p.IsRejected == true) return "❌ Rejected";
        if (p.IsDelivered == true) return "✅ Delivered";
        if (p.IsReceived == true) return "📦 Received";
        if (p.IsVerified == true) return "✔ Accepted";
        return "⏳ Pending";
    }
}
