// Stand-in for the app's back end: the in-memory store and what each route does with it.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using EldeLio.Models;
using EldeLio.ViewModels;

namespace EldeLio.Server
{
    public class Store
    {
        private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

        private readonly Dictionary<string, long> _lastIds = new();
        private readonly string _uploads;

        private readonly List<EldeLio_Customer> _customers = new();
        private readonly List<EldeLio_Shop> _shops = new();
        private readonly List<EldeLio_Staff> _staff = new();
        private readonly Dictionary<long, string> _staffPasswords = new();
        private readonly List<EldeLio_Product> _products = new();
        private readonly List<EldeLio_Cart> _carts = new();
        private readonly List<EldeLio_Order> _orders = new();
        private readonly List<EldeLio_WalletTransaction> _wallet = new();
        private readonly List<EldeLio_ReferralIncome> _referralIncomes = new();
        private readonly Seed _seed;

        private class Seed
        {
            public List<EldeLio_ProductType> ProductTypes { get; set; } = new();
            public List<EldeLio_AppUpdate> AppUpdates { get; set; } = new();
            public List<FlashMessage> FlashMessages { get; set; } = new();
            public List<EldeLio_Shop> Shops { get; set; } = new();
            public List<EldeLio_Product> Products { get; set; } = new();
        }

        public Store(string seedJson, string uploads)
        {
            _uploads = uploads;
            _seed = JsonSerializer.Deserialize<Seed>(seedJson, Json)!;
            foreach (var type in _seed.ProductTypes)
                type.PID = (long)(type.ProductTypeID = Next("producttype"));
            foreach (var update in _seed.AppUpdates)
                update.PID = Next("appupdate");
            foreach (var flash in _seed.FlashMessages)
                flash.PID = flash.FlashID = Next("flash");
            foreach (var shop in _seed.Shops)
                shop.PID = (long)(shop.ShopID = Next("shop"));
            foreach (var product in _seed.Products)
                product.PID = (long)(product.ProductID = Next("product"));
            _shops.AddRange(_seed.Shops);
            _products.AddRange(_seed.Products);
        }

        private long Next(string kind)
        {
            return _lastIds[kind] = _lastIds.GetValueOrDefault(kind) + 1;
        }

        private static T Read<T>(string body) => JsonSerializer.Deserialize<T>(body, Json)!;

        private static IResult Answer(object value) => Results.Json(value, Json);

        private static string? Field(string body, string name)
        {
            return JsonDocument.Parse(body).RootElement.TryGetProperty(name, out var value) ? value.GetString() : null;
        }

        // What the real server would mail to a new user.
        private static void Mail(string? mobile, string? password)
        {
            Console.WriteLine($"MAIL to {mobile}: your EldeLio password is {password}");
        }

