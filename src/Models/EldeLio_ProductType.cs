/*
 * Product category record; its ProductSaleIn is copied onto cart products that share its
 * ProductTypeID.
 */
namespace EldeLio.Models
{
    public class EldeLio_ProductType
    {
        public long PID { get; set; }

        public long? ProductTypeID { get; set; }

        public string? ProductType { get; set; }

        public string? ProductSaleIn { get; set; }
    }
}
