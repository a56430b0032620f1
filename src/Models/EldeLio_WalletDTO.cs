/*
 * One wallet search result: a transaction plus the customer's name, mobile and refer code.
 */
namespace EldeLio.Models
{
    public class EldeLio_WalletDTO
    {
        public EldeLio_WalletTransaction Wallet { get; set; }

        public string CustomerName { get; set; }

        public string CustomerMobile { get; set; }

        public string ReferCode { get; set; }
    }
}
