/*
 * Issues bearer-authenticated GET requests to a fixed base URL through an injected HttpClient and
 * deserializes the JSON body into the caller's type with Newtonsoft.Json.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json;

public class ApiService
{
    private readonly HttpClient _httpClient;
    private readonly string _baseUrl;
    private readonly string _token;

    public ApiService(HttpClient httpClient, string baseUrl, string token)
    {
        _httpClient = httpClient;
        _baseUrl = baseUrl;
        _token = token;
    }

    private void SetAuthorizationHeader()
    {
        if (!string.IsNullOrEmpty(_token))
        {
            // Sets the client's default headers, so the token goes with every later request
            // through this HttpClient; an empty token leaves any existing header as it is.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        }
    }

    public async Task<T> GetAsync<T>(string endpoint)
    {
        SetAuthorizationHeader();
        var response = await _httpClient.GetAsync($"{_baseUrl}/{endpoint}");
        response.EnsureSuccessStatusCode();
        var content = await response.Content.ReadAsStringAsync();
        return JsonConvert.DeserializeObject<T>(content);
    }
}
