/*
 * Shows an editable profile form for the user whose email is passed to the constructor, refills it
 * from the server each time the page appears, and writes changes back. On appearing, the fields
 * are cleared and a city lookup stores the city in Preferences under "UserCity". That stored value
 * is then sent as a query parameter when the client record is fetched to fill the entries and the
 * city picker. Saving validates the four fields, checks the phone prefix against a list fetched
 * from the server and checks for a registered address. It then sends a PUT, passes the same data
 * to DatabaseHelper.SaveClientData, and either pushes the address page or returns to the root. A
 * flag held for three seconds in the save handler makes repeated taps during that window do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using MauiApp1.Models;

namespace MauiApp1.Views
{
    public class ConfiguracionPage : ContentPage
    {
        /// <summary>
        /// The four editable fields; each is paired with a counter label and a TextChanged handler
        /// that updates the count and truncates the text.
        /// </summary>
        private Entry firstNameEntry, lastNamePEntry, lastNameMEntry, phoneNumberEntry;
        /// <summary>
        /// The picker and emailEntry are never placed in the layout and are hidden in the
        /// constructor, but the picker's SelectedItem still supplies Ciudad when saving.
        /// </summary>
        private Picker cityPicker; // Declaración del Picker
        Entry emailEntry;
        private Label firstNameCountLabel, lastNamePCountLabel, lastNameMCountLabel, phoneNumberCountLabel;
        private readonly HttpClient _httpClient;


        private readonly string _userCorreo;

        /// <summary>
        /// Receives the city returned by GetCityForUserAsync; LoadClientData reads the city from
        /// Preferences, not from this field.
        /// </summary>
        string ciudadGuardada;
        public ConfiguracionPage(string correo)
        {
            _userCorreo = correo;
            // The base address has no trailing slash, so a relative path replaces its last
            // segment: "C0017XG3L9B2KQWJZ4VP/byCorreo/x" resolves to
            // ".../api5/api/C0017XG3L9B2KQWJZ4VP/byCorreo/x". That is why every call on this
            // client repeats the segment.
            _httpClient = new HttpClient
            {
                BaseAddress = new Uri(ApiConfig.Url + "/api5/api/C0017XG3L9B2KQWJZ4VP")
            };
            // The token is read only once, here, so this client keeps whatever token was stored
            // when the page was built, while the city and prefix lookups read Preferences on every
            // call.
            string accessToken = Preferences.Get("AuthToken", string.Empty);
            if (!string.IsNullOrEmpty(accessToken))
            {
                _httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);
            }
            
            // Must run after _userCorreo is assigned, because the email entry copies it, and
            // before the next two lines, which would throw on null fields otherwise.
            InitializeComponent();  // Inicializa el componente
            this.BackgroundColor = Color.FromHex("#FFFFDEAD");

            // Inicializar el picker y el entry de correo como invisibles
            cityPicker.IsVisible = false;
            emailEntry.IsVisible = false;
        }


        /// <summary>
        /// Returning true consumes the back press; PopToRootAsync is not awaited, so the handler
        /// returns while the navigation is still running.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Forzar el comportamiento de navegación hacia atrás (pop) para evitar el uso del push
            Navigation.PopToRootAsync();
            return true; // Esto anula el comportamiento predeterminado del botón de hardware o de la flecha predeterminada en Android
        }



        /// <summary>
        /// Builds every control and the layout, then wires the Completed events so Enter moves
        /// focus down the fields, and on the phone field runs the save handler directly.
        /// </summary>
        private void InitializeComponent()
        {
            // Nombre
            firstNameEntry = CreateEntry("Nombre", fontSize: 18);
            firstNameCountLabel = CreateCountLabel();

            // Apellido Paterno
            lastNamePEntry = CreateEntry("Apellido Paterno", fontSize: 18);
            lastNamePCountLabel = CreateCountLabel();

            // Apellido Materno
            lastNameMEntry = CreateEntry("Apellido Materno", fontSize: 18);
            lastNameMCountLabel = CreateCountLabel();

            // Teléfono
            phoneNumberEntry = CreateEntry("Número de Teléfono", keyboard: Keyboard.Numeric, fontSize: 18);
            phoneNumberCountLabel = CreateCountLabel();

            firstNameEntry.TextChanged += (s, e) => UpdateCharacterCount(firstNameEntry, firstNameCountLabel, 20);
            lastNamePEntry.TextChanged += (s, e) => UpdateCharacterCount(lastNamePEntry, lastNamePCountLabel, 20);
            lastNameMEntry.TextChanged += (s, e) => UpdateCharacterCount(lastNameMEntry, lastNameMCountLabel, 20);
            phoneNumberEntry.TextChanged += (s, e) => UpdateCharacterCount(phoneNumberEntry, phoneNumberCountLabel, 10);

            // Correo Electrónico
            emailEntry = new Entry
            {
                Placeholder = "Correo Electrónico",
                Text = _userCorreo,
                TextColor = Colors.Black,
                Margin = new Thickness(20, 5),
                Keyboard = Keyboard.Email,
                IsReadOnly = true,
                FontSize = 18,
                BackgroundColor = Color.FromHex("#ffffff"),
                
            };

            cityPicker = new Picker
            {
                Title = "Ciudad",
                ItemsSource = new[] { "Chihuahua", "Juarez", "Delicias", "Cuauhtemoc", "Parral", "Torreon", "Madero", "Bachiniva", "La Cruz", "Alexandria", "Rosarito", "Santiago", "Nuevo Casas Grande", "Camargo", "Aldama", "Morelos", "La Barca", "Santa Isabel", "Riva Palacio", "Casas Grandes", "Maguro", "Rayon" },
                Margin = new Thickness(20, 5),
                BackgroundColor = Colors.White, // Establece el color de fondo a blanco
                FontSize = 18,
                IsEnabled = false,
                TextColor = Colors.Black,
            };

            // Botón Guardar
            var saveButton = new Button
            {
                Text = "Guardar Cambios",
                BackgroundColor = Color.FromHex("#C94141"),
                TextColor = Colors.Black,
                Margin = new Thickness(27, 8),
                CornerRadius = 15,
                Padding = new Thickness(15),
                FontSize = 18,
                BorderColor = Colors.Black,
                FontAttributes = FontAttributes.Bold,
                BorderWidth = 2
            };
            saveButton.Clicked += OnSaveButtonClicked;


            // Label para eliminar cuenta
            var deleteAccountLabel = new Label
            {
                Text = "Eliminar Cuenta",
                TextColor = Colors.Black,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(50, 10),
                LineBreakMode = LineBreakMode.NoWrap // Asegura que el texto no se desborde
            };

            // Evento Click para eliminar cuenta
            var deleteAccountTapGesture = new TapGestureRecognizer();
            deleteAccountTapGesture.Tapped += OnDeleteAccountClicked; // Asocia el evento al método OnDeleteAccountClicked
            deleteAccountLabel.GestureRecognizers.Add(deleteAccountTapGesture);

            // Título
            var name = Preferences.Get("UserName", null);
            var configurationLabel = new Label
            {
                Text = name == null ? $"Perfil de {_userCorreo}" : $"Perfil de {name}",
                    FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 10),
                TextColor = Color.FromHex("#3F3F3F"),
            };

            // Layout principal
            var layout = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(5),
                    Spacing = 1,
                    BackgroundColor = Color.FromHex("#FFFFDEAD"),
                    Children =
            {
                configurationLabel,
                CreateLabeledFrame("Nombre", CreateEntryWithCounter(firstNameEntry, firstNameCountLabel)),
                CreateLabeledFrame("Apellido Paterno", CreateEntryWithCounter(lastNamePEntry, lastNamePCountLabel)),
                CreateLabeledFrame("Apellido Materno", CreateEntryWithCounter(lastNameMEntry, lastNameMCountLabel)),
                CreateLabeledFrame("Número de Teléfono", CreateEntryWithCounter(phoneNumberEntry, phoneNumberCountLabel)),
                saveButton,
                deleteAccountLabel
            }
                }
            };


            Content = layout;

            // Configurar eventos "Completed" para mover el foco entre entradas
            firstNameEntry.Completed += (sender, e) => lastNamePEntry.Focus();
            lastNamePEntry.Completed += (sender, e) => lastNameMEntry.Focus();
            lastNameMEntry.Completed += (sender, e) => phoneNumberEntry.Focus();
            phoneNumberEntry.Completed += (sender, e) => OnSaveButtonClicked(sender, e);  // Cuando se presione "Enter" en este campo
        }

        /// <summary>
        /// Lays out one row: the entry sits in a grid that expands to fill the width, and the
        /// counter sits in a grid sized to its text, both centered in a 38-unit-high row.
        /// </summary>
        private StackLayout CreateEntryWithCounter(Entry entry, Label counter)
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38,
                Children =
        {
            new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { entry }
            },
            new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                Children = { counter }
            }
        }
            };
        }

        /// <summary>
        /// Wraps a field row in a bordered white frame, with a bold caption above it in the same
        /// vertical stack.
        /// </summary>
        private Microsoft.Maui.Controls.Frame CreateLabeledFrame(string labelText, View content)
        {
            return new Microsoft.Maui.Controls.Frame
            {
                Content = new StackLayout
                {
                    Spacing = 1,
                    Children =
            {
                new Label
                {
                    Text = labelText,
                    TextColor = Colors.Black, // Cambia el color del texto del label aquí
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(5, 0, 0, 2)
                },
                content
            }
                },
                BorderColor = Color.FromHex("#C94141"),
                BackgroundColor = Color.FromHex("#ffffff"),
                CornerRadius = 5,
                Margin = new Thickness(10, 4, 10, 6),
                Padding = new Thickness(5, 2),
                HasShadow = false, // Para quitar sombras y que funcione con BorderColor
            };
        }

        /// <summary>
        /// A null keyboard falls back to Keyboard.Text; the height and margin set after the
        /// initializer replace the initializer's values.
        /// </summary>
        private Entry CreateEntry(
            string placeholder,
            Keyboard? keyboard = null,
            double fontSize = 16)
        {
            var entry = new Entry
            {
                Placeholder = placeholder,
                TextColor = Colors.Black,
                Margin = new Thickness(5, 0),
                Keyboard = keyboard ?? Keyboard.Text,
                BackgroundColor = Colors.White,
                FontSize = fontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            entry.HeightRequest = 40;
            entry.MinimumHeightRequest = 40;
            // Replaces the initializer's margin of 5 on both left and right with 5 on the left
            // only, so the entry runs flush against its counter.
            entry.Margin = new Thickness(5, 0, 0, 0);
            return entry;
        }


        /// <summary>
        /// The height and minimum height match those set on the entries, so the counter text
        /// centers against them.
        /// </summary>
        private Label CreateCountLabel()
        {
            var label = new Label
            {
                TextColor = Colors.Gray,
                FontSize = 12 /* un poco menor */,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 8, 0),
                VerticalTextAlignment = TextAlignment.Center,
                LineHeight = 1.1
            };
            label.HeightRequest = 40; // misma altura que el Entry
            label.MinimumHeightRequest = 40;
            return label;
        }


        /// <summary>
        /// Typing an 11th digit into the phone field shows "11/10", then sets Text to the first 10
        /// characters. That raises TextChanged again, and the second pass shows "10/10" and stops
        /// because the length no longer exceeds the maximum.
        /// </summary>
        private void UpdateCharacterCount(Entry entry, Label countLabel, int maxLength)
        {
            var text = entry.Text ?? string.Empty;
            countLabel.Text = $"{text.Length}/{maxLength}";
            if (text.Length > maxLength)
            {
                entry.Text = text.Substring(0, maxLength);
            }
        }

        /// <summary>
        /// The awaited city lookup must finish before LoadClientData, which reads the city from
        /// Preferences. LoadClientData is async void and not awaited, so this method returns before
        /// the client data arrives.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();  // Llamando al base para ejecutar el comportamiento predeterminado de la página

            // Clears values left from an earlier visit so a failed load leaves blank fields; each
            // clear also fires TextChanged and resets the counters to 0.
            ResetFields();

            // Realizar la solicitud si tienes un correo
            await GetCityForUserAsync(_userCorreo);

            // Cargar los datos del cliente
            LoadClientData();
        }



        private void ResetFields()
        {
            firstNameEntry.Text = string.Empty;
            lastNamePEntry.Text = string.Empty;
            lastNameMEntry.Text = string.Empty;
            phoneNumberEntry.Text = string.Empty;
        }

        /// <summary>
        /// Uses its own short-lived client whose base ends in a slash, so the relative path is
        /// appended. Every exception is swallowed, and on any failure Preferences keeps the
        /// previously stored city.
        /// </summary>
        private async Task GetCityForUserAsync(string email)
        {
            try
            {
                // Recuperar el token JWT desde Preferences
                string accessToken = Preferences.Get("AuthToken", string.Empty);
                // Crear el cliente HTTP
                using (var client = new HttpClient())
                {
                    // Configurar los encabezados
                    client.DefaultRequestHeaders.Accept.Clear(); // Limpiar encabezados previos
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.BaseAddress = new Uri(ApiConfig.Url + "/api5/api/");
                    // Agregar el token JWT como encabezado de autorización
                    client.DefaultRequestHeaders.Authorization =
                            new AuthenticationHeaderValue("Bearer", accessToken);
                    // Realizar la solicitud GET
                    HttpResponseMessage response = await client.GetAsync($"C0017XG3L9B2KQWJZ4VP/ciudad/{email}");
                    // Comprobar si la respuesta fue exitosa
                    if (response.IsSuccessStatusCode)
                    {
                        // Leer el contenido de la respuesta
                        var responseString = await response.Content.ReadAsStringAsync();
                        // Deserializar la respuesta (tomando en cuenta que la respuesta es un string)
                        ciudadGuardada = JsonConvert.DeserializeObject<string>(responseString);
                        // The body is a JSON string, so "\"Chihuahua\"" becomes Chihuahua. A null
                        // or empty result leaves the earlier "UserCity" value in place.
                        if (!string.IsNullOrEmpty(ciudadGuardada))
                        {
                            Preferences.Set("UserCity", ciudadGuardada);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private async void LoadClientData()
        {
            // Presetting the picker from Preferences keeps a city selected even when the request
            // below fails.
            string cityFromPreferences = Preferences.Get("UserCity", string.Empty);
            if (!string.IsNullOrEmpty(cityFromPreferences))
            {
                // Asigna la ciudad al picker
                cityPicker.SelectedItem = cityFromPreferences;
            }
            // If the response is not successful nothing is shown, and the fields stay as
            // ResetFields left them.
            try
            {
                // Realizar la solicitud GET al servidor
                HttpResponseMessage response = await _httpClient.GetAsync($"C0017XG3L9B2KQWJZ4VP/byCorreo/{_userCorreo}?city={cityFromPreferences}");
                if (response.IsSuccessStatusCode)
                {
                    // Obtener los datos del cliente
                    var clientData = await response.Content.ReadAsStringAsync();
                    var clientProfile = JsonConvert.DeserializeObject<Cliente>(clientData);
                    if (clientProfile != null)
                    {
                        // Asignar los datos al UI
                        firstNameEntry.Text = clientProfile.Nombre;
                        lastNamePEntry.Text = clientProfile.ApellidoPaterno;
                        lastNameMEntry.Text = clientProfile.ApellidoMaterno;
                        phoneNumberEntry.Text = clientProfile.Celular;
                        // Overwrites the city preset from Preferences with the server's value.
                        cityPicker.SelectedItem = clientProfile.Ciudad; // Asumiendo que el Picker ya tiene las ciudades cargadas
                    }
                    else
                    {
                        await DisplayAlert("Error", "No se pudo cargar la información del cliente.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"Error al cargar la información: {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Opens the external page first, then pops to the root, and only then calls Logout on the
        /// current App.
        /// </summary>
        private async void OnDeleteAccountClicked(object sender, EventArgs e)
        {
            // Enlace a la página de baja
            string unsubscribeUrl = "https://tienda.example/Inicio/index.php/unsubscribe/";
            // Abre el navegador con el enlace
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(unsubscribeUrl);
            // Elimina la sesión del usuario y redirige a la página principal
            await Navigation.PopToRootAsync();
            ((App)Application.Current).Logout();
        }

        /// <summary>
        /// Re-entry guard for the save handler; it does not disable the button visually, it only
        /// makes later calls return at once until the finally block clears it.
        /// </summary>
        bool isButtonEnabled = true;
        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            // Both the button's Clicked event and Enter on the phone field land here, so the guard
            // covers both.
            if (!isButtonEnabled)
            {
                return; // Si el botón ya fue presionado, no hacer nada
            }
            isButtonEnabled = false;

            try
            {

                // Validación de campos obligatorios
                if (string.IsNullOrWhiteSpace(firstNameEntry.Text))
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Nombre.", "OK");
                    return;
                }

                if (string.IsNullOrWhiteSpace(lastNamePEntry.Text))
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Apellido Paterno.", "OK");
                    return;
                }

                if (string.IsNullOrWhiteSpace(lastNameMEntry.Text))
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Apellido Materno.", "OK");
                    return;
                }

                // Requires exactly 10 characters, so "6141234567" passes; the digits themselves
                // are not checked here, only the prefix below.
                if (string.IsNullOrWhiteSpace(phoneNumberEntry.Text) || phoneNumberEntry.Text.Length != 10)
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Número de Teléfono con 10 dígitos.", "OK");
                    return;
                }

                // GetAsync("") on a client built with this base requests the base URL itself.
                var ladasUrl = ApiConfig.Url + "/api5/api/C0017XG3L9B2KQWJZ4VP/Ladas"; // URL de la API

                try
                {
                    // Usar HttpClient para obtener los datos de la API
                    using (var client = new HttpClient { BaseAddress = new Uri(ladasUrl) })
                    {
                        // Recuperar el token JWT desde Preferences
                        string accessToken = Preferences.Get("AuthToken", string.Empty);
                        // Verificar si el token existe y agregarlo al encabezado de autorización
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            client.DefaultRequestHeaders.Authorization =
                                new AuthenticationHeaderValue("Bearer", accessToken);
                        }

                        // Realizar la solicitud GET
                        var response = await client.GetAsync("");

                        // Comprobar si la respuesta fue exitosa
                        if (response.IsSuccessStatusCode)
                        {
                            // Leer el contenido de la respuesta
                            var result = await response.Content.ReadAsStringAsync();

                            // Deserializar la respuesta en una lista de objetos Ladas
                            var ladas = JsonConvert.DeserializeObject<List<Ladas>>(result);

                            // Comprobar si el número de teléfono comienza con alguno de los valores de las ladas
                            var isValidPhoneNumber = ladas.Any(l => phoneNumberEntry.Text.StartsWith(l.Lada.ToString()));

                            // Each Lada is turned into text and matched as a prefix, so a Lada of
                            // 614 accepts "6141234567". An empty list rejects every number. A null
                            // list makes Any throw, and that exception is reported by the catch
                            // below.
                            if (!isValidPhoneNumber)
                            {
                                await DisplayAlert("Error", "Número inválido.", "OK");
                                return;
                            }
                        }
                        else
                        {
                            await DisplayAlert("Error", "No se pudo obtener la lista de ladas.", "OK");
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", $"Ocurrió un problema: {ex.Message}", "OK");
                    return;
                }

                // Verificar si el cliente tiene alguna dirección registrada
                bool hasAddress = false;
                try
                {
                    // A blank body or the literal "null" means no address. Any other body counts
                    // as an address, even "[]". A non-success status also leaves hasAddress false
                    // and sends the user to the address page.
                    var addressResponse = await _httpClient.GetAsync($"C0017XG3L9B2KQWJZ4VP/Direcciones/{_userCorreo}");
                    if (addressResponse.IsSuccessStatusCode)
                    {
                        var address = await addressResponse.Content.ReadAsStringAsync();
                        if (!string.IsNullOrWhiteSpace(address) && address != "null")
                        {
                            hasAddress = true; // El cliente tiene al menos una dirección
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", $"No se pudo verificar la dirección: {ex.Message}", "OK");
                    return;
                }

                // Crear el cliente a enviar
                var cliente = new Cliente
                {
                    Nombre = firstNameEntry.Text,
                    ApellidoPaterno = lastNamePEntry.Text,
                    ApellidoMaterno = lastNameMEntry.Text,
                    Celular = phoneNumberEntry.Text,
                    Ciudad = cityPicker.SelectedItem?.ToString(),
                    Correo = _userCorreo
                };

                // Serializar el cliente y enviarlo como JSON
                var jsonClient = JsonConvert.SerializeObject(cliente);
                // The JSON body is sent as UTF-8 with the application/json content type.
                var content = new StringContent(jsonClient, Encoding.UTF8, "application/json");

                try
                {
                    // Only a successful PUT leads to the local save and navigation; a failure
                    // returns after the alert.
                    var response = await _httpClient.PutAsync($"C0017XG3L9B2KQWJZ4VP/byCorreo/{_userCorreo}", content);
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Éxito", "Datos guardados correctamente.", "OK");
                        // The title label is built only in InitializeComponent, so the new name
                        // appears in it only when the page is built again.
                        Preferences.Set("UserName", firstNameEntry.Text);
                    }
                    else
                    {
                        await DisplayAlert("Error", "No se pudieron guardar los datos.", "OK");
                        return;
                    }

                    // Crear o Reemplazar el cliente en la base de datos SQLite
                    var dbHelper = new DatabaseHelper();

                    // Crear el objeto Cliente a guardar
                    var clientData = new ClientData
                    {
                        Nombre = firstNameEntry.Text,
                        ApellidoPaterno = lastNamePEntry.Text,
                        ApellidoMaterno = lastNameMEntry.Text,
                        Celular = phoneNumberEntry.Text,
                        Ciudad = cityPicker.SelectedItem?.ToString(),
                        Correo = _userCorreo
                    };

                    // Guardar los datos del cliente en la base de datos
                    dbHelper.SaveClientData(clientData);

                    // The address check made before the PUT decides where the user goes after a
                    // successful save.
                    if (!hasAddress)
                    {
                        // Si no tiene dirección, redirigir a la página de dirección
                        await Navigation.PushAsync(new DireccionDatosPage(_userCorreo, false)); // Pasa el correo y falso por ser nueva
                    }
                    else
                    {
                        // Si ya tiene dirección, limpiar toda la pila de navegación y volver a la raíz (Tienda)
                        await Navigation.PopToRootAsync();
                    }
                }
                catch (Exception)
                {
                    // Catches failures from the PUT, the local save and the navigation alike, so
                    // if the local save throws after a successful PUT the user sees the success
                    // alert and then this one.
                    await DisplayAlert("Error", "Error al guardar los datos.", "OK");
                }
            }
            finally
            {
                // Finally also runs after every early return, including failed validation. Because
                // each alert is awaited, the three-second wait starts only after the user
                // dismisses it.
                await Task.Delay(3000);
                isButtonEnabled = true;
            }
        }
    }
}
