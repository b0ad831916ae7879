using System.Net;
using System.Net.Sockets;
using Api;
using MauiApp1.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// Each test starts the API's replacement afresh from data.json and a new stand-in phone on an empty data
// folder; the phone starts on the first command, so a test can leave things on the phone before it.
public abstract class PhoneTest : IDisposable
{
    static readonly string Url = $"http://127.0.0.1:{FreePort()}";
    readonly WebApplication _api;
    Phone.Phone _phone;

    protected readonly string DataDirectory = Directory.CreateTempSubdirectory("phone").FullName;

    protected PhoneTest()
    {
        Environment.SetEnvironmentVariable("API_URL", Url);
        Environment.SetEnvironmentVariable("PHONE_LOCATION", null);
        _api = ApiServer.Create(["--urls", Url]);
        _api.Start();
        Cart.ClearCart();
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
