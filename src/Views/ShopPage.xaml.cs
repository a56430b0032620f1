/*
 * Shows a customer's order history. Each time the page appears, it reads the stored customer id,
 * posts it to the order API and loads the full product list to add names, images and shops. Flat
 * order rows are grouped first by order and then by product, with amounts summed at each level,
 * and the resulting anonymous objects become the collection view's items. Request and parsing
 * failures show an alert rather than throwing.
 */
using EldeLio.Helper;
using EldeLio.Models;
using EldeLio.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EldeLio.Views;

public partial class ShopPage : ContentPage
{
    public ShopPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Convert.ToInt64 turns a missing (null) stored value into 0, so an absent id still sends
        // a request for customer 0.
        var customerId = Convert.ToInt64(await SecureStorage.GetAsync("customerid"));
        await LoadOrderHistoryAsync(customerId);
    }

    private async Task LoadOrderHistoryAsync(long customerId)
    {
        try
        {
            using var client = new HttpClient
            {
                BaseAddress = new Uri(AppSettings.ApiBaseUrl + "api/")
            };

            var orderReq = new EldeLio_Order { CustomerID = customerId };
            var json = JsonConvert.SerializeObject(orderReq);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            // The body carries only the customer id, and the actionType query value selects the
            // lookup by customer.
            var response = await client.PostAsync("ValdelioAPI/ManageEldeLioOrder?actionType=get_by_customer", content);
            if (!response.IsSuccessStatusCode)
            {
                await DisplayAlert("Error", "Failed to load orders.", "OK");
                return;
            }

            string result = await response.Content.ReadAsStringAsync();
            var flatOrders = JsonConvert.DeserializeObject<List<EldeLio_Order>>(result);

            var productService = new ProductService();
            // The whole list is loaded once and then scanned linearly for each product group
            // below.
            var fullProductList = await productService.GetProductWithShopAsync(0);

            var groups = flatOrders
                .GroupBy(o => o.OrderID)
                .Select(orderGroup =>
                {
                    // Address, date, time and status come from the order's first row, so differing
                    // values on later rows of the same order are not shown.
                    var firstItem = orderGroup.First();

                    var productGroups = orderGroup
                        .GroupBy(o => o.ProductID)
                        .Select(g =>
                        {
                            var productInfo = fullProductList.FirstOrDefault(p => p.Product?.ProductID == g.Key);
                            // Products missing from the list fall back to a "Product ID" label,
                            // "Unknown Shop" and shop id 0. Tax is payable minus total: a row with
                            // TotalAmount 100 and PaybleAmount 118 adds 18, so the order's
                            // PayableAmount sums back to 118.
                            return new
                            {
                                ProductID = g.Key,
                                ProductName = productInfo?.Product?.ProductName ?? $"Product ID: {g.Key}",
                                Image = productInfo?.Product?.ProductImage1,
                                Shop = productInfo?.Shop?.ShopName ?? "Unknown Shop",
                                ShopId = productInfo?.Shop?.ShopID ?? 0,
                                Quantity = g.Sum(x => Convert.ToDouble(x.Quantity)),
                                Amount = g.Sum(x => x.TotalAmount),
                                Tax = g.Sum(x => x.PaybleAmount - x.TotalAmount)
                            };
                        }).ToList();

                    return new
                    {
                        OrderID = firstItem.OrderID,
                        Address = firstItem.DeliveryAddress,
                        Date = "Order Date : " + firstItem.OrderDate,
                        Time = "Order Time : " + firstItem.OrderTime,
                        Status = GetStatus(firstItem),
                        Shops = productGroups,
                        ProductTotal = productGroups.Sum(s => s.Amount),
                        TaxTotal = productGroups.Sum(s => s.Tax),
                        PayableAmount = productGroups.Sum(s => (s.Amount + s.Tax))
                    };
                }).ToList();

            OrderCollectionView.ItemsSource = groups;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Unable to load order history.\n" + ex.Message, "OK");
        }
    }

    /// <summary>
    /// The flags are checked in a fixed precedence, so rejected outranks delivered, received and
    /// verified. A null flag counts as unset, and an order with no flag set is Pending.
    /// </summary>
    private string GetStatus(EldeLio_Order order)
    {
        if (order.IsRejected == true) return "❌ Rejected";
        if (order.IsDelivered == true) return "✅ Delivered";
        if (order.IsReceived == true) return "📦 Received";
        if (order.IsVerified == true) return "✔ Accepted";
        return "⏳ Pending";
    }
}
