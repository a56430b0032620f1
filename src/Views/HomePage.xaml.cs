/*
 * Drives the home screen: it binds to itself, loads the current customer once, shows any active
 * flash notice and an update prompt as modals, then fills the shop list and a shuffled product
 * list in which products updated today come first. Tapping a shop reorders the product list so
 * that shop's items lead, and the search box filters by product name. Other handlers share product
 * or referral text, download product images into the cache directory, add items to the cart
 * through CartStore, and route to the cart page via Shell once the customer loads. _allProducts
 * keeps the full ordered list that every reordering and search starts from.
 */
using EldeLio.Helper;
using EldeLio.Models;
using EldeLio.Popups;
using EldeLio.Services;
using EldeLio.ViewModels;
using Microsoft.Maui.Storage;
using Mopups.Services;
using Newtonsoft.Json;
using System.Globalization;
using System.Net.Http;

namespace EldeLio.Views
{
    public partial class HomePage : ContentPage
    {
        private bool _isTimerRunning;

        /// <summary>
        /// Copied from CustomerService in LoadDataAsync; the cart handlers below read the ID from
        /// CustomerService directly.
        /// </summary>
        private int _CustomerID;

        /// <summary>
        /// Plain auto-properties with no change notification, so LoadDataAsync raises
        /// OnPropertyChanged itself after setting them.
        /// </summary>
        public string CustomerName { get; set; }
        public string CustomerCode { get; set; }
        public string AutomaticAddress { get; set; }
        /// <summary>
        /// Full product list in display order: flashing items first, each group shuffled. It is
        /// replaced on each load and never changed in place, so shop taps and searches always start
        /// from the same order.
        /// </summary>
        private List<ProductWithShopDTO> _allProducts = new();
        /// <summary>
        /// The list last assigned to ProductCollectionView by a load, a shop tap or
        /// ShowAllProducts; search results are bound without being stored here.
        /// </summary>
        private List<ProductWithShopDTO> _filteredProducts = new();
        /// <summary>
        /// Makes OnAppearing run its work once, so returning from the cart or a modal does not
        /// repeat the alerts and the reload.
        /// </summary>
        private bool _isFirstLoad = true;
        public HomePage()
        {
            InitializeComponent();
            // XAML bindings such as CustomerName resolve against this page itself.
            BindingContext = this;
        }
        /// <summary>
        /// Set to true after LoadDataAsync returns, even when the customer did not load, because
        /// LoadDataAsync catches its own errors.
        /// </summary>
        private bool _isCustomerDataLoaded = false;
        /// <summary>
        /// Order matters: customer data, then the flash notice, then the version check, then
        /// products. PushModalAsync completes once the modal is shown, not when it is closed, so
        /// the update prompt can stack above the flash notice and products load behind both.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!_isFirstLoad) return;

            _isFirstLoad = false;

            if (!_isCustomerDataLoaded)
            {
                await LoadDataAsync();
                _isCustomerDataLoaded = true;
            }
            // 1. पहले ऐप फ्लैश मैसेज चेक करो
            var flashService = new FlashService();
            // A null result means there is no active message, and the notice is skipped.
            var flashMessage = await flashService.GetActiveFlashMessageAsync();

            if (flashMessage != null)
            {
                // 2. अगर फ्लैश मैसेज है, तो CustomAlertPage दिखाओ (अपडेट अलर्ट नहीं)
                await Navigation.PushModalAsync(new CustomAlertPage(
                    "📢 *महत्वपूर्ण सूचना*",
                    flashMessage.Messages,
                    "OK"
                ));

            }

            // 3. फिर versioning check करो
            var (isUpdated, message) = await AppVersionHelper.CheckForUpdates();

            // 4. अगर अपडेट नहीं है, तो अपडेट डायलॉग दिखाओ
            if (!isUpdated)
            {
                // The message returned by the version check is placed in parentheses inside the
                // prompt text.
                await Navigation.PushModalAsync(new CustomAlertOnlyAppUpdation(
                    "🔔 नया अपडेट उपलब्ध है",
                    $"आपके EldeLio ऐप का नया संस्करण ({message}) उपलब्ध है। कृपया अभी अपडेट करें।"
                ));
            }


            // LoadNearbyProductsAsync catches its own exceptions, so Hide is still reached after a
            // failed load.
            LoadingOverlay.Show();
            await Task.WhenAll(LoadNearbyProductsAsync());

            LoadingOverlay.Hide();

    }