        public IResult Handle(string name, string actionType, string body)
        {
            switch (name, actionType)
            {
                case ("manageeldelioshop", "list"):
                    return Answer(_shops);
                case ("manageeldelioshop", "login"):
                    {
                        string? number = Field(body, "ShopMobile") ?? Field(body, "ShopNumber");
                        string? code = Field(body, "ShopPassword") ?? Field(body, "ShopCode");
                        return Answer(_shops.Where(s => s.ShopNumber == number && s.ShopCode == code).ToList());
                    }
                case ("add_update_list_search_delete_eldelio_shop", "add"):
                    {
                        var shop = Read<EldeLio_Shop>(body);
                        shop.PID = (long)(shop.ShopID = Next("shop"));
                        _shops.Add(shop);
                        Mail(shop.ShopNumber, shop.ShopCode);
                        return Answer(new[] { shop });
                    }
                case ("add_update_list_search_delete_eldelio_customers", "add"):
                    {
                        var customer = Read<EldeLio_Customer>(body);
                        customer.PID = (long)(customer.CustomerID = Next("customer"));
                        customer.WalletBalance ??= 0;
                        customer.TotalReferralIncome ??= 0;
                        _customers.Add(customer);
                        Mail(customer.Mobile, customer.CustomerCode);
                        return Answer(new[] { customer });
                    }
                case ("add_update_list_search_delete_eldelio_customers", "login"):
                    {
                        string? mobile = Field(body, "Mobile"), password = Field(body, "Password");
                        return Answer(_customers.Where(c => c.Mobile == mobile && c.CustomerCode == password).ToList());
                    }
                case ("add_update_list_search_delete_eldelio_staff", "add"):
                    {
                        var staff = Read<EldeLio_Staff>(body);
                        staff.PID = (long)(staff.StaffID = Next("staff"));
                        _staffPasswords[staff.PID] = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
                        _staff.Add(staff);
                        Mail(staff.Mobile, _staffPasswords[staff.PID]);
                        return Answer(new[] { staff });
                    }
                case ("add_update_list_search_delete_eldelio_staff", "login"):
                    {
                        string? mobile = Field(body, "Mobile"), password = Field(body, "Password");
                        return Answer(_staff.Where(s => s.Mobile == mobile && _staffPasswords[s.PID] == password).ToList());
                    }
                case ("getcustomerbyrefercode", _):
                    {
                        string code = Read<string>(body);
                        var customer = _customers.FirstOrDefault(c => c.CustomerCode == code);
                        return customer == null ? Results.NotFound() : Answer(customer);
                    }
                case ("addreferralincome", _):
                    {
                        var income = Read<EldeLio_ReferralIncome>(body);
                        income.ReferralIncomeID = (int)Next("referralincome");
                        _referralIncomes.Add(income);
                        var referrer = _customers.FirstOrDefault(c => c.CustomerID == income.ReferrerCustomerID);
                        if (referrer != null)
                            referrer.TotalReferralIncome = (referrer.TotalReferralIncome ?? 0) + income.Amount;
                        return Answer(income);
                    }
                case ("managewalletreferral", "add"):
                    {
                        var transaction = Read<EldeLio_WalletTransaction>(body);
                        transaction.TransactionID = Next("wallet");
                        transaction.TransactionDate = DateTime.Now;
                        _wallet.Add(transaction);
                        var customer = _customers.FirstOrDefault(c => c.CustomerID == transaction.CustomerID);
                        if (customer != null)
                            customer.WalletBalance = (customer.WalletBalance ?? 0) + transaction.Amount;
                        return Answer(transaction);
                    }
                case ("managewalletreferral", "search"):
                    {
                        long customerId = Read<EldeLio_WalletTransaction>(body).CustomerID;
                        var customer = _customers.FirstOrDefault(c => c.CustomerID == customerId);
                        return Answer(_wallet.Where(t => t.CustomerID == customerId)
                            .OrderByDescending(t => t.TransactionID)
                            .Select(t => new EldeLio_WalletDTO
                            {
                                Wallet = t,
                                CustomerName = customer?.Name!,
                                CustomerMobile = customer?.Mobile!,
                                ReferCode = customer?.CustomerCode!
                            }).ToList());
                    }
                case ("add_update_list_search_delete_eldelio_appupdate", "list"):
                    return Answer(_seed.AppUpdates);
                case ("manageeldelioproducttype", "list"):
                    return Answer(_seed.ProductTypes);
                case ("manageeldelioflashmessage", "list"):
                    return Answer(_seed.FlashMessages);
                case ("manageeldelioproduct", "add"):
                    {
                        var product = Read<EldeLio_Product>(body);
                        product.PID = (long)(product.ProductID = Next("product"));
                        product.IsActive = true;
                        product.LastUpdated = DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        product.ProductImage1 = Path.GetFileName(product.ProductImage1);
                        _products.Add(product);
                        return Answer(product);
                    }
                case ("manageeldelioproduct", "update"):
                    {
                        var product = Read<EldeLio_Product>(body);
                        int index = _products.FindIndex(p => p.ProductID == product.ProductID);
                        if (index < 0)
                            return Results.NotFound();
                        product.PID = _products[index].PID;
                        product.LastUpdated = DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        product.ProductImage1 = Path.GetFileName(product.ProductImage1);
                        _products[index] = product;
                        return Answer(product);
                    }
                case ("manageeldelioproduct", "listwithshop"):
                    {
                        long shopId = Read<EldeLio_Product>(body).ShopID ?? 0;
                        return Answer(_products.Where(p => shopId == 0 || p.ShopID == shopId)
                            .Select(p => new ProductWithShopDTO { Product = p, Shop = _shops.FirstOrDefault(s => s.ShopID == p.ShopID) })
                            .ToList());
                    }
                case ("manageeldeliocart", "add"):
                    {
                        var cart = Read<EldeLio_Cart>(body);
                        var existing = _carts.FirstOrDefault(c => c.CustomerID == cart.CustomerID && c.ProductID == cart.ProductID);
                        if (existing != null)
                        {
                            existing.Quantity += cart.Quantity;
                            return Answer(existing);
                        }
                        cart.CartID = Next("cart");
                        cart.ShopID = (int)(_products.FirstOrDefault(p => p.ProductID == cart.ProductID)?.ShopID ?? 0);
                        _carts.Add(cart);
                        return Answer(cart);
                    }
                case ("manageeldeliocart", "search"):
                    {
                        // The app reads these rows as CartItemDTO, whose quantity is a whole number.
                        long customerId = Read<EldeLio_Cart>(body).CustomerID;
                        return Answer(_carts.Where(c => c.CustomerID == customerId).Select(c => new CartItemDTO
                        {
                            Product = _products.FirstOrDefault(p => p.ProductID == c.ProductID),
                            Shop = _shops.FirstOrDefault(s => s.ShopID == c.ShopID),
                            Quantity = (int)c.Quantity
                        }).ToList());
                    }
                case ("manageeldeliocart", "deletebyproductid"):
                    {
                        var cart = Read<EldeLio_Cart>(body);
                        return Answer(_carts.RemoveAll(c => c.CustomerID == cart.CustomerID && c.ProductID == cart.ProductID));
                    }
                case ("manageeldelioorder", "add"):
                    {
                        var rows = Read<List<EldeLio_Order>>(body);
                        long orderId = Next("order");
                        var now = DateTime.Now;
                        foreach (var row in rows)
                        {
                            row.PID = Next("orderrow");
                            row.OrderID = orderId;
                            row.OrderDate = now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                            row.OrderTime = now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                            row.IsVerified = row.IsReceived = row.IsDelivered = row.IsRejected = null;
                        }
                        _orders.AddRange(rows);
                        return Answer(rows);
                    }
                case ("manageeldelioorder", "get_by_customer"):
                    {
                        long customerId = Read<EldeLio_Order>(body).CustomerID;
                        return Answer(_orders.Where(o => o.CustomerID == customerId).ToList());
                    }
                case ("getcustomerorderwithshopdetails", _):
                    return Answer(_orders.GroupBy(o => o.OrderID).Select(order =>
                    {
                        var first = order.First();
                        return new CustomerOrderGroupedViewModel
                        {
                            CustomerName = _customers.FirstOrDefault(c => c.CustomerID == first.CustomerID)?.Name,
                            DeliveryAddress = first.DeliveryAddress,
                            OrderDate = DateTime.ParseExact(first.OrderDate + " " + first.OrderTime, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                            Shops = order.GroupBy(o => o.ShopID).Select(shop => new ShopOrderViewModel
                            {
                                ShopID = shop.Key,
                                Products = shop.Select(o =>
                                {
                                    var product = _products.FirstOrDefault(p => p.ProductID == o.ProductID);
                                    return new OrderProductViewModel
                                    {
                                        ProductName = product?.ProductName,
                                        ProductImage = product?.ProductImage1,
                                        Quantity = o.Quantity,
                                        Amount = o.TotalAmount
                                    };
                                }).ToList()
                            }).ToList()
                        };
                    }).ToList());
                default:
                    return Results.NotFound();
            }
        }

        public async Task<string> SaveUploadAsync(string extension, Stream content)
        {
            string name = Guid.NewGuid().ToString("N") + extension;
            Directory.CreateDirectory(Path.Combine(_uploads, "Product"));
            using var file = File.Create(Path.Combine(_uploads, "Product", name));
            await content.CopyToAsync(file);
            return name;
        }

        public string? UploadPath(string kind, string name)
        {
            string path = Path.Combine(_uploads, Path.GetFileName(kind), Path.GetFileName(name));
            return File.Exists(path) ? path : null;
        }
    }
}
