using System;

public static class ApiConfig
{
    // Dirección de la API (esquema, host y puerto); la variable de entorno API_URL la cambia.
    public static readonly string Url = Environment.GetEnvironmentVariable("API_URL") ?? "https://203.0.113.10:5121";
}
