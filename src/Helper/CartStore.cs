/*
 * Keeps the customer's cart in a shared static list and mirrors changes to the server's cart
 * endpoint. AddToCartAsync posts the change first and edits the local list only after a success
 * status. LoadFromApiAsync replaces the whole list with the server's cart, and
 * ClearFromDatabaseAsync deletes on the server only. Each item's TotalPrice comes from
 * UpdateItemPrice, and GetTotalAmount sums those. Network and parse errors are caught and turned
 * into false or an empty cart.
 */
using EldeLio.Models;
using System.Net.Http.Json;
using System.Linq;
using System.Text;
using EldeLio.ViewModels;
using EldeLio.Services;
using Newtonsoft.Json;

namespace EldeLio.Helper
{
    public static class CartStore
    {
        /// <summary>
        /// Loads swap in a new list instance, while ClearInMemory empties the current one in place.
        /// A list obtained from GetAll before a load therefore no longer reflects the cart
        /// afterwards.
        /// </summary>
        public static List<CartItem> CartItems { get; private set; } = new();

        public static async Task<bool> AddToCartAsync(EldeLio_Cart cartModel,
                                          EldeLio_Product product,
                                          EldeLio_Shop shop)
        {
            try
            {
                using var client = new HttpClient();
                client.BaseAddress = new Uri(AppSettings.ApiBaseUrl + "api/ValdelioAPI/");

                // ✅ API Call for Add or Update
                var json = JsonConvert.SerializeObject(cartModel);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await client.PostAsync("ManageEldeLioCart?actionType=add", content);

                // A rejected server call leaves the local cart untouched.
                if (!response.IsSuccessStatusCode)
                    return false;

                // 🔍 Local list check करो
                var existing = CartItems.FirstOrDefault(x => x.Product.ProductID == cartModel.ProductID);

                // Lines are matched on product ID only, so the same product from another shop
                // counts as the same line.
                if (existing != null)
                {
                    // ✅ Update Local
                    if (product.ProductSaleIn?.ToLower() == "pc" || product.ProductSaleIn?.ToLower() == "pcs")
                    {
                        // Only piece items are incremented locally, for example "2" plus 1 becomes
                        // "3"; kg items keep their existing quantity.
                        if (int.TryParse(existing.Quantity, out int currentQty))
                        {
                            existing.Quantity = (currentQty + cartModel.Quantity).ToString();
                        }
                    }
                }
                else
                {
                    // ✅ Add New to Local
                    string initialQty = product.ProductSaleIn?.ToLower() switch
                    {
                        "kg" => "1kg",
                        "pc" or "pcs" => "1",
                        _ => "1"
                    };

                    // A new line starts at one unit, "1kg" for kg items and "1" otherwise,
                    // whatever cartModel.Quantity holds.
                    var newItem = new CartItem
                    {
                        Product = product,
                        Shop = shop,
                        Quantity = initialQty
                    };

                    UpdateItemPrice(newItem);
                    CartItems.Add(newItem);
                }

                return true;
            }
            catch
            {
                // Also reached when the server call succeeded but the local update threw.
                return false;
            }
        }

