/*
 * Posts wallet searches and new transactions to the wallet referral endpoint. Neither method
 * catches exceptions, so network or JSON errors reach the caller, while a non-success status gives
 * null or false.
 */
using EldeLio.Helper;
using EldeLio.Models;
using Newtonsoft.Json;
using System.Text;

namespace EldeLio.Services;

public class WalletService
{
    /// <summary>
    /// Computed on each use from the current ApiBaseUrl.
    /// </summary>
    private static string BaseUrl => AppSettings.ApiBaseUrl + "api/ValdelioAPI/";

    public async Task<List<EldeLio_WalletDTO>?> GetWalletAsync(long customerId)
    {
        using var client = new HttpClient();

        var payload = new EldeLio_WalletTransaction
        {
            CustomerID = customerId
        };

        var json = JsonConvert.SerializeObject(payload);
        var content = new StringContent(json, Encoding.UTF8, "application/json");

        var response = await client.PostAsync(
            BaseUrl + "ManageWalletReferral?actionType=search",
            content
        );

        // Null marks a rejected request; a successful call can still return an empty list.
        if (!response.IsSuccessStatusCode)
            return null;

        var responseJson = await response.Content.ReadAsStringAsync();

        var result =
            JsonConvert.DeserializeObject<List<EldeLio_WalletDTO>>(responseJson);

        return result;
    }

    public async Task<bool> AddTransactionAsync(EldeLio_WalletTransaction transaction)
    {
        using var client = new HttpClient();

        var json = JsonConvert.SerializeObject(transaction);
        var content = new StringContent(json, Encoding.UTF8, "application/json");

        // Builds the same URL as BaseUrl, written inline.
        var response = await client.PostAsync(
            AppSettings.ApiBaseUrl + "api/ValdelioAPI/ManageWalletReferral?actionType=add",
            content
        );

        if (!response.IsSuccessStatusCode)
        {
            // The error body is read but not returned, so callers only see false.
            var error = await response.Content.ReadAsStringAsync();
            return false;
        }

        return true;
    }
}
