/*
 * App release record; the update check reads only VersionCode from the first record returned.
 */
namespace EldeLio.Models
{
    public class EldeLio_AppUpdate
    {
        public long PID { get; set; }
        public long? AppID { get; set; }
        public string? VersionCode { get; set; }
        public long? AppCode { get; set; }
    }
}
