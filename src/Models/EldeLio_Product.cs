/*
 * Product record used by listings and the cart, combining catalogue data, prices and display
 * flags.
 */
namespace EldeLio.Models
{
    public class EldeLio_Product
    {
        public long PID { get; set; }
        public long? ProductID { get; set; }
        public string? ProductName { get; set; }
        public string? ProductImage1 { get; set; }
        /// <summary>
        /// Built on each read from the current ApiBaseUrl; with no image name it ends at the folder
        /// path.
        /// </summary>
        public string ProductImageUrl =>
           EldeLio.Helper.AppSettings.ApiBaseUrl + "Uploads/EldeLio/Product/" + $"{ProductImage1}";
        public string? ProductImage2 { get; set; }
        public string? ProductImage3 { get; set; }
        public long? ShopID { get; set; }
        public string? ShopCode { get; set; }
        public double ProductMRP { get; set; }
        public string? ProductDiscount { get; set; }
        public string? NetPrice { get; set; }
        public string? Quantity { get; set; }
        public bool? IsActive { get; set; }
        public bool? IsFront { get; set; }
        public bool? IsHome { get; set; }
        public bool? IsTrending { get; set; }
        public decimal TotalPrice { get; set; }
        public long? ProductTypeID { get; set; }
        public string? LastUpdated { get; set; }
        /// <summary>
        /// CartStore.LoadFromApiAsync overwrites this from the matching product type, lower-cased;
        /// the values "kg", "pc" and "pcs" decide cart quantities.
        /// </summary>
        public string? ProductSaleIn { get; set; }
        /// <summary>
        /// Used as the cart unit price when it is above zero, ahead of ProductMRP.
        /// </summary>
        public decimal BaseMRP { get; set; }
    }
}