        /// <summary>
        /// Downloads the product's first image into the cache directory, then opens the share sheet
        /// with text giving the name, the MRP to two decimals (45 becomes "₹45.00") and the shop
        /// name. A failure in the download, the file write or the share shows the exception
        /// message.
        /// </summary>
        private async void OnShareProductClicked(object sender, EventArgs e)
        {

            if (sender is Button button && button.CommandParameter is ProductWithShopDTO product)
            {
                try
                {
                    // Step 1: Download the image
                    string imageUrl = product.Product.ProductImage1;
                    using var httpClient = new HttpClient();
                    var imageBytes = await httpClient.GetByteArrayAsync(imageUrl);

                    // Tick-based names give each share its own file, so repeated shares do not
                    // overwrite one another.
                    string fileName = $"product_{DateTime.Now.Ticks}.jpg";
                    string imagePath = Path.Combine(FileSystem.CacheDirectory, fileName);

                    // Step 2: Save image to cache directory
                    File.WriteAllBytes(imagePath, imageBytes);

                    // Step 3: Compose message
                    string message = $"🛍️ {product.Product.ProductName}\n" +
                                     $"Price: ₹{product.Product.ProductMRP:F2}\n" +
                                     $"From Shop: {product.Shop.ShopName}\n\n" +
                                   "Download EldeLio App Now!";

                    // Step 4: Share the product text
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Title = "Share Product",
                        Text = message

                    });

                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", "Unable to share: " + ex.Message, "OK");
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _isTimerRunning = false;
        }
        /// <summary>
        /// Shows the overlay and asks CustomerService to load. Fields are copied only when it
        /// returns true; on false the previous values stay. Exceptions become an alert, and finally
        /// hides the overlay on every path.
        /// </summary>
        private async Task LoadDataAsync()
        {
            LoadingOverlay.Show();
            try
            {
                if(await CustomerService.Instance.LoadCustomerAsync()) {
                CustomerName = CustomerService.Instance.CustomerName;
                CustomerCode = CustomerService.Instance.CustomerCode;
                _CustomerID = CustomerService.Instance.CustomerID;
                AutomaticAddress = CustomerService.Instance.AutomaticAddress;

                OnPropertyChanged(nameof(CustomerName));
                OnPropertyChanged(nameof(CustomerCode));
                OnPropertyChanged(nameof(AutomaticAddress));
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                LoadingOverlay.Hide();
            }
        }
        /// <summary>
        /// Binds the shop list straight from ShopService, then fetches products with argument 0 and
        /// builds the ordered product list. Any exception ends in a single error alert.
        /// </summary>
        private async Task LoadNearbyProductsAsync()
        {
            try
            {
                var shopService = new ShopService();
                var productService =  new ProductService();
                ShopCollectionView.ItemsSource = await shopService.GetAllShopsAsync();


                var query = await productService.GetProductWithShopAsync(0);
        


                // A null query gives null > 0, which is false, so a null result and an empty one
                // both reach the "No products found" branch.
                if (query?.Count > 0)
                {

                    var loadedProducts = new List<ProductWithShopDTO>();

                    var today = DateTime.Today; // आज की तारीख

                    // LastUpdated is turned into a string and parsed as dd/MM/yyyy. Another
                    // format, or a null Product, fails the parse and leaves IsFlashing as it
                    // arrived, since the flag is only ever set to true here.
                    foreach (var item in query)
                    {
                        // अगर फ्लैश होना है (LastUpdated = आज की तारीख)
                        if (DateTime.TryParseExact(item.Product?.LastUpdated.ToString(), "dd/MM/yyyy", null, DateTimeStyles.None, out var lastUpdated) && lastUpdated.Date == today)
                        {
                            item.IsFlashing = true;
                        }
                       

                        // Every item is added, flagged or not.
                        loadedProducts.Add(item);
                    }

                    // Ordering by a fresh Guid per item shuffles each group, so the order changes
                    // on every load while flashing items stay ahead.
                    var randomFlashingProducts = loadedProducts
                        .Where(x => x.IsFlashing)
                        .OrderBy(_ => Guid.NewGuid()) // अलग-अलग स्पॉट
                        .ToList();

                    var randomNonFlashingProducts = loadedProducts
                        .Where(x => !x.IsFlashing)
                        .OrderBy(_ => Guid.NewGuid())
                        .ToList();

                    // पहले फ्लैश वाले, फिर बाकी
                    _allProducts = randomFlashingProducts.Concat(randomNonFlashingProducts).ToList();

                    // Takes a copy so the bound list and _allProducts are separate instances.
                    _filteredProducts = new List<ProductWithShopDTO>(_allProducts);

                    ProductCollectionView.ItemsSource = _filteredProducts;

                    if (_filteredProducts.Count == 0)
                    {
                        await DisplayAlert("EldeLio", "All Shops are closed, Please visit Tomorrow.", "OK");
                        return; // Exit early if no products are available
                    }
                }

                else
                {
                    await DisplayAlert("Info", "No products found.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Failed to load products.\n" + ex.Message, "OK");
            }
        }


        /// <summary>
        /// Does nothing unless the customer loads. Otherwise it builds a cart row with quantity 1
        /// and the device clock's date and time as dd/MM/yyyy and HH:mm:ss strings, stores it
        /// through CartStore with the product and shop, then shows a confirmation modal.
        /// </summary>
        private async void OnAddToCartClicked(object sender, EventArgs e)
        {
            if (sender is Button button && button.CommandParameter is ProductWithShopDTO dto)
            {
            
                if (await CustomerService.Instance.LoadCustomerAsync())
                {
                    var cartItem = new EldeLio_Cart
                    {
                        CustomerID = CustomerService.Instance.CustomerID,
                        ProductID = Convert.ToInt32(dto.Product.ProductID),
                        Quantity = 1,
                        Date = DateTime.Now.ToString("dd/MM/yyyy"),
                        Time = DateTime.Now.ToString("HH:mm:ss")

                    };
                    await CartStore.AddToCartAsync(cartItem, dto.Product, dto.Shop);
                    await Navigation.PushModalAsync(new BuyNowAlert(
                        "घर तक",
                        $"आपके आर्डर में {dto.Product.ProductName}" + "को जोड़ा गया। "

                    ));
                }
            }
        }

        /// <summary>
        /// Scales the tapped card to 95% and back, 100 ms each way.
        /// </summary>
        private async void OnProductTapped(object sender, EventArgs e)
        {
            if (sender is Frame frame && frame.BindingContext is ProductWithShopDTO dto)
            {
                // Optional animation
                await frame.ScaleTo(0.95, 100, Easing.CubicInOut);
                await frame.ScaleTo(1, 100, Easing.CubicInOut);


                var shopId = dto?.Shop?.ShopID;
                var shopName = dto?.Shop?.ShopName;
            }
        }
        private async void OnViewInShopClicked(object sender, EventArgs e)
        {
            if (sender is Button button && button.CommandParameter is ProductWithShopDTO dto)
            {
                var shopId = dto.Shop?.ShopID;
                var shopName = dto.Shop?.ShopName;
            }
        }
        /// <summary>
        /// This handler and the next two all share NavigateToCart.
        /// </summary>
        private void OnCartClicked(object sender, EventArgs e)
        {
            NavigateToCart();
        }

        private void OnGoToCartClicked(object sender, EventArgs e)
        {
            NavigateToCart();
        }

        private void OnCartTabTapped(object sender, EventArgs e)
        {
            NavigateToCart();
        }

        /// <summary>
        /// Reloads the customer first. It then closes the top modal if one is open, because a Shell
        /// route change from under an open modal would leave it on screen. It only navigates when
        /// the load succeeded and the ID is positive; otherwise it shows an error.
        /// </summary>
        private async void NavigateToCart()
        {
         bool loaded = await CustomerService.Instance.LoadCustomerAsync();

            // An open modal is closed before navigating; with none open there is nothing to pop.
            if (Navigation.ModalStack.Count > 0)
                await Navigation.PopModalAsync();

            if (loaded && CustomerService.Instance.CustomerID > 0)
            {
                // The ID goes through NavigationData before GoToAsync, not in the route.
                NavigationData.CustomerID = CustomerService.Instance.CustomerID;
                // The route string is the class name CartPage, so the Shell route must be
                // registered under that same name.
                await Shell.Current.GoToAsync(nameof(CartPage));
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Customer not loaded", "OK");
            }
        }


        /// <summary>
        /// Only plays the press animation on the shop card.
        /// </summary>
        private async void OnShopTabTapped(object sender, EventArgs e)
        {
            if (sender is Frame frame && frame.BindingContext is EldeLio_Shop shop)
            {
                // Optional: Add click animation
                await frame.ScaleTo(0.95, 100, Easing.CubicInOut);
                await frame.ScaleTo(1, 100, Easing.CubicInOut);
            }


        }

        /// <summary>
        /// Reorders rather than filters: products of the tapped shop come first, then all others,
        /// each keeping their _allProducts order. For example, [A1, B1, A2] after tapping shop A
        /// becomes [A1, A2, B1]. Products with a null Shop fall into the second group. A ShopID of
        /// zero or less shows an alert instead.
        /// </summary>
        private async void OnShopTapped(object sender, EventArgs e)
        {

            if (sender is Frame frame && frame.BindingContext is EldeLio_Shop selectedShop)
            {
                // ऐनिमेशन 
                await frame.ScaleTo(0.98, 50);
                await frame.ScaleTo(1, 50);

                if (selectedShop.ShopID > 0)
                {
                    LoadingOverlay.IsVisible = true;

                    // Heavy filtering को background में ले जाओ
                    await Task.Run(() =>
                    {
                        var filtered = _allProducts
                            .Where(p => p.Shop?.ShopID == selectedShop.ShopID)
                            .ToList();

                        var others = _allProducts
                            .Where(p => p.Shop?.ShopID != selectedShop.ShopID)
                            .ToList();

                        _filteredProducts = filtered.Concat(others).ToList();
                    });

                    // UI की सफाई और कलेक्शन रिफिल करो
                    ProductCollectionView.ItemsSource = null;
                    ProductCollectionView.ItemsSource = _filteredProducts;
                    LoadingOverlay.IsVisible = false;
                }
                else
                {
                    await DisplayAlert("Error", "Invalid Shop ID", "OK");
                }
            }
        }



        /// <summary>
        /// Restores the unordered-by-shop view by rebinding a fresh copy of _allProducts.
        /// </summary>
        private void ShowAllProducts()
        {
            _filteredProducts = new List<ProductWithShopDTO>(_allProducts);

            ProductCollectionView.ItemsSource = null;
            ProductCollectionView.ItemsSource = _filteredProducts;
        }


        private async void OnProfileTabTapped(object sender, EventArgs e)
        {
        }

        private async void OnWalletTabTapped(object sender, EventArgs e)
        {
        }
        private async void OnHomeTabTapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lower-cases both the keyword and the names and keeps names containing the keyword, so
        /// "ric" matches "Basmati Rice". A null name compares as not true and is dropped. An empty
        /// or blank keyword binds _allProducts itself, so clearing the search also drops any shop
        /// ordering.
        /// </summary>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            string keyword = e.NewTextValue?.ToLower() ?? "";

            var filtered = string.IsNullOrWhiteSpace(keyword)
                ? _allProducts
                : _allProducts.Where(p => p.Product?.ProductName?.ToLower().Contains(keyword) == true).ToList();

            ProductCollectionView.ItemsSource = filtered;
        }

        private async void OnNotificationClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Notifications", "No new notifications.", "OK");
        }

