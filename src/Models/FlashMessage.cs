/*
 * Flash message record: an ID, the message text and an active flag.
 */
namespace EldeLio.Models
{
    public class FlashMessage
    {
        public long PID { get; set; }
        public long FlashID { get; set; }
        public string Messages { get; set; }
        public bool IsActive { get; set; }
    }
}
