/*
 * Shows the user's contact page: the phone number for orders and the order hours for the user's
 * city. The constructor renders right away with no city and starts a background lookup.
 * GetCityForUserAsync fetches the city by email, then awaits GetHorariosForUserAsync, which
 * fetches the hours for that city. After each successful stage, Content is replaced with a new
 * layout built by CreateHelpInformationSection. That method reads the shared fields ciudadGuardada
 * and horarios, so the city must be set before the hours request.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace MauiApp1.Views;
public class AyudaPage : ContentPage
{
    /// <summary>
    /// Stays null until the hours request succeeds; while null, every hours label is hidden and the
    /// value labels fall back to "No disponible".
    /// </summary>
    public Horarios? horarios { get; set; }

    private string? correoUsuario;
    /// <summary>
    /// Serves both as the lookup key into the phone dictionary and as the query parameter for the
    /// hours request; it is empty until the city lookup finishes, or "Ciudad no disponible" if it
    /// fails.
    /// </summary>
    private string ciudadGuardada;

    /// <summary>
    /// Shape of the hours response; Visible decides whether the whole hours block is shown,
    /// whatever the three text fields hold.
    /// </summary>
    public class Horarios
    {
        [JsonPropertyName("lunesViernes")]
        public string? LunesViernes { get; set; }

        [JsonPropertyName("sabado")]
        public string? Sabado { get; set; }

        [JsonPropertyName("domingo")]
        public string? Domingo { get; set; }

        [JsonPropertyName("visible")]
        public bool Visible { get; set; }
    }
    private readonly List<string> _cities = new List<string>()
    {
        "Chihuahua",
        "Cuauhtemoc",
        "Delicias",
        "Camargo",
        "Parral",
        "Jimenez",
        "Juarez",
        "Madera",
        "Namiquipa",
        "Riva Palacio, Sta. Clara",
    };

    public AyudaPage(string correo)
    {
        Title = "Contacto";
        BackgroundColor = Color.FromHex("#FFFFDEAD");

        // Set before the first render so CreateHelpInformationSection finds no matching key and
        // shows "Número no disponible" instead of reading a null field.
        ciudadGuardada = string.Empty;

        // Inicia la tarea para conseguir la ciudad en el fondo
        _ = GetCityForUserAsync(correo);

        
        // First layout, shown while the background lookup runs; it is discarded once the lookup
        // rebuilds Content.
        var scrollView = new ScrollView
        {
            Padding = new Thickness(20),
            Content = new StackLayout
            {
                Spacing = 20,
                Children =
                {
                    CreateHelpInformationSection()
                }
            }
        };
        Content = scrollView;
        correoUsuario = correo;
    }

    /// <summary>
    /// Pops the whole navigation stack back to the root rather than a single page; returning true
    /// marks the press as handled, so the platform's default back action does not also run.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Navega a la página principal
        Navigation.PopToRootAsync();
        return true;
    }

    private async Task GetCityForUserAsync(string email)
    {
        // With no saved token the value is empty, and the request is still sent with an empty
        // Bearer value.
        string token = Preferences.Get("AuthToken", string.Empty);

        using (var client = new HttpClient())
        {
            try
            {
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The trailing slash keeps "api/" in the base, so the relative paths below resolve
                // beneath it rather than replacing that last segment.
                client.BaseAddress = new Uri($"{ApiConfig.Url}/api5/api/"); // Base URL para tu API
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // Ruta correcta según lo que especificaste
                HttpResponseMessage response = await client.GetAsync($"C0017XG3L9B2KQWJZ4VP/ciudad/{email}");
                // A non-success status throws here and jumps to the catch block, so the hours
                // request is never made.
                response.EnsureSuccessStatusCode();

                // The body is read as a JSON string literal, for example "\"Delicias\"" becomes
                // Delicias; a JSON null becomes "Ciudad no disponible".
                string responseBody = await response.Content.ReadAsStringAsync();

                // Asumiendo que la API devuelve la ciudad como un string simple
                ciudadGuardada = JsonSerializer.Deserialize<string>(responseBody) ?? "Ciudad no disponible";

                // Awaited before the rebuild below because the hours request uses ciudadGuardada
                // as its query; when both stages succeed, the UI is rebuilt twice.
                await GetHorariosForUserAsync();
                // Actualiza la UI después de obtener la ciudad
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Reconstruir o actualizar UI considerando el Visible
                    var scrollView = new ScrollView
                    {
                        Padding = new Thickness(20),
                        Content = new StackLayout
                        {
                            Spacing = 20,
                            Children =
                        {
                            CreateHelpInformationSection() // Este método debe tomar en cuenta la visibilidad de horarios
                        }
                        }
                    };
                    Content = scrollView;
                });
            }
            catch (Exception)
            {
                // The fallback text is not a key in the phone dictionary, so the rebuilt view
                // shows "Número no disponible" next to it.
                ciudadGuardada = "Ciudad no disponible";  // Mensaje de error amigable
                Content = new ScrollView
                {
                    Padding = new Thickness(20),
                    Content = new StackLayout { Spacing = 20, Children = { CreateHelpInformationSection() } }
                };
            }
        }
    }

    /// <summary>
    /// Fetches the order hours for ciudadGuardada, so it must run after the city is stored.
    /// </summary>
    private async Task GetHorariosForUserAsync()
    {
        string token = Preferences.Get("AuthToken", string.Empty);

        using (var client = new HttpClient())
        {
            // Any failure here is swallowed: horarios keeps its previous value, the UI is left
            // unchanged, and the caller still rebuilds with whatever horarios holds.
            try
            {
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.BaseAddress = new Uri($"{ApiConfig.Url}/api5/api/"); // Base URL para tu API
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // Escaping keeps commas and spaces valid in the query, for example "Riva Palacio,
                // Sta. Clara" becomes "Riva%20Palacio%2C%20Sta.%20Clara".
                string endpoint = $"C0017XG3L9B2KQWJZ4VP/ciudad/horarios?ciudad={Uri.EscapeDataString(ciudadGuardada)}";
                HttpResponseMessage response = await client.GetAsync(endpoint);
                response.EnsureSuccessStatusCode();

                string responseBody = await response.Content.ReadAsStringAsync();
                // A body of "null" deserializes to null, which keeps the hours labels hidden.
                horarios = JsonSerializer.Deserialize<Horarios>(responseBody);
                Device.BeginInvokeOnMainThread(() =>
                {
                    var scrollView = new ScrollView
                    {
                        Padding = new Thickness(20),
                        Content = new StackLayout
                        {
                            Spacing = 20,
                            Children =
                        {
                            CreateHelpInformationSection()
                        }
                        }
                    };
                    Content = scrollView;
                });
            }
            catch (Exception)
            {
            }
        }
    }


    /// <summary>
    /// Builds a fresh view tree from the current field values on each call; callers wrap it and
    /// replace Content instead of updating existing labels.
    /// </summary>
    private View CreateHelpInformationSection()
    {
        // Diccionario de ciudades y sus números telefonicos
        var telephoneNumbers = new Dictionary<string, string>
        {
            {"Chihuahua", "555 010 0001"},
            {"Santa Isabel", "555 010 0001"},
            {"Cuauhtemoc", "555 010 0002"},
            {"Delicias", "555 010 0003"},
            {"Camargo", "555 010 0004"},
            {"Parral", "555 010 0005"},
            {"Jimenez", "555 010 0006"},
            {"Juarez", "555 010 0007"},
            {"Madera", "555 010 0008"},
            {"Namiquipa", "555 010 0009"},
            {"Riva Palacio, Sta. Clara", "555 010 0010"}
        };

        // The match is exact and case-sensitive: "Delicias" gets its number, while "delicias" or
        // an empty city falls back to "Número no disponible".
        string phoneNumber = telephoneNumbers.ContainsKey(ciudadGuardada) ? telephoneNumbers[ciudadGuardada] : "Número no disponible";

        // The first three labels are always shown, and the remaining eight appear only when
        // horarios is non-null with Visible true.
        var stackLayout = new StackLayout
        {
            Spacing = 5,
            Children =
            {
                new Label { Text = "Teléfono para pedidos de", FontAttributes = FontAttributes.Bold, FontSize = 18, HorizontalOptions = LayoutOptions.Center, TextColor = Colors.Black},
                new Label { Text = ciudadGuardada, FontAttributes = FontAttributes.Bold, FontSize = 18, HorizontalOptions = LayoutOptions.Center, TextColor = Colors.Black},
                new Label { Text = phoneNumber ,HorizontalOptions = LayoutOptions.Center, TextColor = Colors.Black},

                new Label { Text = "Horario para pedidos de", FontSize = 18, HorizontalOptions = LayoutOptions.Center, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold, IsVisible = horarios?.Visible ?? false },
                new Label { Text = ciudadGuardada, FontSize = 18, HorizontalOptions = LayoutOptions.Center, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold, IsVisible = horarios?.Visible ?? false },
                new Label { Text = "Lunes a Viernes:", HorizontalOptions = LayoutOptions.Center, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold, IsVisible = horarios?.Visible ?? false },
                new Label { Text = horarios?.LunesViernes ?? "No disponible", TextColor = Colors.Black, HorizontalOptions = LayoutOptions.Center, IsVisible = horarios?.Visible ?? false },
                new Label { Text = "Sábado:", HorizontalOptions = LayoutOptions.Center, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold, IsVisible = horarios?.Visible ?? false },
                new Label { Text = horarios?.Sabado ?? "No disponible", TextColor = Colors.Black, HorizontalOptions = LayoutOptions.Center, IsVisible = horarios?.Visible ?? false },
                new Label { Text = "Domingo:", HorizontalOptions = LayoutOptions.Center, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold, IsVisible = horarios?.Visible ?? false },
                new Label { Text = horarios?.Domingo ?? "No disponible", TextColor = Colors.Black, HorizontalOptions = LayoutOptions.Center, IsVisible = horarios?.Visible ?? false }
            }
        };

        return stackLayout;
    }

}
