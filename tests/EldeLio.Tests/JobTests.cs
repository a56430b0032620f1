/*
 * End-to-end tests, each on its own Harness. Data comes from the seed file or the API, and the
 * phone is driven with the same commands that a user's taps and typing produce. Assertions read
 * the last printed screen through Last and ItemOf, or query the server with Post to see what the
 * app stored. Shops, products and customers get ids 1, 2 and so on in the order they are created,
 * and the tests pass those ids as ShopID and CustomerID.
 */
using System.Text.Json;
using Xunit;
using static EldeLio.Tests.Harness;

namespace EldeLio.Tests
{
    /// <summary>
    /// One test a job, each run as a user does: the server in this process, the app on the phone.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Both shops are open around the clock and become ids 1 and 2 on the server; TwoShops[..1]
        /// seeds only the first.
        /// </summary>
        private static readonly object[] TwoShops =
        {
            new { ShopName = "Fresh Mart", ShopNumber = "8000000001", ShopCode = "SHOP0001", OpeningTime = "12:00 AM", ClosingTime = "11:59 PM" },
            new { ShopName = "Daily Needs", ShopNumber = "8000000002", ShopCode = "SHOP0002", OpeningTime = "12:00 AM", ClosingTime = "11:59 PM" }
        };

        [Fact]
        public void Start_ShowsLogin_AfterALoginARestartOpensTheShellOfTheSavedType_AndBackThenYesQuits()
        {
            using var h = new Harness();
            h.Customer("Asha", "9000000001", "CODE0001");
            h.Shop("Fresh Mart", "8000000001", "SHOP0001");

            Assert.Contains("== Login", h.Phone.Start());
            h.Login("Customer", "9000000001", "CODE0001");
            // The login was saved on the device, so a restart skips Login and opens the customer
            // shell. As after a customer Login, "tap OK" comes before "back" there, while the shop
            // shell below goes straight to "back".
            Assert.Contains("Tabs: [Home] | Order | Cart | Wallet | Profile | Out", h.Run("restart"));
            Assert.Contains("The app closes.", h.Run("tap OK", "back", "answer Yes"));

            // A fresh device folder, so this phone starts at Login and knows nothing of the
            // customer login above.
            h.NewPhone();
            h.Login("Shop", "8000000001", "SHOP0001");
            Assert.Contains("Tabs: [Home] | Products | Orders | Transactions | Logout", h.Run("restart"));
            Assert.Contains("The app closes.", h.Run("back", "answer Yes"));
        }

        [Fact]
        public void Login_ValidatesItsFields_RefusesAWrongPassword_AndOpensTheCustomerShell()
        {
            using var h = new Harness();
            h.Customer("Asha", "9000000001", "CODE0001");
            h.Phone.Start();

            // The checks run in order, each error closed with "tap OK": no user type, then a type
            // with empty fields, then a wrong password, then the right one. The mobile typed for
            // the third check stays in its entry for the fourth.
            Assert.Contains("Please select a user type.", Last(h.Run("tap btnLogin")));
            Assert.Contains("Please enter both mobile number and password.", Last(h.Run("tap OK", "pick pickerUserType Customer", "tap btnLogin")));
            Assert.Contains("Login Failed", Last(h.Run("tap OK", "type entryMobile 9000000001", "type entryPassword WRONG", "tap btnLogin")));
            Assert.Contains("Tabs: [Home]", Last(h.Run("tap OK", "type entryPassword CODE0001", "tap btnLogin")));
        }

        [Fact]
        public void SignUp_WithAReferCode_CreditsTheReferrersWallet_AndRequiresAName()
        {
            using var h = new Harness();
            h.Customer("Asha", "9000000001", "CODE0001");
            h.Phone.Start();

            h.Run("tap New here? Sign up", "pick pickerUserType Customer", "type entryMobile 9000000002");
            Assert.Contains("ALERT Validation: Name and Mobile are required.", h.Run("tap btnSignup"));
            // The first attempt failed on the empty name alone, with the mobile already typed. The
            // refer code belongs to the first customer created, id 1, who is credited 5 at level
            // 1; RuleTests follows the same chain up five levels.
            Assert.Contains("Success", h.Run("answer OK", "type entryName Ravi", "type entryReferCode CODE0001", "tap btnSignup"));

            var wallet = JsonDocument.Parse(h.Post("ManageWalletReferral?actionType=search", new { CustomerID = 1 })).RootElement;
            Assert.Equal(5m, wallet[0].GetProperty("Wallet").GetProperty("Amount").GetDecimal());
            Assert.Equal("Referral Bonus (Level 1)", wallet[0].GetProperty("Wallet").GetProperty("Description").GetString());
        }

