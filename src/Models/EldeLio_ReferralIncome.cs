/*
 * Referral income entry linking a referrer and a referred customer, with a level, an amount and an
 * optional entry date.
 */
using System;

namespace EldeLio.Models
{
    public class EldeLio_ReferralIncome
    {
        public int ReferralIncomeID { get; set; }
        public long ReferrerCustomerID { get; set; }
        public long ReferredCustomerID { get; set; }
        public int Level { get; set; }
        public decimal Amount { get; set; }
        public DateTime? EntryDate { get; set; }
    }
}
