/*
 * Customer profile record carrying contact details, location, referral codes and wallet totals,
 * nearly all of them nullable.
 */
namespace EldeLio.Models
{
    public class EldeLio_Customer
    {
        public long PID { get; set; }

        public long? CustomerID { get; set; }

        public string? CustomerCode { get; set; }

        public string? Name { get; set; }

        public string? Mobile { get; set; }

        public string? Email { get; set; }

        public string? Address { get; set; }

        /// <summary>
        /// Coordinates are held as strings here, unlike the double values on EldeLio_Shop.
        /// </summary>
        public string? Latitude { get; set; }

        public string? Longitude { get; set; }

        public string? AutomaticAddress { get; set; }

        public string? ReferCode { get; set; }

        public string? RegDate { get; set; }

        public string? Time { get; set; }

        public bool? IsActive { get; set; }

        public string? CusImage { get; set; }

        public string? ReferredByCode { get; set; }
        /// <summary>
        /// The balances are nullable decimals, so a missing value stays null rather than becoming
        /// zero.
        /// </summary>
        public decimal? WalletBalance { get; set; }

        public decimal? TotalReferralIncome { get; set; }
    }
}