        public static async Task LoadFromApiAsync(long customerId)
        {
            try
            {
                using var client = new HttpClient();
                client.BaseAddress = new Uri(AppSettings.ApiBaseUrl + "api/ValdelioAPI/");

                var payload = new EldeLio_Cart { CustomerID = customerId };
                var json = JsonConvert.SerializeObject(payload);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await client.PostAsync("ManageEldeLioCart?actionType=search", content);
                if (!response.IsSuccessStatusCode)
                {
                    // Every failure path leaves an empty cart rather than the previous contents.
                    CartItems = new List<CartItem>();
                    return;
                }

                var responseJson = await response.Content.ReadAsStringAsync();
                var cartDTOList = JsonConvert.DeserializeObject<List<CartItemDTO>>(responseJson);

                if (cartDTOList == null || cartDTOList.Count == 0)
                {
                    CartItems = new List<CartItem>();
                    return;
                }

                // Fetch Product Types to get SaleIn
                var productTypeService = new EldeLio.Services.ProductTypeService();
                var productTypes = await productTypeService.GetProductTypesAsync();

                CartItems = cartDTOList.Select(dto =>
                {
                    // A DTO without a product throws here, and the catch below then empties the
                    // whole cart.
                    var product = dto.Product!;
                    
                    // Set SaleIn if available
                    var pType = productTypes.FirstOrDefault(pt => pt.ProductTypeID == product.ProductTypeID);
                    // The sale unit is lower-cased and trimmed. It stays empty when no product
                    // type matches, and UpdateItemPrice then prices the item at zero.
                    product.ProductSaleIn = pType?.ProductSaleIn?.ToLower()?.Trim() ?? "";

                    // Piece items take the server's count of adds; others are reset to one unit.
                    string initialQty = product.ProductSaleIn?.ToLower() switch
                    {
                        "kg" => "1kg",
                        "pc" or "pcs" => dto.Quantity.ToString(),
                        _ => "1"
                    };

                    var item = new CartItem
                    {
                        Product = product,
                        Shop = dto.Shop,
                        Quantity = initialQty
                    };
                    UpdateItemPrice(item);
                    return item;
                }).ToList();
            }
            catch
            {
                CartItems = new List<CartItem>();
            }
        }

        /// <summary>
        /// Sets TotalPrice to unit price times quantity in base units. Kg items accept "1kg" (1) or
        /// "500gm" (0.5); any other kg suffix, or a number that won't parse, gives 0. Piece items
        /// parse the plain count, and other sale types price at 0. Example: ProductMRP 40, BaseMRP
        /// 0 and quantity "500gm" give 0.5 × 40 = 20. A null product or a blank quantity returns
        /// without touching TotalPrice.
        /// </summary>
        public static void UpdateItemPrice(CartItem item)
        {
            if (item?.Product == null || string.IsNullOrWhiteSpace(item.Quantity)) return;

            string saleType = item.Product.ProductSaleIn?.Trim().ToLower();
            string qtyRaw = item.Quantity?.Trim().ToLower();
            
            decimal baseQty = 0;

            if (saleType == "kg")
            {
                // Handle "1kg", "500gm", etc.
                if (qtyRaw.EndsWith("kg")) 
                {
                    qtyRaw = qtyRaw.Replace("kg", "");
                    decimal.TryParse(qtyRaw, out baseQty);
                }
                else if (qtyRaw.EndsWith("gm"))
                {
                    qtyRaw = qtyRaw.Replace("gm", "");
                    if (decimal.TryParse(qtyRaw, out decimal gms)) baseQty = gms / 1000m;
                }
            }
            else if (saleType == "pc" || saleType == "pcs")
            {
                decimal.TryParse(qtyRaw, out baseQty);
            }

            // BaseMRP is used when it is positive; otherwise the double ProductMRP is converted to
            // decimal.
            decimal unitPrice = item.Product.BaseMRP > 0 ? item.Product.BaseMRP : Convert.ToDecimal(item.Product.ProductMRP);
            item.TotalPrice = unitPrice * baseQty;
        }

        public static decimal GetTotalAmount()
        {
            return CartItems.Sum(x => x.TotalPrice);
        }
        /// <summary>
        /// Removes one product from the customer's server cart and leaves CartItems as it is.
        /// </summary>
        public static async Task<bool> ClearFromDatabaseAsync(long customerId, long productId)
        {
            try
            {
                using var client = new HttpClient();
                client.BaseAddress = new Uri(AppSettings.ApiBaseUrl + "api/ValdelioAPI/");

                var payload = new EldeLio_Cart
                {
                    CustomerID = customerId,
                    ProductID = productId
                };

                var json = JsonConvert.SerializeObject(payload);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await client.PostAsync("ManageEldeLioCart?actionType=deletebyproductid", content);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Empties the list in place, so references obtained from GetAll see the empty cart.
        /// </summary>
        public static void ClearInMemory()
        {
            CartItems.Clear();
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it alter the cart directly.
        /// </summary>
        public static List<CartItem> GetAll()
        {
            return CartItems;
        }
    }
}
