/*
 * Shop record returned by the shop list and login calls, with contact details, opening hours and
 * coordinates.
 */
namespace EldeLio.Models
{
    public class EldeLio_Shop
    {
        public long PID { get; set; }

        public long? ShopID { get; set; }

        public string? ShopCode { get; set; }

        public string? ShopName { get; set; }

        public string? ShopAddress { get; set; }

        public string? ShopHonour { get; set; }

        public string? ShopNumber { get; set; }

        public string? ShopEmail { get; set; }

        /// <summary>
        /// ShopService replaces the stored file name with a full upload URL.
        /// </summary>
        public string? ShopImage { get; set; }

        public bool? IsActive { get; set; }

        /// <summary>
        /// Parsed as "hh:mmtt" after spaces are removed, for example "08:00 AM".
        /// </summary>
        public string? OpeningTime { get; set; }

        public string? ClosingTime { get; set; }

        public string? RegDate { get; set; }

        public string? Time { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