        [Fact]
        public void Home_ListsShopsAndProducts_TodaysFirst_SearchNarrows_AndAShopTapPutsItsProductsFirst()
        {
            var old = new[]
            {
                new { ProductName = "Old Rice", ShopID = 1, ProductMRP = 50.0, ProductTypeID = 2, LastUpdated = "01/01/2020" },
                new { ProductName = "Old Soap", ShopID = 2, ProductMRP = 20.0, ProductTypeID = 2, LastUpdated = "01/01/2020" }
            };
            // The seeded products carry an old LastUpdated date, while Tomato is added through the
            // API now, so the home list puts it first as today's product.
            using var h = new Harness(Seed(shops: TwoShops, products: old));
            h.Product("Tomato", 1, 40, 1);
            h.Customer("Asha", "9000000001", "CODE0001");
            h.Phone.Start();

            string home = Last(h.Login("Customer", "9000000001", "CODE0001"));
            Assert.Contains("Label: Daily Needs", home);
            Assert.Equal(1, ItemOf(home, "Tomato"));

            // The search matches "Old Rice" from lower-case "rice". Typing nothing after the
            // control name then clears the search again before the shop tap.
            string search = Last(h.Run("type ProductSearchBar rice"));
            Assert.Contains("List ProductCollectionView: 1 items", search);
            // Shop item 2 is the second seeded shop, whose only product is Old Soap, so that
            // product rises to item 1 once the shop is tapped.
            Assert.Contains("Old Rice", search);

            // The tap animates the shop's frame and sorts on a worker thread; "show" looks once more.
            Assert.Equal(1, ItemOf(h.Run("type ProductSearchBar ", "tap ShopCollectionView 2", "show"), "Old Soap"));
        }

        [Fact]
        public void FlashMessage_ShowsAsAnAlertPage_AndAnotherServerVersionOpensTheUpdatePage()
        {
            using (var h = new Harness())
            {
                h.Customer("Asha", "9000000001", "CODE0001");
                h.Phone.Start();
                // The commands are typed out rather than sent through Login, which would tap OK
                // and close the page under test. Even without a seed, the server shows a flash
                // message page here.
                string screen = h.Run("pick pickerUserType Customer", "type entryMobile 9000000001", "type entryPassword CODE0001", "tap btnLogin");
                Assert.Contains("== CustomAlertPage", Last(screen));
                Assert.Contains("आज सभी सब्ज़ियों पर मुफ़्त डिलीवरी!", Last(screen));
            }
            using (var h = new Harness(Seed(version: "2.0.0")))
            {
                h.Customer("Asha", "9000000001", "CODE0001");
                h.Phone.Start();
                // A server version of 2.0.0 differs from the app's, so the same login opens the
                // update page instead; its button prints an OPEN line with the download link.
                string screen = h.Run("pick pickerUserType Customer", "type entryMobile 9000000001", "type entryPassword CODE0001", "tap btnLogin");
                Assert.Contains("== CustomAlertOnlyAppUpdation", Last(screen));
                Assert.Contains("(2.0.0)", Last(screen));
                Assert.Contains("OPEN: https://app-download.example/Home/GetEldeLio", h.Run("tap अपडेट करें"));
            }
        }

