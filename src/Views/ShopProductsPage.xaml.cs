/*
 * Shows the products of one shop in a collection view and lets the shop owner share, add or edit
 * them. Each time the page appears, it reads the shop id from secure storage and fetches that
 * shop's products. Sharing copies promotional text to the clipboard, then downloads the product
 * image into the cache directory and opens the platform share sheet with that file. Adding and
 * editing both navigate to ShopProductUpdatePage, with either a blank product or the tapped one.
 */
using EldeLio.Helper;
using EldeLio.Models;
using EldeLio.Services;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System.IO;
namespace EldeLio.Views;

public partial class ShopProductsPage : ContentPage
{
    /// <summary>
    /// Set only by the second constructor and bound through the page itself; product loading uses
    /// the stored shop id, not this object.
    /// </summary>
    public EldeLio_Shop Shop { get; set; }

    /// <summary>
    /// Leaves Shop null and keeps the default binding context.
    /// </summary>
    public ShopProductsPage()
    {
        InitializeComponent();
    }

    public ShopProductsPage(EldeLio_Shop shop)
    {
        InitializeComponent();
        Shop = shop;
        this.BindingContext = this; // To access Shop in XAML bindings
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning from the update page reloads the list.
        LoadProducts();
    }

    private async void OnShareClicked(object sender, EventArgs e)
    {
        // Share reads the product from the button's CommandParameter, while OnUpdateClicked uses
        // the button's BindingContext.
        if (sender is Button button && button.CommandParameter is ProductWithShopDTO model)
        {
            try
            {

                await CustomerService.Instance.LoadCustomerAsync();

                // Prepare message text
                string textToCopy = $"🛍\uFE0F {model.Product.ProductName}\n💰 ₹{model.Product.ProductMRP:F2}\n\n" +
                    "📦 *अब घर बैठे 'घर तक' एप्प के माध्यम से रोजमर्रा का सामान करें ऑर्डर!*\n\n" +
                    "🍜 चाउमीन\n" +
                    "🥦 हरी सब्ज़ी\n" +
                    "🍎 ताजे फल\n" +
                    "💍 ज्वैलरी , श्रृंगार \n" +
                    "🧴 दैनिक ज़रूरत की सभी वस्तुएं\n\n" +
                    "🚚 *सिर्फ़ 1 घंटे में डिलीवरी आपके दरवाजे पर!*\n\n" +
                    "🕒 अब बाजार जाने की कोई जरूरत नहीं — समय बचाइए, सुविधा पाइए।\n\n" +
                    "📲 *घर तक एप्प डाउनलोड करें:* https://app-download.example/Home/GetEldeLio\n\n" +
                    "🎁 *घर तक एप्प का इस्तेमाल करें और विशेष सुविधाओं का लाभ उठाएं!*";

               
                // The text is copied before the image download, so it stays on the clipboard even
                // if the download or share later fails.
                await Clipboard.SetTextAsync(textToCopy);

                // Download image file
                using (var httpClient = new HttpClient())
                {
                    byte[] imageBytes = await httpClient.GetByteArrayAsync(model.Product.ProductImage1);

                    // Save to local storage
                    string fileName = string.Join("_", (model.Product.ProductName?.Replace(" ", "_") + "_share.jpg").Split(Path.GetInvalidFileNameChars()));
                    string filePath = Path.Combine(FileSystem.CacheDirectory, fileName);
                    // A product with the same name overwrites the earlier cached file.
                    File.WriteAllBytes(filePath, imageBytes);

                    // Share image file
                    await Share.Default.RequestAsync(new ShareFileRequest
                    {
                        Title = "Share Product",
                        File = new ShareFile(filePath)
                    });
                    // Shown only after the share request returns.
                    await Application.Current.MainPage.DisplayAlert("Product Info Copied", "Product details copied to clipboard. Paste it in your message after sharing the image.", "OK");
                }
            }
            catch (Exception)
            {
                // A failure in any step, whether loading, copying, downloading, writing or
                // sharing, ends in this one generic alert.
                await Application.Current.MainPage.DisplayAlert("Error", "Unable to share image.", "OK");
            }
        }
    }

    private async void LoadProducts()
    {
        try
        {
            var storedShopId = await SecureStorage.GetAsync("shopid");

            // The id must be stored as a string under "shopid" that parses as an int.
            if (!string.IsNullOrWhiteSpace(storedShopId) && int.TryParse(storedShopId, out int parsedShopId))
            {
                var productService = new ProductService();

                // ✅ Fetch products for this specific shop
                var products = await productService.GetProductWithShopAsyncShopID(parsedShopId);

                // ✅ Bind products to CollectionView
                ShopProductCollectionView.ItemsSource = products;
            }
            else
            {
                await DisplayAlert("Error", "Invalid or missing shop ID.", "OK");
            }
        }
        catch (Exception ex)
        {
            // OnAppearing does not await this async void method, so this catch is the only place
            // its errors are handled.
            await DisplayAlert("Error", "Failed to load products: " + ex.Message, "OK");
        }
    }

    private async void OnAddNewProductClicked(object sender, EventArgs e)
    {
        var storedShopId = await SecureStorage.GetAsync("shopid");
        if (!string.IsNullOrWhiteSpace(storedShopId) && int.TryParse(storedShopId, out int parsedShopId))
        {
            // A blank product, with its shop id taken from storage, goes to the same page that
            // OnUpdateClicked opens for existing products.
            var newProductDTO = new ProductWithShopDTO
            {
                Product = new EldeLio_Product
                {
                    ProductID = 0, // New product, so ID is 0
                    ShopID = parsedShopId,
                    ProductImage1 = null,
                    ProductName = "",
                    ProductMRP = 0
                }
            };

            await Navigation.PushAsync(new ShopProductUpdatePage(newProductDTO));
        }
        else
        {
            await DisplayAlert("Error", "Invalid or missing shop ID.", "OK");
        }
    }

    private async void OnUpdateClicked(object sender, EventArgs e)
    {
        // The button's BindingContext is the collection item. If it is not a ProductWithShopDTO,
        // nothing happens.
        if ((sender as Button)?.BindingContext is ProductWithShopDTO product)
        {
            await Navigation.PushAsync(new ShopProductUpdatePage(product));
        }
    }
}
