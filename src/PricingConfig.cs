/*
 * Supplies cil30, cil45 and estacionario prices for a city as a three-decimal tuple. The async
 * method POSTs the city to the server and falls back to the defaul entry when the call fails,
 * throws, or returns a non-positive price. The sync method looks only in CityPrices.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

public static class PricingConfig
{
    public class Precios
    {
        [JsonPropertyName("cil30")]
        public decimal Cil30D { get; set; }

        [JsonPropertyName("cil45")]
        public decimal Cil45D { get; set; }

        [JsonPropertyName("estacionario")]
        public decimal Estacionario { get; set; }
    }

    /// <summary>
    /// The initializer adds only the defaul entry, a 9999 sentinel for all three prices, which
    /// every fallback path returns.
    /// </summary>
    public static Dictionary<string, (decimal cil30Price, decimal cil45Price, decimal estacionarioPrice)> CityPrices = new Dictionary<string, (decimal, decimal, decimal)>
        {
            { "defaul", (9999, 9999, 9999) }
        };

    public static async Task<(decimal cil30Price, decimal cil45Price, decimal estacionarioPrice)> GetPricesForCityFromApi(string city, string token)
    {
        using (var client = new HttpClient())
        {
            client.BaseAddress = new Uri(ApiConfig.Url + "/api5/api/");
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            var content = new StringContent(JsonSerializer.Serialize(new { ciudad = city }), Encoding.UTF8, "application/json");

            try
            {
                var response = await client.PostAsync("O001X8Z7V3N6QWL5R2JK/Precios", content);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var precios = JsonSerializer.Deserialize<Precios>(responseContent);

                    // Any price at or below zero rejects the whole response; for example cil30 0,
                    // cil45 250 and estacionario 12 return (9999, 9999, 9999).
                    if (precios.Cil30D <= 0 || precios.Cil45D <= 0 || precios.Estacionario <= 0)
                    {
                        return CityPrices["defaul"];
                    }

                    return (precios.Cil30D, precios.Cil45D, precios.Estacionario);
                }
                else
                {
                    return CityPrices["defaul"];
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al obtener precios: " + ex.Message);
                // A null deserialization result throws at the price check above and ends up here,
                // as do network and JSON errors.
                return CityPrices["defaul"];
            }
        }
    }

    public static (decimal cil30Price, decimal cil45Price, decimal estacionarioPrice) GetPricesForCity(string city)
    {
        // Lower-cases the key, so stored keys must be lower-case; with only defaul present, a city
        // such as Norte becomes norte, misses, and gets the fallback. A null city throws.
        return CityPrices.TryGetValue(city.ToLower(), out var prices) ? prices : CityPrices["defaul"];
    }
}
