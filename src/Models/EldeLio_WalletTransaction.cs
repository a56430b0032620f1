/*
 * One wallet transaction for a customer, with type, amount, date, purpose, related customer and a
 * withdrawable flag.
 */
using System;

namespace EldeLio.Models
{
    public class EldeLio_WalletTransaction
    {
        public long TransactionID { get; set; }

        /// <summary>
        /// GetWalletAsync sends a transaction with only this field set, as its search key.
        /// </summary>
        public long CustomerID { get; set; }

        public string? Type { get; set; }

        public decimal Amount { get; set; }

        public DateTime TransactionDate { get; set; }

        public string? Purpose { get; set; }

        public long? RelatedCustomerID { get; set; }

        public string? Description { get; set; }

        public bool? IsWithdrawable { get; set; }
    }
}
