/*
 * Order totals and delivery details: product amount, two taxes, total payable, distance and
 * urgency.
 */
namespace EldeLio.Models
{
    public class OrderContext
    {
        public decimal TotalProductAmount { get; set; }
        public decimal DynamicTax { get; set; }
        public decimal UrgentTax { get; set; }
        public decimal TotalPayable { get; set; }

        public double Distance { get; set; }
        public bool IsUrgent { get; set; }
    }
}
