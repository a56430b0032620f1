/*
 * Finds out whether the installed app matches the newest version on the server. CheckForUpdates
 * reads the installed version, creates a fresh AppVersionHelper and awaits
 * GetLatestVersionFromApiAsync. That method posts an empty update record to the list action and
 * takes the trimmed VersionCode of the first record returned. Each step catches its own errors, so
 * callers get a value back rather than an exception.
 */
using System.Buffers.Text;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using EldeLio.Models;
using Newtonsoft.Json;

namespace EldeLio.Helper
{
    public class AppVersionHelper
    {
        /// <summary>
        /// Read once per instance, so a change to AppSettings.ApiBaseUrl only affects helpers
        /// created afterwards.
        /// </summary>
        private readonly string apiBaseUrl = AppSettings.ApiBaseUrl + "api/";

        public static string GetAppVersion()
        {
            try
            {
                return VersionTracking.CurrentVersion;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error getting app version: {ex.Message}");
                // An empty string signals that the installed version could not be read.
                return string.Empty;
            }
        }

        public async Task<string> GetLatestVersionFromApiAsync()
        {
            // Stays "0.0.0" on a failed status, an empty or null list, a blank VersionCode or any
            // exception.
            string latestVersion = "0.0.0";

            try
            {
                using HttpClient client = new()
                {
                    BaseAddress = new Uri(apiBaseUrl)
                };
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("User-Agent", "BelmeTec/10.0");
                client.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                var appUpdateModel = new EldeLio_AppUpdate();
                var jsonContent = new StringContent(
                    JsonConvert.SerializeObject(appUpdateModel),
                    Encoding.UTF8,
                    "application/json");

                var response = await client.PostAsync(
                    $"valdelioAPI/Add_Update_List_Search_Delete_EldeLio_AppUpdate?actionType=list",
                    jsonContent);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    var appUpdate = JsonConvert.DeserializeObject<List<EldeLio_AppUpdate>>(result);

                    if (appUpdate != null &&
                        appUpdate.Count > 0 &&
                        !string.IsNullOrEmpty(appUpdate[0].VersionCode))
                    {
                        latestVersion = appUpdate[0].VersionCode.Trim();
                    }
                }
            }
            catch (Exception)
            {
            }
            return latestVersion;
        }


        public static async Task<(bool, string)> CheckForUpdates()
        {
            try
            {
                string currentVersion = VersionTracking.CurrentVersion;
                AppVersionHelper appVersionHelper = new AppVersionHelper();
                string latestVersion = await appVersionHelper.GetLatestVersionFromApiAsync();
                // Exact string match against the trimmed server value: installed "1.2.0" against
                // server "1.2.0 " gives true, while "1.2" against "1.2.0" gives false.
                bool isUpToDate = !string.IsNullOrEmpty(latestVersion) &&
                                         currentVersion == latestVersion;

                return (isUpToDate, latestVersion); // Returning as tuple
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error checking for updates: {ex.Message}");
                // Reports the app as up to date, with an empty version, whenever anything above
                // throws.
                return (true, ""); // Default return in case of an error
            }
        }
    }
}
