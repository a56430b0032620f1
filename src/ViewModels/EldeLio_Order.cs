namespace EldeLio.ViewModels
{
    /// <summary>
    /// One product row of an order; the rows placed together share an OrderID, date and time.
    /// </summary>
    public class EldeLio_Order
    {
        public long PID { get; set; }
        public long OrderID { get; set; }
        public long CustomerID { get; set; }
        public long ProductID { get; set; }
        public long ShopID { get; set; }
        /// <summary>
        /// In the product's unit: kilograms or pieces.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal PaybleAmount { get; set; }
        public string? DeliveryAddress { get; set; }
        public string? OrderDate { get; set; }
        public string? OrderTime { get; set; }
        public bool? IsVerified { get; set; }
        public bool? IsReceived { get; set; }
        public bool? IsDelivered { get; set; }
        public bool? IsRejected { get; set; }
    }
}
