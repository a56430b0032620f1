namespace EldeLio.Helper
{
    /// <summary>
    /// Process-wide location, null until it is set.
    /// </summary>
    public static class AppSettings
    {
        public static double? Latitude { get; set; }
        public static double? Longitude { get; set; }
    }
}
