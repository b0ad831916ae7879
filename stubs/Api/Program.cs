// Working replacement of the distributor's order API (api5/api), for this machine only: it serves what the
// app calls, with the app's own models, keeps its state in memory while it runs, seeded from data.json
// beside it (setting API_DATA names another file), and computes every answer from that state and the
// request. With the setting API_STATE its whole state (data and issued tokens) is kept in that file: read
// at start when it exists, instead of the seed, and written back after each request that changes it.
// It listens on http://127.0.0.1:5121 unless --urls or ASPNETCORE_URLS says otherwise.
using System.Collections.Concurrent;
using System.Text.Json;
using DalveRix.Models;
using MauiApp1;
using MauiApp1.Models;

namespace Api;

public static class ApiServer
{
    static readonly string[] ClientRoutes = ["C0017XG3L9B2KQWJZ4VP", "YOUR_API_KEY", "API_KEY_PLACEHOLDER"];
    const string Orders = "O001X8Z7V3N6QWL5R2JK";

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5121");
        builder.Logging.ClearProviders();
        var app = builder.Build();

        string state = Environment.GetEnvironmentVariable("API_STATE");
        string file = File.Exists(state) ? state : Environment.GetEnvironmentVariable("API_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data.json");
        var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(file), JsonSerializerOptions.Web);
        var tokens = data.Tokens;
        var open = ClientRoutes.SelectMany(c => new[] { $"/api5/api/{c}/Login", $"/api5/api/{c}/Register", $"/api5/api/{c}/Ciudades" }).ToHashSet();

        app.Use(async (context, next) =>
        {
            string header = context.Request.Headers.Authorization;
            if (open.Contains(context.Request.Path.Value) || (header?.StartsWith("Bearer ") == true && tokens.ContainsKey(header[7..])))
                await next();
            else
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            if (state != null && context.Request.Method != "GET" && context.Response.StatusCode < 300)
                lock (data)
                    File.WriteAllText(state, JsonSerializer.Serialize(data, JsonSerializerOptions.Web));
        });

        string NewToken(string correo)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = correo;
            return token;
        }

        City FindCity(string name) => data.Ciudades.FirstOrDefault(c => string.Equals(c.Ciudad, name, StringComparison.OrdinalIgnoreCase));

        foreach (var route in ClientRoutes)
        {
            var client = app.MapGroup($"/api5/api/{route}");

            client.MapPost("/Login", (LoginModel login) =>
            {
                lock (data)
                    return data.Usuarios.Any(u => u.Correo == login.Correo && u.Contraseña == login.Contraseña)
                        ? Results.Ok(new { token = NewToken(login.Correo) })
                        : Results.Unauthorized();
            });

            client.MapPost("/Register", (RegisterModel user) =>
            {
                lock (data)
                {
                    if (string.IsNullOrWhiteSpace(user.Correo) || data.Usuarios.Any(u => u.Correo == user.Correo))
                        return Results.Conflict("Correo ya registrado");
                    data.Usuarios.Add(user);
                    return Results.Ok(new { token = NewToken(user.Correo) });
                }
            });

            client.MapGet("/Ciudades", () => data.Ciudades.Where(c => c.Habilitado).Select(c => c.Ciudad));

            client.MapGet("/ciudad/horarios", (string ciudad) =>
                FindCity(ciudad) is City city ? Results.Ok(city.Horarios) : Results.NotFound());

            client.MapGet("/ciudad/{correo}", (string correo) =>
            {
                lock (data)
                {
                    var user = data.Usuarios.FirstOrDefault(u => u.Correo == correo);
                    var perfil = data.Perfiles.FirstOrDefault(p => p.Correo == correo);
                    return user == null ? Results.NotFound() : Results.Ok(perfil?.Ciudad ?? user.Ciudad);
                }
            });

            client.MapGet("/byCorreo/{correo}", (string correo) =>
            {
                lock (data)
                    return data.Perfiles.FirstOrDefault(p => p.Correo == correo) is Cliente perfil ? Results.Ok(perfil) : Results.NotFound();
            });

            client.MapPut("/byCorreo/{correo}", (string correo, Cliente perfil) =>
            {
                lock (data)
                {
                    perfil.Correo = correo;
                    data.Perfiles.RemoveAll(p => p.Correo == correo);
                    data.Perfiles.Add(perfil);
                    return Results.Ok(perfil);
                }
            });

            client.MapGet("/Ladas", () => data.Ladas);

            client.MapGet("/Direcciones/{correo}", (string correo) =>
            {
                lock (data)
                {
                    var direcciones = data.Direcciones.Where(d => d.Correo == correo).ToList();
                    return direcciones.Count == 0 ? Results.NotFound() : Results.Ok(direcciones);
                }
            });

            client.MapPost("/Direcciones/{correo}", (string correo, Direcciones direccion) =>
            {
                lock (data)
                {
                    direccion.Id = data.Direcciones.Select(d => d.Id).DefaultIfEmpty().Max() + 1;
                    direccion.Correo = correo;
                    data.Direcciones.Add(direccion);
                    return Results.Ok(direccion);
                }
            });

            client.MapPut("/Direcciones/Predeterminada", (Direcciones predeterminada) =>
            {
                lock (data)
                {
                    var direcciones = data.Direcciones.Where(d => d.Correo == predeterminada.Correo).ToList();
                    if (!direcciones.Any(d => d.Id == predeterminada.Id))
                        return Results.NotFound();
                    direcciones.ForEach(d => d.Predeterminado = d.Id == predeterminada.Id);
                    return Results.Ok();
                }
            });

            client.MapPut("/Direcciones/{id:int}", (int id, Direcciones direccion) =>
            {
                lock (data)
                {
                    int index = data.Direcciones.FindIndex(d => d.Id == id);
                    if (index < 0)
                        return Results.NotFound();
                    direccion.Id = id;
                    data.Direcciones[index] = direccion;
                    return Results.Ok(direccion);
                }
            });
        }

        var orders = app.MapGroup($"/api5/api/{Orders}");

        orders.MapPost("/Precios", (City request) =>
            FindCity(request.Ciudad) is City city ? Results.Ok(city.Precios) : Results.NotFound());

        orders.MapGet("/Ciudades", () => data.Ciudades.Select(c => new { c.Ciudad, c.Habilitado, c.Demanda, c.Cilindros, c.Estacionario }));

        orders.MapGet("/Zonahorarias/{ciudad}", (string ciudad) =>
            FindCity(ciudad) is City city ? Results.Ok(city.Zonas) : Results.NotFound());

        orders.MapPost("", (Orden orden) =>
        {
            lock (data)
            {
                orden.Id = data.Ordenes.Select(o => o.Id).DefaultIfEmpty().Max() + 1;
                data.Ordenes.Add(orden);
                return Results.Ok(orden);
            }
        });

        orders.MapGet("", () =>
        {
            lock (data)
                return data.Ordenes.ToList();
        });

        orders.MapPut("/cancelar/{id}", (int id) =>
        {
            lock (data)
            {
                var orden = data.Ordenes.FirstOrDefault(o => o.Id == id);
                if (orden == null)
                    return Results.NotFound("Pedido no encontrado");
                if (orden.Estatus != "Pendiente" && orden.Estatus != "Programado")
                    return Results.BadRequest($"El pedido está {orden.Estatus} y ya no se puede cancelar");
                orden.Estatus = "Cancelado por el cliente";
                return Results.Ok(orden);
            }
        });

        return app;
    }
}

public class Data
{
    public List<City> Ciudades { get; set; } = [];
    public List<Ladas> Ladas { get; set; } = [];
    public List<RegisterModel> Usuarios { get; set; } = [];
    public List<Cliente> Perfiles { get; set; } = [];
    public List<Direcciones> Direcciones { get; set; } = [];
    public List<Orden> Ordenes { get; set; } = [];
    public ConcurrentDictionary<string, string> Tokens { get; set; } = [];
}

public class City
{
    public string Ciudad { get; set; }
    public bool Habilitado { get; set; }
    public bool Demanda { get; set; }
    public bool Cilindros { get; set; }
    public bool Estacionario { get; set; }
    public Precios Precios { get; set; }
    public Horarios Horarios { get; set; }
    public List<ZonaHoraria> Zonas { get; set; } = [];
}

public record Precios(decimal Cil30, decimal Cil45, decimal Estacionario);

public record Horarios(string LunesViernes, string Sabado, string Domingo, bool Visible);

public record ZonaHoraria(string Dispositivo, string Zona);