        [Fact]
        public void Cart_CountsARepeatedPieceAdd_RepricesAQuantity_RemovesAnItem_AndPlacesTheOrder()
        {
            using var h = new Harness(Seed(shops: TwoShops[..1]));
            h.Product("Tomato", 1, 40, 1);
            h.Product("Soap", 1, 25, 2);
            h.Customer("Asha", "9000000001", "CODE0001");
            h.Phone.Start();
            string home = h.Login("Customer", "9000000001", "CODE0001");

            // A card's item number and its button label together make the tap command.
            string soap = $"tap ProductCollectionView {ItemOf(home, "Soap")} 🛒 ख़रीदे";
            h.Run($"tap ProductCollectionView {ItemOf(home, "Tomato")} 🛒 ख़रीदे", "tap और सामान जोड़े", soap, "tap और सामान जोड़े");
            // Tomato is added once and Soap twice. The second Soap add raises its quantity rather
            // than adding a row, so the total is 40 for 1 kg of Tomato plus 2 × 25, which is 90.
            string cart = h.Run(soap, "tap ऑर्डर करें");
            Assert.Contains("Total: ₹90.00", Last(cart));

            // 500gm on a kg product halves its price to 20, so the total falls to 20 + 50 = 70.
            cart = h.Run($"type CartCollectionView {ItemOf(cart, "Tomato")} 500gm");
            Assert.Contains("Label: ₹20.00", Last(cart));
            Assert.Contains("Total: ₹70.00", Last(cart));

            // Removing Soap leaves Tomato alone at 20.
            cart = h.Run($"tap CartCollectionView {ItemOf(cart, "Soap")} Remove");
            Assert.Contains("List CartCollectionView: 1 items", Last(cart));
            Assert.Contains("Total: ₹20.00", Last(cart));

            // Placing the order empties the cart on both the phone and the server. It stores
            // Tomato with quantity 0.5, the kg form of 500gm, and the customer's own address.
            cart = h.Run("tap Place order");
            Assert.Contains("ALERT Order: Your order is placed.", cart);
            Assert.Contains("List CartCollectionView: 0 items", Last(cart));
            Assert.Equal("[]", h.Post("ManageEldeLioCart?actionType=search", new { CustomerID = 1 }));
            var order = JsonDocument.Parse(h.Post("ManageEldeLioOrder?actionType=get_by_customer", new { CustomerID = 1 })).RootElement;
            Assert.Equal(0.5m, order[0].GetProperty("Quantity").GetDecimal());
            Assert.Equal("Asha House", order[0].GetProperty("DeliveryAddress").GetString());
        }

        [Fact]
        public void Orders_MyOrdersShowsTheOrder_AndAShopSeesOnlyItsOwnProducts()
        {
            using var h = new Harness(Seed(shops: TwoShops));
            h.Product("Tomato", 1, 40, 1);
            h.Product("Soap", 2, 25, 2);
            h.Customer("Asha", "9000000001", "CODE0001");
            // Both orders go in one add call as a JSON array: Tomato from shop 1 and Soap from
            // shop 2, paying 20 and 25.
            h.Post("ManageEldeLioOrder?actionType=add", new[]
            {
                new { CustomerID = 1, ProductID = 1, ShopID = 1, Quantity = 0.5, TotalAmount = 20.0, PaybleAmount = 20.0, DeliveryAddress = "Asha House" },
                new { CustomerID = 1, ProductID = 2, ShopID = 2, Quantity = 1.0, TotalAmount = 25.0, PaybleAmount = 25.0, DeliveryAddress = "Asha House" }
            });
            h.Phone.Start();
            h.Login("Customer", "9000000001", "CODE0001");

            string orders = Last(h.Run("tab Order"));
            Assert.Contains("Label: Tomato", orders);
            Assert.Contains("Label: Soap", orders);
            // Payable sums both orders, 20 + 25 = 45.
            Assert.Contains("Payable: ₹45.00", orders);
            Assert.Contains("⏳ Pending", orders);

            // The shop logs in with the number and code seeded for shop 1, which owns only Tomato,
            // so its list shows the customer and Tomato but no Soap.
            h.NewPhone();
            h.Login("Shop", "8000000001", "SHOP0001");
            string shopOrders = Last(h.Run("tab Orders"));
            Assert.Contains("Label: Asha", shopOrders);
            Assert.Contains("Label: Tomato", shopOrders);
            Assert.DoesNotContain("Soap", shopOrders);
        }

        [Fact]
        public void WalletAndProfile_ShowTheReferralCreditAndTheBalance()
        {
            using var h = new Harness();
            h.Customer("Asha", "9000000001", "CODE0001");
            // Credited directly through the API, with no referral sign-up.
            h.Post("ManageWalletReferral?actionType=add", new { CustomerID = 1, Amount = 5.0, Type = "credit", Description = "Referral Bonus (Level 1)" });
            h.Phone.Start();
            h.Login("Customer", "9000000001", "CODE0001");

            string wallet = Last(h.Run("tab Wallet"));
            Assert.Contains("Label: Referral Bonus (Level 1)", wallet);
            // The wallet tab prints a space after the rupee sign and the profile prints none, so
            // each assertion uses its own form.
            Assert.Contains("WalletBalanceLabel: ₹ 5.00", wallet);

            string profile = Last(h.Run("tab Profile"));
            // The referral code shown is the customer code given at creation.
            Assert.Contains("Referral code: CODE0001", profile);
            Assert.Contains("Wallet balance: ₹5.00", profile);
            Assert.Contains("Label: Active", profile);
        }

