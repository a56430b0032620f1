/*
 * Wraps one product endpoint that takes every action as a POST of a product serialized as JSON,
 * with the action named by the actionType query value. Listing sends a product carrying only the
 * shop ID, then turns each image file name into an Uploads address. Add and update share
 * SaveAsync, which reads the server's answer back as a product. PostAsync gives null for any
 * non-success status, and the public methods turn that null, or any exception, into an empty list
 * or a null product.
 */
using System.Text;
using EldeLio.Models;
using Newtonsoft.Json;

namespace EldeLio.Helper
{
    /// <summary>
    /// Product calls; lists come back with ProductImage1 as the full Uploads address, and failures
    /// give an empty list or null.
    /// </summary>
    public class ProductService
    {
        /// <summary>
        /// Computed on each read, so a change to AppSettings.ApiBaseUrl takes effect on the next
        /// call.
        /// </summary>
        private static string BaseUrl => AppSettings.ApiBaseUrl + "api/ValdelioAPI/";

        /// <summary>
        /// Every product with its shop; a shop ID of 0 means every shop.
        /// </summary>
        public async Task<List<ProductWithShopDTO>> GetProductWithShopAsync(long shopId)
        {
            try
            {
                var response = await PostAsync("listwithshop", new EldeLio_Product { ShopID = shopId });
                if (response == null)
                    return new List<ProductWithShopDTO>();

                // A body of JSON null deserializes to null, so the fallback keeps the result a
                // list.
                var products = JsonConvert.DeserializeObject<List<ProductWithShopDTO>>(response) ?? new List<ProductWithShopDTO>();
                foreach (var item in products)
                {
                    // Blank or missing names stay as they are. Any other name gets the prefix, for
                    // example "a.jpg" becomes ApiBaseUrl + "Uploads/EldeLio/Product/a.jpg". Each
                    // call deserializes fresh objects, so a name is never prefixed twice.
                    if (!string.IsNullOrWhiteSpace(item.Product?.ProductImage1))
                    {
                        item.Product.ProductImage1 =
                            AppSettings.ApiBaseUrl + "Uploads/EldeLio/Product/" + item.Product.ProductImage1;
                    }
                }
                return products;
            }
            catch
            {
                return new List<ProductWithShopDTO>();
            }
        }

        public Task<List<ProductWithShopDTO>> GetProductWithShopAsyncShopID(long shopId)
        {
            return GetProductWithShopAsync(shopId);
        }

        /// <summary>
        /// The stored product, or null; the caller's ProductID is left as it is.
        /// </summary>
        public Task<EldeLio_Product?> AddProductAsync(EldeLio_Product product)
        {
            return SaveAsync("add", product);
        }

        public Task<EldeLio_Product?> UpdateProductAsync(EldeLio_Product product)
        {
            return SaveAsync("update", product);
        }

        private async Task<EldeLio_Product?> SaveAsync(string actionType, EldeLio_Product product)
        {
            try
            {
                var response = await PostAsync(actionType, product);
                // A non-success status gives null without deserializing anything.
                return response == null ? null : JsonConvert.DeserializeObject<EldeLio_Product>(response);
            }
            catch
            {
                return null;
            }
        }

        private static async Task<string?> PostAsync(string actionType, EldeLio_Product product)
        {
            using var client = new HttpClient();
            var content = new StringContent(JsonConvert.SerializeObject(product), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(BaseUrl + "ManageEldeLioProduct?actionType=" + actionType, content);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null;
        }
    }
}
