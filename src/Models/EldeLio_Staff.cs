/*
 * Staff member record with identity, contact, address and image fields, all nullable except PID,
 * plus an active flag.
 */
namespace EldeLio.Models
{
    public class EldeLio_Staff
    {
        public long PID { get; set; }

        public long? StaffID { get; set; }

        public string? Name { get; set; }

        public string? FatherName { get; set; }

        public string? Mobile { get; set; }

        public string? Email { get; set; }

        public string? PAN { get; set; }

        public string? Aadhar { get; set; }

        public string? Address { get; set; }

        public string? Image { get; set; }

        public bool? IsActive { get; set; }
    }
}
