/*
 * Fetches the flash messages by posting an empty FlashMessage to the list action and returns the
 * first one marked active, in the server's order. A non-success status, an empty or null list, no
 * active message, or any exception gives null.
 */
using System.Text;
using EldeLio.Helper;
using EldeLio.Models;
using Newtonsoft.Json;

namespace EldeLio.Services
{
    /// <summary>
    /// The first active flash message on the server, or null when there is none or the call fails.
    /// </summary>
    public class FlashService
    {
        public async Task<FlashMessage?> GetActiveFlashMessageAsync()
        {
            try
            {
                using var client = new HttpClient();
                var content = new StringContent(
                    JsonConvert.SerializeObject(new FlashMessage()),
                    Encoding.UTF8,
                    "application/json");

                var response = await client.PostAsync(
                    AppSettings.ApiBaseUrl + "api/ValdelioAPI/ManageEldeLioFlashMessage?actionType=list",
                    content);
                if (!response.IsSuccessStatusCode)
                    return null;

                var json = await response.Content.ReadAsStringAsync();
                // The IsActive test skips inactive entries, so an earlier inactive message never
                // hides a later active one.
                return JsonConvert.DeserializeObject<List<FlashMessage>>(json)?.FirstOrDefault(m => m.IsActive);
            }
            catch
            {
                return null;
            }
        }
    }
}
