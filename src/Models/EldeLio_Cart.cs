/*
 * Body sent with each cart call. A search fills only CustomerID, and a delete by product fills
 * CustomerID and ProductID.
 */
namespace EldeLio.Models
{
    public class EldeLio_Cart
    {
        public long CartID { get; set; }
        public long CustomerID { get; set; }
        public long ProductID { get; set; }
        public int ShopID { get; set; }
        public decimal Quantity { get; set; }
        public string? Date { get; set; }
        public string? Time { get; set; }
        public EldeLio_Product? Product { get; set; }
        public EldeLio_Shop? Shop { get; set; }
    }
}
