namespace EldeLio.ViewModels
{
    /// <summary>
    /// An order as a shop sees it: the customer, and the ordered products grouped by shop.
    /// </summary>
    public class CustomerOrderGroupedViewModel
    {
        public string? CustomerName { get; set; }
        public string? DeliveryAddress { get; set; }
        public DateTime OrderDate { get; set; }
        public List<ShopOrderViewModel> Shops { get; set; } = new();
    }

    public class ShopOrderViewModel
    {
        public long ShopID { get; set; }
        public List<OrderProductViewModel> Products { get; set; } = new();
    }

    public class OrderProductViewModel
    {
        public string? ProductName { get; set; }
        public string? ProductImage { get; set; }
        public decimal Quantity { get; set; }
        public decimal Amount { get; set; }
    }
}
