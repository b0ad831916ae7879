/*
 * Calls the app's pricing, encryption and API client classes directly, with no phone, against the
 * API replacement. Tokens come from the Api helper's login.
 */
namespace Tests;

public class LibraryTests : PhoneTest
{
    [Fact]
    public async Task PricesFallBackToTheDefaultWhenTheApiRefusesOrAnswersZero()
    {
        var token = Api().DefaultRequestHeaders.Authorization.Parameter;
        Assert.Equal((540m, 810m, 11.50m), await PricingConfig.GetPricesForCityFromApi("Chihuahua", token));
        // "defaul" is the key the pricing table uses as it stands; the test expects a city the API
        // has no prices for to get that entry.
        Assert.Equal(PricingConfig.CityPrices["defaul"], await PricingConfig.GetPricesForCityFromApi("Monterrey", token));

        var data = Path.Combine(DataDirectory, "data.json");
        // Copies the API's data file with the 30 kg price set to zero, then restarts the API on
        // that copy.
        File.WriteAllText(data, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")).Replace("\"cil30\": 540.00", "\"cil30\": 0"));
        StartApi(data);

        Assert.Equal(PricingConfig.CityPrices["defaul"], await PricingConfig.GetPricesForCityFromApi("Chihuahua", Api().DefaultRequestHeaders.Authorization.Parameter));
    }

    [Fact]
    public void EncryptionRoundTripsAndVerifiesOnlyItsText()
    {
        var secreto = EncryptionHelper.Encrypt("secreto1");

        Assert.Equal("secreto1", EncryptionHelper.Decrypt(secreto));
        Assert.True(EncryptionHelper.Verify("secreto1", secreto));
        // A different text must not verify against the first text's ciphertext.
        Assert.False(EncryptionHelper.Verify("secreto2", secreto));
    }

    [Fact]
    public async Task ApiServiceReadsARouteWithTheTokenAndThrowsWhenRefused()
    {
        var token = Api().DefaultRequestHeaders.Authorization.Parameter;

        var ladas = await new ApiService(new HttpClient(), Url + "/api5/api", token).GetAsync<List<MauiApp1.Ladas>>("C0017XG3L9B2KQWJZ4VP/Ladas");

        Assert.Contains(ladas, l => l.Ciudad == "Chihuahua" && l.Lada == 614);
        // The API refuses the unknown token "otro", and GetAsync is expected to throw instead of
        // returning an empty list.
        await Assert.ThrowsAsync<HttpRequestException>(() => new ApiService(new HttpClient(), Url + "/api5/api", "otro").GetAsync<List<MauiApp1.Ladas>>("C0017XG3L9B2KQWJZ4VP/Ladas"));
    }
}
