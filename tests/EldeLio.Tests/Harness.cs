/*
 * Runs the back end inside the test process and drives a phone app against it with text commands.
 * The constructor starts the server, seeded from a JSON temp file when a seed is given, and
 * creates a Phone that each test starts itself. Run and Login return what the phone printed, which
 * Last and ItemOf search, while Post and its wrappers create data on the server directly. NewPhone
 * swaps in a second phone on the same server, and Dispose stops the server. Tests run one at a
 * time, since some change static settings such as AppSettings.ApiBaseUrl.
 */
extern alias backend;
using System.Text;
using System.Text.Json;
using backend::EldeLio.Server;
using EldeLio.Device;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EldeLio.Tests
{
    /// <summary>
    /// The back-end stand-in in this process on a free port, and phones with fresh device folders.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        private readonly WebApplication _server;
        /// <summary>
        /// One client serves both Post and Upload, and Dispose releases it after the server stops.
        /// </summary>
        private readonly HttpClient _http = new();

        public Harness(object? seed = null)
        {
            // Port 0 lets the OS pick a free port; Url is read after StartAsync so that it holds
            // the port actually bound.
            var args = new List<string> { "--urls", "http://127.0.0.1:0" };
            if (seed != null)
            {
                string file = Path.GetTempFileName();
                File.WriteAllText(file, JsonSerializer.Serialize(seed));
                args.AddRange(new[] { "--seed", file });
            }
            _server = BackEnd.Build(args.ToArray());
            _server.StartAsync().GetAwaiter().GetResult();
            // The trailing slash lets callers append routes such as "api/..." directly.
            Url = _server.Urls.First() + "/";
            Phone = new Phone(Url, Directory.CreateTempSubdirectory("eldelio-phone-").FullName, TextWriter.Null);
        }

        public string Url { get; }
        public Phone Phone { get; private set; }

        /// <summary>
        /// A second phone, with its own device folder, on the same server.
        /// </summary>
        public void NewPhone()
        {
            // Unlike the constructor, this starts the phone too; its empty folder holds no saved
            // login, so tests log in again.
            Phone = new Phone(Url, Directory.CreateTempSubdirectory("eldelio-phone-").FullName, TextWriter.Null);
            Phone.Start();
        }

        /// <summary>
        /// The last screen the phone printed in the output.
        /// </summary>
        public static string Last(string output) => output[Math.Max(0, output.LastIndexOf("\n== ", StringComparison.Ordinal))..];

        /// <summary>
        /// The number of the list item on the last screen that shows the label.
        /// </summary>
        public static int ItemOf(string output, string label)
        {
            // Holds the number of the latest "[n]" header; a label seen before any header gives 0.
            int item = 0;
            foreach (string line in Last(output).Split('\n'))
            {
                // A trimmed, bracketed line is an item header, so "[2]" followed by "Label: Soap"
                // returns 2; bracketed text that is not a number makes int.Parse throw. Label
                // lines must match exactly after trimming.
                if (line.Trim().StartsWith('[') && line.Trim().EndsWith(']'))
                    item = int.Parse(line.Trim()[1..^1]);
                else if (line.Trim() == "Label: " + label)
                    return item;
            }
            throw new InvalidOperationException("No item shows " + label);
        }

        /// <summary>
        /// The default version "1.0.0" is the one the update check treats as matching; another
        /// value leads a customer login to the update page. Tests refer to seeded shops by ids 1
        /// and 2, in array order.
        /// </summary>
        public static object Seed(string version = "1.0.0", object[]? shops = null, object[]? products = null) => new
        {
            ProductTypes = new[] { new { ProductType = "Vegetables", ProductSaleIn = "kg" }, new { ProductType = "Grocery", ProductSaleIn = "pc" } },
            AppUpdates = new[] { new { VersionCode = version } },
            FlashMessages = new[] { new { Messages = "Free delivery today", IsActive = true } },
            Shops = shops ?? Array.Empty<object>(),
            Products = products ?? Array.Empty<object>()
        };

        /// <summary>
        /// Runs phone commands and answers all they printed.
        /// </summary>
        public string Run(params string[] commands) => string.Concat(commands.Select(Phone.Run));

        public string Post(string route, object body)
        {
            var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            // Blocks on .Result and returns the body text whatever the status code.
            return _http.PostAsync(Url + "api/ValdelioAPI/" + route, content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The code doubles as the login password in these tests, and the address becomes the name
        /// plus " House", which the order test expects as the delivery address.
        /// </summary>
        public void Customer(string name, string mobile, string code, string? referredBy = null) =>
            Post("Add_Update_List_Search_Delete_EldeLio_Customers?actionType=add", new
            {
                Name = name, Mobile = mobile, CustomerCode = code, ReferredByCode = referredBy,
                Address = name + " House", IsActive = true
            });

        public void Shop(string name, string number, string code) =>
            Post("Add_Update_List_Search_Delete_EldeLio_Shop?actionType=add", new
            {
                ShopName = name, ShopNumber = number, ShopCode = code, ShopImage = "",
                OpeningTime = "12:00 AM", ClosingTime = "11:59 PM"
            });

        public void Product(string name, long shopId, double mrp, long typeId, string? image = null) =>
            Post("ManageEldeLioProduct?actionType=add", new { ProductName = name, ShopID = shopId, ProductMRP = mrp, ProductTypeID = typeId, ProductImage1 = image });

        public string Upload(byte[] bytes)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", "photo.png" } };
            // The body is a JSON string, so its quotes are trimmed to leave the bare file name.
            return _http.PostAsync(Url + "EldeLio/UoloadProductImage", form).Result.Content.ReadAsStringAsync().Result.Trim('"');
        }

        /// <summary>
        /// Logs in from the Login screen, and closes the flash message a customer sees first.
        /// </summary>
        public string Login(string type, string mobile, string password)
        {
            string screen = Run($"pick pickerUserType {type}", $"type entryMobile {mobile}", $"type entryPassword {password}", "tap btnLogin");
            // A customer login is followed by a flash message page, which "tap OK" closes; tests
            // that inspect that page send the commands themselves.
            return type == "Shop" ? screen : screen + Run("tap OK");
        }

        public void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
            _http.Dispose();
        }
    }
}
