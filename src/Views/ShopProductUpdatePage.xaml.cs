/*
 * Lets a shop add a new product or edit an existing one. The constructor prefills the form from
 * the given ProductWithShopDTO, OnAppearing fills the unit picker from the server, and tapping the
 * image lets the user pick a new picture. On save, the form is checked, any picked image is
 * uploaded first and its returned URL is stored on the product. The product is then sent to
 * ProductService as an add when ProductID is 0, or as an update otherwise. _selectedFile carries
 * the picked image from OnImageTapped to OnSaveClicked.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using EldeLio.Helper;
using EldeLio.Models;
using Microsoft.Maui.Storage;
using Mopups.Services;
using Newtonsoft.Json;

namespace EldeLio.Views;

public partial class ShopProductUpdatePage : ContentPage
{
    /// <summary>
    /// OnSaveClicked edits this product in place; a ProductID of 0 marks a product that does not
    /// exist yet.
    /// </summary>
    private ProductWithShopDTO _product;
    /// <summary>
    /// Set only when the user picks an image; null on save means the existing ProductImage1 is
    /// kept.
    /// </summary>
    private FileResult _selectedFile = null;
    private readonly ProductService _productService;

    public ShopProductUpdatePage(ProductWithShopDTO product)
    {
        _productService = new ProductService();

        InitializeComponent();
        _product = product;

        // Update page title dynamically
        Title = _product.Product.ProductID == 0 ? "Add New Product" : "Update Product";

        // Load product image
        imgProduct.Source = string.IsNullOrEmpty(_product.Product.ProductImage1)
            ? "placeholder.png"
            : _product.Product.ProductImage1;

        // Prefill fields
        entryProductName.Text = _product.Product.ProductName;
        // A zero or negative MRP leaves the field empty so a new product starts blank; positive
        // values show with two decimals, e.g. 49.5 becomes 49.50.
        entryMRP.Text = _product.Product.ProductMRP > 0 ? _product.Product.ProductMRP.ToString("F2") : string.Empty;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs each time the page appears, so the unit list is fetched again on every appearance.
        await LoadProductTypesAsync(); // Load ProductTypes here
    }

    private async void OnImageTapped(object sender, EventArgs e)
    {
        // Without storage read permission, the file picker is never opened.
        if (!await CheckStoragePermissionAsync())
        {
            await DisplayAlert("Permission Denied", "Storage access is required to select image.", "OK");
            return;
        }

        try
        {
            var file = await FilePicker.PickAsync(new PickOptions
            {
                PickerTitle = "Select Product Image",
                FileTypes = FilePickerFileType.Images
            });

            if (file != null)
            {
                _selectedFile = file;
                using var stream = await file.OpenReadAsync();
                // The bytes are copied into memory because the picked file's stream is disposed
                // when this block ends.
                var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                memoryStream.Position = 0;

                // The factory builds a fresh MemoryStream over the array each time the image
                // source asks for a stream.
                imgProduct.Source = ImageSource.FromStream(() =>
                    new MemoryStream(memoryStream.ToArray()));
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Image selection failed: {ex.Message}", "OK");
        }
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        activityLoader.IsVisible = true;
        activityLoader.IsRunning = true;

        // With no selection, UnitsID stays 0; the unit type is only applied when adding a new
        // product.
        var selectedItem = pickerUnitType.SelectedItem as EldeLio_ProductType;
        Int64 UnitsID = 0;
        if (selectedItem != null)
        {
            UnitsID = Convert.ToInt32(selectedItem.ProductTypeID);
        }

        // Only name and MRP are required; an MRP that fails to parse still passes here and is
        // saved as 0 below.
        if (string.IsNullOrWhiteSpace(entryProductName.Text) ||
            string.IsNullOrWhiteSpace(entryMRP.Text))
        {
            activityLoader.IsVisible = false;
            activityLoader.IsRunning = false;
            await DisplayAlert("Validation Error", "Please fill all required fields.", "OK");
            return;
        }

        string uploadedImageUrl = null;

        // The image is uploaded before the product is saved, so a failed upload stops the save
        // before the model is changed.
        if (_selectedFile != null)
        {
            uploadedImageUrl = await UploadImageToServer(_selectedFile);
            if (string.IsNullOrEmpty(uploadedImageUrl))
            {
                activityLoader.IsVisible = false;
                activityLoader.IsRunning = false;
                await DisplayAlert("Error", "Image upload failed. Try again.", "OK");
                return;
            }
        }

        // Update product model fields
        _product.Product.ProductName = entryProductName.Text?.Trim();
        // Parsing uses the current culture, so the decimal separator follows the device settings.
        _product.Product.ProductMRP = double.TryParse(entryMRP.Text, out var mrp) ? mrp : 0;
        if (!string.IsNullOrEmpty(uploadedImageUrl))
        {
            _product.Product.ProductImage1 = uploadedImageUrl;
        }

        bool success = false;

        // A ProductID of 0 selects add, which also sets the unit type and a shop code read from
        // secure storage; an update keeps the existing ProductTypeID and ShopCode.
        if (_product.Product.ProductID == 0)
        {
            // Add New Product
            string shopCode = await SecureStorage.GetAsync("password");
            _product.Product.ProductTypeID = UnitsID;
            _product.Product.ShopCode = shopCode;
            var addResult = await _productService.AddProductAsync(_product.Product);
            // Success is judged only by the service returning a non-null result.
            success = addResult != null;
        }
        else
        {
            // Update Existing Product
            var updateResult = await _productService.UpdateProductAsync(_product.Product);
            success = updateResult != null;
        }

        if (success)
        {
            await DisplayAlert("Success", _product.Product.ProductID == 0 ? "Product added successfully." : "Product updated successfully.", "OK");
            activityLoader.IsVisible = false;
            activityLoader.IsRunning = false;
            await Navigation.PopAsync();
        }
        else
        {
            activityLoader.IsVisible = false;
            activityLoader.IsRunning = false;
            await DisplayAlert("Error", "Operation failed. Please try again.", "OK");
        }
    }



    /// <summary>
    /// Returns the server's response text with all double quotes removed, so a JSON string body
    /// "x.webp" becomes x.webp. Returns null after showing an alert when the status is not
    /// successful or an exception occurs.
    /// </summary>
    private async Task<string> UploadImageToServer(FileResult file)
    {
        try
        {
            string uploadUrl = AppSettings.ApiBaseUrl + "EldeLio/UoloadProductImage";

            using var content = new MultipartFormDataContent();
            using var fileStream = await file.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await fileStream.CopyToAsync(memoryStream);
            memoryStream.Position = 0;

            var fileContent = new StreamContent(memoryStream);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/webp");
            // The whole file is sent as form field "file" under its original file name; the part
            // is always labelled image/webp.
            content.Add(fileContent, "file", file.FileName);

            using var client = new HttpClient();
            var response = await client.PostAsync(uploadUrl, content);

            if (response.IsSuccessStatusCode)
            {
                string resultString = await response.Content.ReadAsStringAsync();
                return resultString.Replace("\"", "");
            }
            else
            {
                await DisplayAlert("Upload Failed", "Server rejected image upload.", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Upload Error", ex.Message, "OK");
        }
        return null;
    }

    /// <summary>
    /// Permission is requested only if it is not already granted; the result is true only when the
    /// final status is Granted.
    /// </summary>
    private async Task<bool> CheckStoragePermissionAsync()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
        if (status != PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<Permissions.StorageRead>();
        }
        return status == PermissionStatus.Granted;
    }

    private async Task LoadProductTypesAsync()
    {
        try
        {
            var emptyProductType = new EldeLio_ProductType();
            // An empty EldeLio_ProductType is posted as the body; the list action reads its choice
            // from the query string.
            string customJson = Newtonsoft.Json.JsonConvert.SerializeObject(emptyProductType);

            using var client = new HttpClient();
            // An empty EldeLio_ProductType is serialized as the JSON body.
            var content = new StringContent(customJson, System.Text.Encoding.UTF8, "application/json");
            string url = AppSettings.ApiBaseUrl + $"api/ValdelioAPI/ManageEldeLioProductType?actionType=list";

            var response = await client.PostAsync(url, content);
            if (response.IsSuccessStatusCode)
            {
                var productTypesJson = await response.Content.ReadAsStringAsync();

                var productTypesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EldeLio_ProductType>>(productTypesJson);
                // The deserialized list becomes the picker's items, and ProductSaleIn supplies
                // each item's shown text. A failed request or exception shows an alert and leaves
                // the picker unchanged.
                pickerUnitType.ItemsSource = productTypesList;
                pickerUnitType.ItemDisplayBinding = new Binding("ProductSaleIn"); // Display unit name (KG or PC)
            }
            else
            {
                await DisplayAlert("Error", "Failed to load product types.", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", ex.Message, "OK");
        }
    }
}
