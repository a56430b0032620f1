/*
 * Checks the rules the end-to-end jobs rely on: cart pricing by sale unit, shop hours, the version
 * check, the referral chain, and the empty or null results that services give when the server
 * fails. The pricing and hours tests call the code directly, and the rest run against a Harness
 * server.
 */
using System.Text.Json;
using EldeLio.Helper;
using EldeLio.Models;
using EldeLio.Services;
using Xunit;

namespace EldeLio.Tests
{
    /// <summary>
    /// The rules and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CartPrice_FollowsTheSaleUnit_PrefersBaseMRP_AndIsZeroForUnreadableQuantities()
        {
            // Builds an item with an MRP of 60 and sets the quantity, then checks that
            // CartStore.UpdateItemPrice recomputes the same TotalPrice the item already had. So
            // 2kg gives 120, 500gm on "KG" gives 0.5 × 60 = 30, and a BaseMRP of 40 wins over 60:
            // 2 × 40 = 80.
            decimal Price(string saleIn, string quantity, decimal baseMrp = 0)
            {
                var item = new CartItem { Product = new EldeLio_Product { ProductSaleIn = saleIn, ProductMRP = 60, BaseMRP = baseMrp } };
                item.Quantity = quantity;
                decimal own = item.TotalPrice;
                CartStore.UpdateItemPrice(item);
                Assert.Equal(own, item.TotalPrice);
                return item.TotalPrice;
            }

            Assert.Equal(120m, Price("kg", "2kg"));
            Assert.Equal(30m, Price("KG", "500gm"));
            Assert.Equal(180m, Price("pc", "3"));
            Assert.Equal(120m, Price("pcs", "2"));
            Assert.Equal(80m, Price("pc", "2", baseMrp: 40));
            // Quantities that do not parse price at zero rather than throwing.
            Assert.Equal(0m, Price("kg", "abckg"));
            Assert.Equal(0m, Price("pc", "two"));
        }

        [Fact]
        public void ShopHours_OpenWithinTheRange_AcrossMidnight_AndClosedWhenUnreadable()
        {
            var now = DateTime.Now;
            // Times are built around the current clock in "hh:mm tt" form, so the first range
            // holds now and the second lies ahead of it.
            string At(double hours) => now.AddHours(hours).ToString("hh:mm tt");
            var time = now.TimeOfDay;

            Assert.True(ShopService.IsShopOpen(At(-1), At(1)));
            Assert.False(ShopService.IsShopOpen(At(1), At(2)));
            // The overnight range's answer depends on when the test runs, so the expected value is
            // worked out from the clock: open from 22:00 or up to 06:00.
            Assert.Equal(time >= TimeSpan.FromHours(22) || time <= TimeSpan.FromHours(6), ShopService.IsShopOpen("10:00 PM", "06:00 AM"));
            // Parsing needs a two-digit hour, and the space before AM or PM is optional.
            Assert.True(ShopService.TryParseTime("08:30PM", out var parsed));
            Assert.Equal(new TimeSpan(20, 30, 0), parsed.TimeOfDay);
            Assert.False(ShopService.TryParseTime("8:30 PM", out _));
            Assert.False(ShopService.IsShopOpen("opens soon", "09:00 PM"));
        }

        [Fact]
        public async Task UpdateCheck_IsTrueOnlyWhenTheServerListsTheAppsOwnVersion()
        {
            using (var h = new Harness())
            {
                h.Phone.Start();
                // The check reports true when the server lists "1.0.0", the default seed version.
                // "1.0" is not treated as the same version, so it reports false along with the
                // server's string.
                Assert.Equal((true, "1.0.0"), await AppVersionHelper.CheckForUpdates());
            }
            using (var h = new Harness(Harness.Seed(version: "1.0")))
            {
                h.Phone.Start();
                Assert.Equal((false, "1.0"), await AppVersionHelper.CheckForUpdates());
            }
        }

        [Fact]
        public void ReferralBonus_PaysFiveLevelsUpTheChain_FiveToOne_AndStopsThere()
        {
            using var h = new Harness();
            // Six members form a chain, each referred by the one before, and the newcomer's
            // sign-up names member 6 as referrer.
            for (int i = 1; i <= 6; i++)
                h.Customer("Member " + i, "900000000" + i, "CODE000" + i, i > 1 ? "CODE000" + (i - 1) : null);
            h.Phone.Start();

            h.Run("tap New here? Sign up", "pick pickerUserType Customer", "type entryName Newcomer",
                  "type entryMobile 9000000009", "type entryReferCode CODE0006", "tap btnSignup");

            decimal Credited(int customer) => JsonDocument.Parse(h.Post("ManageWalletReferral?actionType=search", new { CustomerID = customer }))
                .RootElement.EnumerateArray().Sum(row => row.GetProperty("Wallet").GetProperty("Amount").GetDecimal());
            // Every wallet row is summed. The totals of 5, 4, 3, 2 and 1 from member 6 down, with
            // 0 for member 1, show that the bonus stops after five levels and that the API adds
            // paid nothing.
            Assert.Equal(new[] { 0m, 1m, 2m, 3m, 4m, 5m }, Enumerable.Range(1, 6).Select(Credited));
        }

        [Fact]
        public async Task Services_AnswerEmptyOrNull_WhenTheServerFails()
        {
            using var h = new Harness();
            // Every service call now goes to a path the server does not serve, and each service
            // must answer empty or null instead of throwing.
            AppSettings.ApiBaseUrl = h.Url + "missing/";

            Assert.Empty(await new ShopService().GetAllShopsAsync());
            Assert.Empty(await new ShopService().GetOpenShopsAsync());
            Assert.Null(await new ShopService().GetLoggedInShopDetailsAsync("8000000001", "SHOP0001"));
            Assert.Empty(await new ProductService().GetProductWithShopAsync(0));
            Assert.Null(await new ProductService().AddProductAsync(new EldeLio_Product { ProductName = "Tomato" }));
            Assert.Empty(await new ProductTypeService().GetProductTypesAsync());
            Assert.Null(await new FlashService().GetActiveFlashMessageAsync());
            Assert.Null(await new WalletService().GetWalletAsync(1));
        }
    }
}
