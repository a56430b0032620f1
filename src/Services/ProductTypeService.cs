/*
 * Loads every product type by posting an empty EldeLio_ProductType to the list action and
 * deserializing the answer as a list. Callers never get null: a non-success status, a JSON null
 * body, or any exception during the request or parsing gives a new empty list. An empty result
 * therefore looks the same whether the call failed or there are no types.
 */
using System.Text;
using EldeLio.Helper;
using EldeLio.Models;
using Newtonsoft.Json;

namespace EldeLio.Services
{
    /// <summary>
    /// The server's product types with their sale units; an empty list on any failure.
    /// </summary>
    public class ProductTypeService
    {
        public async Task<List<EldeLio_ProductType>> GetProductTypesAsync()
        {
            try
            {
                using var client = new HttpClient();
                var content = new StringContent(
                    JsonConvert.SerializeObject(new EldeLio_ProductType()),
                    Encoding.UTF8,
                    "application/json");

                var response = await client.PostAsync(
                    AppSettings.ApiBaseUrl + "api/ValdelioAPI/ManageEldeLioProductType?actionType=list",
                    content);
                if (!response.IsSuccessStatusCode)
                    return new List<EldeLio_ProductType>();

                var json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<EldeLio_ProductType>>(json) ?? new List<EldeLio_ProductType>();
            }
            catch
            {
                return new List<EldeLio_ProductType>();
            }
        }
    }
}
