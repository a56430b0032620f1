/*
 * Pairs a product with its shop, plus a flashing flag.
 */
namespace EldeLio.Models
{
    public class ProductWithShopDTO
    {
        public EldeLio_Product? Product { get; set; }
        public EldeLio_Shop? Shop { get; set; }

        public bool IsFlashing { get; set; }
    }
}
