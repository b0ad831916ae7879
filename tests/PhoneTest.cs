extern alias OrderApi;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using OrderApi::Api;
using MauiApp1.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// Each test starts the API's replacement afresh from data.json and a new stand-in phone on an empty data
// folder; the phone starts on the first command, so a test can leave things on the phone before it.
public abstract class PhoneTest : IDisposable
{
    protected static readonly string Url = $"http://127.0.0.1:{FreePort()}";
    WebApplication _api;
    Phone.Phone _phone;

    protected readonly string DataDirectory = Directory.CreateTempSubdirectory("phone").FullName;

    protected PhoneTest()
    {
        Environment.SetEnvironmentVariable("API_URL", Url);
        Environment.SetEnvironmentVariable("PHONE_LOCATION", null);
        Environment.SetEnvironmentVariable("API_STATE", null);
        Cart.ClearCart();
        StartApi();
    }

    protected void StartApi(string dataFile = null)
    {
        _api?.StopAsync().Wait();
        Environment.SetEnvironmentVariable("API_DATA", dataFile);
        _api = ApiServer.Create(["--urls", Url]);
        _api.Start();
    }

    // The API's replacement stops answering, as when the phone has no network.
    protected void StopApi() => _api.StopAsync().Wait();

    // A new start of the app on the same phone.
    protected void Restart()
    {
        _phone.Do("quit");
        _phone = null;
    }

    // The API's replacement as the app calls it, with the token of that customer.
    protected static HttpClient Api(string correo = "cliente@example.com", string contraseña = "secreto1")
    {
        var client = new HttpClient { BaseAddress = new Uri(Url + "/api5/api/") };
        var login = client.PostAsJsonAsync("C0017XG3L9B2KQWJZ4VP/Login", new { correo, contraseña }).Result;
        if (login.IsSuccessStatusCode)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.Content.ReadFromJsonAsync<Dictionary<string, string>>().Result["token"]);
        return client;
    }

    protected string Run(params string[] commands)
    {
        _phone ??= Phone.Phone.Start(DataDirectory);
        return string.Concat(commands.Select(_phone.Do));
    }

    protected string SignIn(string correo = "cliente@example.com", string contraseña = "secreto1") =>
        Run($"type Email = {correo}", $"type Password = {contraseña}", "tap Iniciar Sesión");

    protected string Menu(string item) => Run("tap Menu", $"tap {item}");

    public void Dispose()
    {
        _phone?.Do("quit");
        _api.StopAsync().Wait();
        Directory.Delete(DataDirectory, true);
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