        [Fact]
        public void Shop_SeesItsHome_AddsAProductWithAUnit_UpdatesItsPrice_AndNeedsAName()
        {
            using var h = new Harness();
            h.Shop("Fresh Mart", "8000000001", "SHOP0001");
            // Upload returns the stored file name, and address is where the phone loads it from.
            // The trailing newline makes each match end exactly at the name.
            string image = h.Upload(new byte[] { 1, 2, 3 });
            h.Product("Rice", 1, 50, 2, image);
            string address = h.Url + "Uploads/EldeLio/Product/" + image + "\n";
            h.Phone.Start();

            Assert.Contains("lblShopName: Fresh Mart", Last(h.Login("Shop", "8000000001", "SHOP0001")));
            string products = Last(h.Run("tab Products"));
            Assert.Contains("List ShopProductCollectionView: 1 items", products);
            Assert.Contains("Image: " + address, products);

            // Saving an empty form fails validation; filling in unit, name and price then
            // succeeds, and the list shows the new price.
            Assert.Contains("ALERT Validation Error: Please fill all required fields.", h.Run("tap ➕ Add New Product", "tap Save Changes"));
            string added = h.Run("answer OK", "pick pickerUnitType kg", "type entryProductName Tomato", "type entryMRP 40", "tap Save Changes");
            Assert.Contains("ALERT Success: Product added successfully.", added);
            Assert.Contains("Label: ₹40.00", Last(h.Run("answer OK")));
            // Picking the kg unit stored ProductTypeID 1.
            Assert.Contains("\"ProductTypeID\":1", h.Post("ManageEldeLioProduct?actionType=listwithshop", new { ShopID = 1 }));

            // Item 1 is Rice, the only product with an image, and its edit page shows that image.
            // After only the price changes, the list still shows the image, so the update keeps
            // it.
            Assert.Contains("Image imgProduct: " + address, Last(h.Run("tap ShopProductCollectionView 1 ✏️")));
            Assert.Contains("Product updated successfully.", h.Run("type entryMRP 60", "tap Save Changes"));
            string updated = Last(h.Run("answer OK"));
            Assert.Contains("Label: ₹60.00", updated);
            Assert.Contains("Image: " + address, updated);
        }

        [Fact]
        public void Share_CopiesTheProductText_SharesItsImage_AndTheFloatingButtonSharesTheAppLink()
        {
            using var h = new Harness(Seed(shops: TwoShops[..1]));
            byte[] photo = { 1, 2, 3, 4, 5, 6, 7 };
            // The seven uploaded bytes come back in the shared file, whose reported size matches.
            h.Product("Soap", 1, 25, 2, h.Upload(photo));
            h.Customer("Asha", "9000000001", "CODE0001");
            h.Phone.Start();
            h.Login("Customer", "9000000001", "CODE0001");

            // The product's Share button copies text that starts with the product name, shares the
            // image and then shows an alert.
            string shared = h.Run("tap ProductCollectionView 1 Share");
            Assert.Contains("CLIPBOARD: 🛍️ Soap", shared);
            Assert.Contains("Soap_share.jpg (7 bytes)", shared);
            Assert.Contains("ALERT Product Info Copied", shared);

            // The floating share icon shares the app's text with its download link and opens a
            // link carrying that text.
            string app = h.Run("answer OK", "tap icons_share.png");
            Assert.Contains("SHARE: घर बैठे", app);
            Assert.Contains("https://downloads.example/Home/GetEldeLio", app);
            Assert.Contains("OPEN: https://wa.me/?text=", app);
        }

        [Fact]
        public void Logout_FromEitherShell_ReturnsToLogin_AndARestartStaysThere()
        {
            using var h = new Harness();
            h.Customer("Asha", "9000000001", "CODE0001");
            h.Shop("Fresh Mart", "8000000001", "SHOP0001");
            h.Phone.Start();

            h.Login("Customer", "9000000001", "CODE0001");
            Assert.Contains("== Login", Last(h.Run("tab Out")));
            // Logout drops the saved login, so a restart stays at Login; the same phone then logs
            // in as a shop without a new folder.
            Assert.Contains("== Login", Last(h.Run("restart")));

            h.Login("Shop", "8000000001", "SHOP0001");
            Assert.Contains("== Login", Last(h.Run("tab Logout")));
            Assert.Contains("== Login", Last(h.Run("restart")));
        }
    }
}
