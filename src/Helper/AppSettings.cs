namespace EldeLio.Helper
{
    /// <summary>
    /// Process-wide location, null until it is set.
    /// </summary>
    public static class AppSettings
    {
        public static double? Latitude { get; set; }
        public static double? Longitude { get; set; }

        // The server every call of the app goes to; read when each call is made.
        public static string ApiBaseUrl { get; set; } = "https://api.eldelio.example/";
    }
}
