namespace EldeLio.Helper
{
    /// <summary>
    /// Values handed from one page to the next page it opens.
    /// </summary>
    public static class NavigationData
    {
        public static int CustomerID { get; set; }
    }
}
