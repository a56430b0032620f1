/*
 * Reads shops from the server's shop endpoint and decides which are open now. GetOpenShopsAsync
 * and GetAllShopsAsync make the same list call. The first keeps only shops that IsShopOpen accepts
 * against the device's local clock, and both turn each ShopImage file name into a full upload URL.
 * GetLoggedInShopDetailsAsync posts a shop number and code to the login action and returns the
 * first match. All three return an empty list or null instead of throwing.
 */
using System.Net.Http.Json;
using System.Text;
using EldeLio.Helper;
using EldeLio.Models;
using Newtonsoft.Json;

namespace EldeLio.Services
{
    public class ShopService
    {
        /// <summary>
        /// Computed on every use, so a changed ApiBaseUrl applies to the next call.
        /// </summary>
        private static string _baseUrl => AppSettings.ApiBaseUrl + "api/";

        public async Task<List<EldeLio_Shop>> GetOpenShopsAsync()
        {
            try
            {
                using var client = new HttpClient
                {
                    BaseAddress = new Uri(_baseUrl)
                };

                var shopModel = new EldeLio_Shop();
                var jsonContent = new StringContent(
                    JsonConvert.SerializeObject(shopModel),
                    Encoding.UTF8,
                    "application/json");

                var response = await client.PostAsync(
                    "ValdelioAPI/ManageEldeLioShop?actionType=list",
                    jsonContent);

                if (!response.IsSuccessStatusCode)
                {
                    return new List<EldeLio_Shop>();
                }

                var json = await response.Content.ReadAsStringAsync();
                var shops = JsonConvert.DeserializeObject<List<EldeLio_Shop>>(json);

                var openShops = new List<EldeLio_Shop>();

                // A null deserialization result throws here, and the catch then returns an empty
                // list.
                foreach (var shop in shops)
                {
                    if (IsShopOpen(shop.OpeningTime, shop.ClosingTime))
                    {
                        // 🔥 Apply Image Path
                        if (!string.IsNullOrWhiteSpace(shop.ShopImage))
                        {
                            shop.ShopImage =
                              AppSettings.ApiBaseUrl + "Uploads/EldeLio/Shop/" + $"{shop.ShopImage}";
                        }

                        openShops.Add(shop);
                    }
                }

                return openShops;
            }
            catch
            {
                // Errors give an empty list, which looks the same as a server with no open shops.
                return new List<EldeLio_Shop>();
            }
        }

        public async Task<List<EldeLio_Shop>> GetAllShopsAsync()
        {
            try
            {
                using var client = new HttpClient
                {
                    BaseAddress = new Uri(_baseUrl)
                };

                var shopModel = new EldeLio_Shop();
                var jsonContent = new StringContent(
                    JsonConvert.SerializeObject(shopModel),
                    Encoding.UTF8,
                    "application/json");

                var response = await client.PostAsync(
                    "ValdelioAPI/ManageEldeLioShop?actionType=list",
                    jsonContent);

                if (!response.IsSuccessStatusCode)
                {
                    return new List<EldeLio_Shop>();
                }

                var json = await response.Content.ReadAsStringAsync();
                var shops = JsonConvert.DeserializeObject<List<EldeLio_Shop>>(json);

                // Each call works on freshly deserialized objects, so the URL prefix is never
                // added twice.
                foreach (var shop in shops)
                {
                    if (!string.IsNullOrWhiteSpace(shop.ShopImage))
                    {
                        shop.ShopImage =
                          AppSettings.ApiBaseUrl + "Uploads/EldeLio/Shop/" + $"{shop.ShopImage}";
                    }
                }

                return shops;
            }
            catch
            {
                return new List<EldeLio_Shop>();
            }
        }

        /// <summary>
        /// Both times must parse, otherwise the shop counts as closed. Only the time of day is
        /// compared, against the device's local time, with inclusive bounds. Example for 10:00 PM
        /// to 07:00 AM: at 23:30 the first test holds, at 06:00 the second holds, and at 12:00
        /// neither does, so the shop is closed.
        /// </summary>
        public static bool IsShopOpen(string openingTime, string closingTime)
        {
            if (TryParseTime(openingTime, out var open) &&
                TryParseTime(closingTime, out var close))
            {
                var now = DateTime.Now.TimeOfDay;
                var openTime = open.TimeOfDay;
                var closeTime = close.TimeOfDay;

                // Normal case (Opening < Closing) e.g 08:00 AM to 08:50 PM
                if (openTime <= closeTime)
                {
                    // Equal opening and closing times land here and match only the exact instant
                    // they name.
                    return now >= openTime && now <= closeTime;
                }
                else
                {
                    // Cross-midnight case (Opening > Closing) e.g 10:00 PM to 07:00 AM
                    return now >= openTime || now <= closeTime;
                }
            }

            return false;
        }

        /// <summary>
        /// Strips every space, so "08:00 AM" and "08:00AM" both parse against "hh:mmtt". A null
        /// provider means the current culture supplies the AM/PM designators. Null or non-matching
        /// text returns false.
        /// </summary>
        public static bool TryParseTime(string timeString, out DateTime time)
        {
            return DateTime.TryParseExact(
                timeString?.Trim().Replace(" ", ""), // 🔥 remove spaces
                "hh:mmtt",
                null,
                System.Globalization.DateTimeStyles.None,
                out time);
        }

        public async Task<EldeLio_Shop?> GetLoggedInShopDetailsAsync(string shopNumber, string shopCode)
        {
            try
            {
                using var client = new HttpClient
                {
                    BaseAddress = new Uri(_baseUrl)
                };

                var loginRequest = new EldeLio_Shop
                {
                    ShopNumber = shopNumber,
                    ShopCode = shopCode
                };

                var jsonContent = new StringContent(
                    JsonConvert.SerializeObject(loginRequest),
                    Encoding.UTF8,
                    "application/json");

                // Login API Call
                var response = await client.PostAsync(
                    "ValdelioAPI/ManageEldeLioShop?actionType=login",
                    jsonContent);

                if (!response.IsSuccessStatusCode)
                    return null;

                var json = await response.Content.ReadAsStringAsync();
                // Only the first returned shop is used; an empty or null list yields null.
                var shopDetails = JsonConvert.DeserializeObject<List<EldeLio_Shop>>(json)?.FirstOrDefault();

                // Fix Image Path
                if (shopDetails != null && !string.IsNullOrWhiteSpace(shopDetails.ShopImage))
                {
                    shopDetails.ShopImage =
                      AppSettings.ApiBaseUrl + "Uploads/EldeLio/Shop/" + $"{shopDetails.ShopImage}";
                }

                return shopDetails;
            }
            catch
            {
                // Network and parse errors are reported the same way as a failed login.
                return null;
            }
        }
    }
}