        /// <summary>
        /// Builds referral text from the cached customer code without reloading the customer. It
        /// opens the share sheet, then after it returns opens a wa.me link carrying the same text
        /// URL-escaped. Any failure in either step shows the error text.
        /// </summary>
        private async void OnReferClicked(object sender, EventArgs e)
        {
            try
            {
                string referralCode = CustomerService.Instance.CustomerCode;
                const string playStoreUrl = "https://app-download.example/Home/GetEldeLio";

                string referText =
                    $"घर बैठे सामान मंगवाएं अब और भी आसान!\n" +
                    $"👉 अभी डाउनलोड करें: {playStoreUrl}\n" +
                    $"🔐 मेरा रेफरल कोड: {referralCode}\n" +
                    $"EldeLio – अब हर ज़रूरत घर तक!";


                // डिवाइस शेयर मेन्यू खोलो जिसमें आपको ऐप चुननी है
                await Share.RequestAsync(new ShareTextRequest
                {
                    Text = referText,
                    Title = "EldeLio ऐप शेयर करें"
                });

                // विकल्प: WhatsApp लिंक खोलने की कोशिश करें
                await Launcher.OpenAsync($"https://wa.me/?text={Uri.EscapeDataString(referText)}");
            }
            catch (Exception ex)
            {
                await DisplayAlert("त्रुटि", $"शेयर करते समय कुछ गड़बड़ हुई:\n{ex.Message}", "OK");
            }
        }


