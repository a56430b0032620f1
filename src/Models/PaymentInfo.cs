/*
 * Payment details for an order: address, method, UPI and transaction ID.
 */
namespace EldeLio.Models
{
    public class PaymentInfo
    {
        public string Address { get; set; }
        public string PaymentMethod { get; set; }
        public string UPI { get; set; }
        public string TransactionId { get; set; }
    }
}