        /// <summary>
        /// Same text and the same two steps as OnReferClicked.
        /// </summary>
        private async void OnShareClicked(object sender, EventArgs e)
        {
            try
            {
                string referralCode = CustomerService.Instance.CustomerCode;
                const string playStoreUrl = "https://app-download.example/Home/GetEldeLio";

                string referText = 
                    $"घर बैठे सामान मंगवाएं अब और भी आसान!\n" +
                    $"👉 अभी डाउनलोड करें: {playStoreUrl}\n" +
                    $"🔐 मेरा रेफरल कोड: {referralCode}\n" +
                    $"EldeLio – अब हर ज़रूरत घर तक!";
                    

                // डिवाइस शेयर मेन्यू खोलो जिसमें आपको ऐप चुननी है
                await Share.RequestAsync(new ShareTextRequest
                {
                    Text = referText,
                    Title = "EldeLio ऐप शेयर करें"
                });

                // विकल्प: WhatsApp लिंक खोलने की कोशिश करें
                await Launcher.OpenAsync($"https://wa.me/?text={Uri.EscapeDataString(referText)}");
            }
            catch (Exception ex)
            {
                await DisplayAlert("त्रुटि", $"शेयर करते समय कुछ गड़बड़ हुई:\n{ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Removes the three stored credential keys and replaces MainPage with a new NavigationPage
        /// around Login, which discards the Shell and its navigation stack.
        /// </summary>
        public async Task LogoutAsync()
        {
            SecureStorage.Remove("userType");
            SecureStorage.Remove("mobile");
            SecureStorage.Remove("password");

            Application.Current.MainPage = new NavigationPage(new Login());
        }
        /// <summary>
        /// Copies a promotional text, with the customer's name and referral code, to the clipboard.
        /// It then downloads the product's first image, shares it as a file, and finally tells the
        /// user to paste the text. The customer load result is ignored, so the cached name and code
        /// are used either way. Any failure shows a generic message without the exception detail.
        /// </summary>
        private async void OnShareTapped (object sender, EventArgs e)
        {
            if (sender is Label label && label.BindingContext is ProductWithShopDTO model)
            {
                try
                {
                    await CustomerService.Instance.LoadCustomerAsync();
                    string productDetails = $"🛍️ {model.Product.ProductName}\n" +
                                          $"💰 ₹{model.Product.ProductMRP:F2}\n\n" +

                                          $"📦 *अब घर बैठे 'घर तक' एप्प के माध्यम से रोजमर्रा का सामान करें ऑर्डर!*\n\n" +
                                          $"🍜 चाउमीन\n" +
                                          $"🥦 हरी सब्ज़ी\n" +
                                          $"🍎 ताजे फल\n" +
                                          $"💍 ज्वैलरी , श्रृंगार \n" +
                                          $"🧴 दैनिक ज़रूरत की सभी वस्तुएं\n\n" +

                                          $"🚚 *सिर्फ़ 1 घंटे में डिलीवरी आपके दरवाजे पर!*\n\n" +
                                          $"🕒 अब बाजार जाने की कोई जरूरत नहीं — समय बचाइए, सुविधा पाइए।\n\n" +
                                          $"📲 *घर तक एप्प डाउनलोड करें:* https://app-download.example/Home/GetEldeLio\n\n" +

                                          $"🎁 * ({CustomerService.Instance.CustomerName}) का रेफ़रल कोड ({CustomerService.Instance.CustomerCode}) का इस्तेमाल करें और विशेष सुविधाओं का लाभ उठाएं!*";

                       // The clipboard is filled before the download, so the text is already
                       // copied if the image step fails.
                       await Clipboard.Default.SetTextAsync(productDetails);


                    // Step 1: Download Image
                    using (HttpClient httpClient = new HttpClient())
                    {
                        byte[] imageBytes = await httpClient.GetByteArrayAsync(model.Product.ProductImage1);

                        // Spaces become underscores, and the name is split on invalid file-name
                        // characters and rejoined with "_": "Tea/Coffee" gives
                        // "Tea_Coffee_share.jpg". The same product always maps to the same file,
                        // so a later share overwrites it.
                        string fileName = string.Join("_", (model.Product.ProductName?.Replace(" ", "_") + "_share.jpg").Split(Path.GetInvalidFileNameChars()));
                        string localPath = Path.Combine(FileSystem.CacheDirectory, fileName);

                        File.WriteAllBytes(localPath, imageBytes);

                        // Step 2: Share Image
                        var fileRequest = new ShareFileRequest
                        {
                            Title = "Share Product",
                            File = new ShareFile(localPath)
                        };

                        await Share.RequestAsync(fileRequest);

                        // Shown after the share sheet returns, reminding the user that the text is
                        // on the clipboard.
                        await Application.Current.MainPage.DisplayAlert("Product Info Copied", "Product details copied to clipboard. Paste it in your message after sharing the image.", "OK");

                    }

                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Unable to share image.", "OK");
                }
            }
        }

        /// <summary>
        /// Opens the product's first image in a Mopups preview popup.
        /// </summary>
        private async void OnProductImageTapped(object sender, EventArgs e)
        {
            if(sender is Image image && image.BindingContext is ProductWithShopDTO model)
            {
                var popup = new ImagePreviewPopup(model.Product.ProductImage1);
                await MopupService.Instance.PushAsync(popup);
            }
        }
    }

}
