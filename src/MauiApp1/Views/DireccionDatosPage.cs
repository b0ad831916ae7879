/*
 * Builds an address form in code, fills the read-only city field from a server lookup keyed by the
 * user's email, and lets the user fill the street fields from the device's last known location. On
 * save it validates the fields, checks the phone prefix against a list fetched from the server,
 * and POSTs the address as JSON. The Entry and Label fields are shared by the builder, the
 * counters, the reset and the save logic. They are null until InitializeComponent runs, so it must
 * come first in the constructor. The isButtonEnabled flag is shared by the save button and the
 * postal code's Completed handler so that only one save runs at a time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Net.Http;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Text.Json;
using MauiApp1.Models;
using Newtonsoft.Json;
using Microsoft.Maui.Devices.Sensors;
using System.Linq; 
using Microsoft.Maui;           
namespace MauiApp1.Views
{
    public class DireccionDatosPage : ContentPage
    {
        // Entradas para los datos del cliente
        private Entry addressNameEntry;
        private Entry lastNamePEntry;
        private Entry lastNameMEntry;
        private Entry phoneNumberEntry;
        private Entry streetEntry;
        private Entry neighborhoodEntry;
        private Entry exteriorNumberEntry;
        private Entry interiorNumberEntry;
        private Entry postalCodeEntry;
        private Entry cityEntry;
        private Entry emailEntry;

        // Contadores de caracteres
        private Label addressNameCountLabel;
        private Label lastNamePCountLabel;
        private Label lastNameMCountLabel;
        private Label phoneNumberCountLabel;
        private Label streetCountLabel;
        private Label neighborhoodCountLabel;
        private Label exteriorNumberCountLabel;
        private Label interiorNumberCountLabel;
        private Label postalCodeCountLabel;

        // HttpClient para las solicitudes
        private readonly HttpClient _httpClient;

        // Correo electrónico del usuario
        private readonly string _userCorreo;

        // Email del usuario
        private readonly string _userEmail;

        // Almacenar el estado y ciudad guardados
        private string ciudadGuardada;

        /// <summary>
        /// Chooses where to go after a successful save: true pops just this page, false pops back
        /// to the navigation root.
        /// </summary>
        private readonly bool _fromAddButton;

        /// <summary>
        /// Guards against saves running at the same time. It is set false on entry to
        /// OnSaveButtonClicked and set back to true only in its finally block, three seconds after
        /// the attempt ends.
        /// </summary>
        private bool isButtonEnabled = true; // Variable para controlar si el botón está habilitado

        public DireccionDatosPage(string correo, bool fromAddButton = false)
        {
            _userCorreo = correo;
            _userEmail = correo;
            _fromAddButton = fromAddButton;
            // The base address has no trailing slash, so a relative path replaces its last
            // segment. For example, PostAsync with "<segment>/Direcciones/x" resolves to
            // ApiConfig.Url + "/api5/api/<segment>/Direcciones/x", which repeats the same segment
            // once.
            _httpClient = new HttpClient { BaseAddress = new Uri(ApiConfig.Url + "/api5/api/C0017XG3L9B2KQWJZ4VP") };

            // Obtener el token desde Preferences para autorizar las solicitudes
            var authToken = Preferences.Get("AuthToken", string.Empty);
            // The token is read once at construction. An empty token leaves the request without an
            // Authorization header, and a token stored after this point is not picked up by this
            // client.
            if (!string.IsNullOrEmpty(authToken))
            {
                _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authToken);
            }

            // Creates every Entry and Label the later lines touch, so it must run before cityEntry
            // is used just below.
            InitializeComponent();

            // The city comes only from the server lookup started next. That call is not awaited,
            // so the constructor returns before the city arrives, and the field is filled later
            // through LoadClientData.
            cityEntry.IsReadOnly = true;
            BackgroundColor = Color.FromHex("#FFFFDEAD");

            // Llamar a los métodos asíncronos correctamente
            GetCityForUserAsync(_userCorreo);
            emailEntry.IsVisible = false;
        }


        /// <summary>
        /// Wires each TextChanged to UpdateCharacterCount with its limit: alias 20, phone 10,
        /// street 50, neighborhood 30, exterior and interior number 10 each, postal code 5. It
        /// places the locate button beside the street entry, stacks captioned frames in a
        /// ScrollView, and chains Completed so Enter moves focus down the form. On the postal code,
        /// Enter submits.
        /// </summary>
        private void InitializeComponent()
        {
            // Configuración de Entradas
            addressNameEntry = CreateEntry("Nombre De Direccion");
            addressNameCountLabel = CreateCountLabel();

            phoneNumberEntry = CreateEntry("Número de Teléfono", keyboard: Keyboard.Numeric);

            phoneNumberCountLabel = CreateCountLabel();
            streetEntry = CreateEntry("Calle");
            streetCountLabel = CreateCountLabel();
            neighborhoodEntry = CreateEntry("Colonia"); neighborhoodCountLabel = CreateCountLabel();
            cityEntry = CreateEntry("Ciudad");

            exteriorNumberEntry = CreateEntry("Número Exterior");
            exteriorNumberCountLabel = CreateCountLabel();
            interiorNumberEntry = CreateEntry("Número Interior (Opcional)");
            interiorNumberCountLabel = CreateCountLabel();
            postalCodeEntry = CreateEntry("Código Postal");
            postalCodeCountLabel = CreateCountLabel();

            // Asegúrate de estar enlazando correctamente los eventos aquí
            addressNameEntry.TextChanged += (s, e) => UpdateCharacterCount(addressNameEntry, addressNameCountLabel, 20);
            phoneNumberEntry.TextChanged += (s, e) => UpdateCharacterCount(phoneNumberEntry, phoneNumberCountLabel, 10);
            streetEntry.TextChanged += (s, e) => UpdateCharacterCount(streetEntry, streetCountLabel, 50);
            neighborhoodEntry.TextChanged += (s, e) => UpdateCharacterCount(neighborhoodEntry, neighborhoodCountLabel, 30);
            exteriorNumberEntry.TextChanged += (s, e) => UpdateCharacterCount(exteriorNumberEntry, exteriorNumberCountLabel, 10);
            interiorNumberEntry.TextChanged += (s, e) => UpdateCharacterCount(interiorNumberEntry, interiorNumberCountLabel, 10);
            postalCodeEntry.TextChanged += (s, e) => UpdateCharacterCount(postalCodeEntry, postalCodeCountLabel, 5);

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

            addressNameEntry.HandlerChanged += (s, e) =>
            {
            };
            cityEntry.HandlerChanged += (s, e) =>
{
            };
            phoneNumberEntry.HandlerChanged += (s, e) =>
            {
            };
            streetEntry.HandlerChanged += (s, e) =>
            {
            };
            neighborhoodEntry.HandlerChanged += (s, e) =>
            {
            };
            exteriorNumberEntry.HandlerChanged += (s, e) =>
            {
            };
            interiorNumberEntry.HandlerChanged += (s, e) =>
            {
            };
            postalCodeEntry.HandlerChanged += (s, e) =>
            {
            };
            emailEntry.HandlerChanged += (s, e) =>
            {
            };
            Microsoft.Maui.Handlers.PickerHandler.Mapper.AppendToMapping("Borderless", (handler, view) =>
            {
            });



            var locateButton = new Button
            {
                ImageSource = "ubicacion.png",  // Asignamos la imagen a la propiedad correcta
                BackgroundColor = Colors.Transparent,
                WidthRequest = 35,
                HeightRequest = 35,
                Padding = new Thickness(0)
            };
            locateButton.Clicked += OnLocateButtonClicked;

            var streetGrid = new Grid
            {
                ColumnDefinitions =
    {
        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength(50) }
    },
                Margin = new Thickness(0) // Elimina márgenes adicionales
            };

            streetGrid.Add(streetEntry, 0, 0);
            streetGrid.Add(locateButton, 1, 0);

            // Botón Guardar
            var saveButton = new Button
            {
                Text = "Guardar ubicación",
                BackgroundColor = Color.FromHex("#C94141"),
                TextColor = Colors.Black,
                Margin = new Thickness(27, 8),
                CornerRadius = 15,
                Padding = new Thickness(15),
                FontSize = 18,
                BorderColor = Colors.Black, // Color del borde
                FontAttributes = FontAttributes.Bold, // Negrita opcional
                BorderWidth = 2
            };
            saveButton.Clicked += OnSaveButtonClicked;

            // Título
            var titleLabel = new Label
            {
                Text = "Agregar una nueva ubicación",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 10),
                TextColor = Color.FromHex("#3F3F3F")
            };

            // Layout del formulario
            var formLayout = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(5),
                    Spacing = 1,
                    BackgroundColor = Color.FromHex("#FFFFDEAD"),
                    Children =
        {
             titleLabel,
            CreateLabeledFrame("Alias de la Dirección", CreateEntryWithCounter(addressNameEntry, addressNameCountLabel)),
            CreateLabeledFrame("Número de Teléfono", CreateEntryWithCounter(phoneNumberEntry, phoneNumberCountLabel)),
            CreateLabeledFrame("Calle", new StackLayout { Children = { streetGrid } }),
            CreateLabeledFrame("Colonia", CreateEntryWithCounter(neighborhoodEntry, neighborhoodCountLabel)),
            CreateLabeledFrame("Ciudad", cityEntry),
            CreateLabeledFrame("Número Exterior", CreateEntryWithCounter(exteriorNumberEntry, exteriorNumberCountLabel)),
            CreateLabeledFrame("Número Interior (Opcional)", CreateEntryWithCounter(interiorNumberEntry, interiorNumberCountLabel)),
            CreateLabeledFrame("Código Postal", CreateEntryWithCounter(postalCodeEntry, postalCodeCountLabel)),
            saveButton
        }
                }
            };

                Content = formLayout;

                addressNameEntry.Completed += (sender, e) => phoneNumberEntry.Focus();
                phoneNumberEntry.Completed += (sender, e) => streetEntry.Focus();
                streetEntry.Completed += (sender, e) => neighborhoodEntry.Focus();
                neighborhoodEntry.Completed += (sender, e) => exteriorNumberEntry.Focus();
                exteriorNumberEntry.Completed += (sender, e) => interiorNumberEntry.Focus();
                interiorNumberEntry.Completed += (sender, e) => postalCodeEntry.Focus();
                postalCodeEntry.Completed += (sender, e) => OnSaveButtonClicked(sender, e);

            }


            // Crear Label para el contador con altura fija
            private Label CreateCountLabel()
        {
            // Gray text, vertically centred so it lines up with the entry beside it.
            var label = new Label
            {
                TextColor = Colors.Gray,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 8, 0),
                VerticalTextAlignment = TextAlignment.Center,
                LineHeight = 1.1,
              
            };

            // 40 matches the height CreateEntry gives every Entry, so the counter and its entry
            // line up in the row.
            label.HeightRequest = 40;       // Igual al Entry
            label.MinimumHeightRequest = 40; // Evita expansión innecesaria

           
            return label;
        }


        // Crear un StackLayout con entrada y contador alineado correctamente
        private StackLayout CreateEntryWithCounter(Entry entry, Label counter)
        {
            // A horizontal row 38 high. The entry's grid fills the remaining width and the
            // counter's grid takes only what its text needs.
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38
            };

            
            // The Grid wrapper carries the horizontal fill, so the entry stretches while the
            // counter keeps its natural width.
            layout.Children.Add(new Grid
            {
                VerticalOptions = LayoutOptions.Center, 
                                                        
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Children = { entry }
            });

            // Añadir el Label centrado
            layout.Children.Add(new Grid
            {
                VerticalOptions = LayoutOptions.Center,
Children = { counter }
            }); ;

            return layout;
        }

        // Crear el Frame con Label en cima
        private Frame CreateLabeledFrame(string labelText, View content)
        {
            // A white, red-bordered frame with the bold caption stacked above the given content.
            // Every form field goes through it, so changing this changes the look of the whole
            // form.
            var frame = new Frame
            {
                Content = new StackLayout
                {
                    Spacing = 1,
                    Children =
                {
                    new Label
                    {
                        Text = labelText,
                        TextColor = Colors.Black,
                        FontAttributes = FontAttributes.Bold,
                        Margin = new Thickness(5, 0, 0, 2)
                    },
                    content
                }
                },
                BorderColor = Color.FromHex("#C94141"), // Borde rojo
                BackgroundColor = Color.FromHex("#ffffff"),          // Fondo blanco
                CornerRadius = 5,
                Margin = new Thickness(10, 4, 10, 6),
                Padding = new Thickness(5, 2),               // Padding ajustado
                HasShadow = false
            };

            return frame;
        }
        protected override void OnAppearing()
        {
            // The base call runs first, then the fields are cleared every time the page is shown,
            // including on return from another page.
            base.OnAppearing();  // Llama al método base para asegurar que se ejecute el comportamiento por defecto

            // Resetea los campos cada vez que se pasa o regresa a la página
            ResetFields();
        }

        // Método para resetear los campos
        private void ResetFields()
        {
            // City and email are not cleared, so the city from the server lookup persists across
            // visits. When a field held text, clearing it raises TextChanged, which resets its
            // counter to 0/limit.
            addressNameEntry.Text = string.Empty;
            phoneNumberEntry.Text = string.Empty;
            streetEntry.Text = string.Empty;
            neighborhoodEntry.Text = string.Empty;
            exteriorNumberEntry.Text = string.Empty;
            interiorNumberEntry.Text = string.Empty;
            postalCodeEntry.Text = string.Empty;
          
        }
        // Métodos auxiliares
        private Entry CreateEntry(string placeholder, Keyboard? keyboard = null, double fontSize = 16)
        {
            // A null keyboard falls back to Keyboard.Text. Only the phone field passes
            // Keyboard.Numeric.
            var entry = new Entry
            {
                Placeholder = placeholder,
                TextColor = Colors.Black, // Color del texto
                Margin = new Thickness(5, 0), // Margen interno
                Keyboard = keyboard ?? Keyboard.Text,
                BackgroundColor = Colors.White, // Color de fondo
                FontSize = fontSize, // Tamaño del texto
                VerticalOptions = LayoutOptions.Center, // Centrar verticalmente
                HorizontalOptions = LayoutOptions.FillAndExpand // Ocupar todo el ancho
            };

            // 40 is shared with CreateCountLabel so entry and counter rows have equal height.
            entry.HeightRequest = 40;       // Igual al Entry
            entry.MinimumHeightRequest = 40; // Evita expansión innecesaria

            // Replaces the Margin set in the initializer above, leaving a 5-unit left margin and
            // none on the other sides.
            entry.Margin = new Thickness(5, 0, 0, 0);

            return entry;
        }


        private void UpdateCharacterCount(Entry entry, Label countLabel, int maxLength)
        {
            // With limit 10, pasting "12345678901" first shows 11/10. It is then cut to
            // "1234567890", which raises TextChanged again, so the label settles at 10/10. Null
            // text counts as 0.
            countLabel.Text = $"{entry.Text?.Length ?? 0}/{maxLength}";

            // Limitar caracteres si supera el máximo
            if (entry.Text != null && entry.Text.Length > maxLength)
            {
                entry.Text = entry.Text.Substring(0, maxLength);
            }
        }

        private void LoadClientData()
        {
            // Copies the city cached by GetCityForUserAsync into the read-only entry. It is null
            // if the lookup failed.
            cityEntry.Text = ciudadGuardada;
            // Método para cargar los datos del cliente si se requiere.
        }

        // ---------- Esté método lo hice para que obtenga la ciudad de el correo--------
        private async Task GetCityForUserAsync(string email)
        {
            // Uses its own short-lived HttpClient whose base address ends in a slash, so the
            // relative path is appended rather than replacing a segment. The token is attached
            // even when empty.
            var authToken = Preferences.Get("AuthToken", string.Empty);

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.BaseAddress = new Uri(ApiConfig.Url + "/api5/api/");
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authToken);

                    HttpResponseMessage response = await client.GetAsync($"C0017XG3L9B2KQWJZ4VP/ciudad/{email}");
                    // A non-success status throws here and lands in the single catch below, like
                    // network or JSON errors. The city stays unset, and save validation will later
                    // reject the blank city.
                    response.EnsureSuccessStatusCode();

                    var clienteJson = await response.Content.ReadAsStringAsync();
                    // The body must be a JSON string literal, so a quoted value deserializes to
                    // the text without quotes.
                    ciudadGuardada = JsonConvert.DeserializeObject<string>(clienteJson);

                    // Cargar los datos del cliente en los Entry correspondientes
                    LoadClientData();
                }
                catch (Exception)
                {
                    await DisplayAlert("Error", "No se pudo obtener la ciudad.", "OK");
                }
            }
        }

        private async void OnLocateButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Obtener la ubicación actual del usuario
                var location = await Geolocation.GetLastKnownLocationAsync();

                // GetLastKnownLocationAsync returns a cached fix and can give null when none
                // exists. That case only shows an alert.
                if (location != null)
                {
                    // Usar geocodificación inversa para obtener la calle, colonia y otros datos
                    var placemarks = await Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude);
                    // Only the first placemark from reverse geocoding is used, and an empty result
                    // gives null.
                    var placemark = placemarks.FirstOrDefault();

                    if (placemark != null)
                    {
                        // Verificar si la ciudad está disponible
                        string locality = placemark.Locality ?? string.Empty;

                        // Fields are filled only when the locality equals the first name or
                        // contains one of the other three substrings. Any other locality,
                        // including an empty one, gets the "not available" alert.
                        if (locality == "Cuauhtémoc" || locality.Contains("Parral") || locality.Contains("Juárez") || locality.Contains("Chihuahua"))
                        {
                            // These overwrite whatever the user typed, and the values may be null.
                            // The TextChanged limits still apply, so a postal code longer than 5
                            // characters is cut to 5. The city entry is never touched here.
                            streetEntry.Text = placemark.Thoroughfare;
                            neighborhoodEntry.Text = placemark.SubLocality;
                            exteriorNumberEntry.Text = placemark.SubThoroughfare;
                            postalCodeEntry.Text = placemark.PostalCode;
                        }
                        else
                        {
                            await DisplayAlert("Ciudad no disponible",
                                "Una disculpa la ciudad no está disponible por el momento.", "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Error", "No se pudo obtener la dirección.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "No se pudo obtener la ubicación actual.", "OK");
                }
            }
            catch (Exception ex)
            {
                // Any exception from geolocation or geocoding ends up here, and its message is
                // shown to the user.
                await DisplayAlert("Error", $"Error al obtener la ubicación: {ex.Message}", "OK");
            }
        }


        // Código de el boton de guardar
        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            // A second tap, or the postal code's Enter, while a save is still running or in its
            // cooldown is ignored.
            if (!isButtonEnabled)
                return; // Si el botón está deshabilitado, no hacer nada

            isButtonEnabled = false; // Deshabilita el botón

            try
            {
                // Validación del nombre de la dirección
                if (string.IsNullOrWhiteSpace(addressNameEntry.Text))
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Nombre de la Dirección.", "OK");
                    return;
                }

                // Validación de número de teléfono
                if (string.IsNullOrWhiteSpace(phoneNumberEntry.Text) || phoneNumberEntry.Text.Length != 10)
                {
                    // Length is checked but the content is not. The numeric keyboard only suggests
                    // digits.
                    await DisplayAlert("Error", "Por favor, rellena el campo Número de Teléfono con 10 dígitos.", "OK");
                    return;}

                // Aqui hacer y valida con un apit el numero entero para que 
                // se verifique que la lada es valida
                // ***********************
                // este es para buscar la lada
                // *******************************
                try
                {
                    // The prefix list is fetched from the server on every save attempt, before the
                    // remaining field checks. A non-success status or any exception aborts the
                    // save.
                    var url = new Uri(ApiConfig.Url + "/api5/api/C0017XG3L9B2KQWJZ4VP/Ladas");
                    using (var client = new HttpClient { BaseAddress = url })
                    {
                        var token = Preferences.Get("AuthToken", string.Empty);
                        if (!string.IsNullOrEmpty(token))
                        {
                            client.DefaultRequestHeaders.Authorization =
                                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                        }

                        var response = await client.GetAsync("");

                        if (!response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Error", "No se pudo obtener la lista de ladas.", "OK");
                            return;
                        }

                        var jsonString = await response.Content.ReadAsStringAsync();
                        var ladasList = JsonConvert.DeserializeObject<List<Ladas>>(jsonString);

                        // Verificar si el número ingresado inicia con alguna lada válida
                        bool ladaValida = ladasList.Any(l => phoneNumberEntry.Text.StartsWith(l.Lada.ToString()));

                        // Passes when any entry's Lada text is a prefix of the number. For
                        // example, a Lada of 55 accepts "5512345678".
                        if (!ladaValida)
                        {
                            await DisplayAlert("Error", "Número inválido.", "OK");
                            return;
                        }

                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", "Ocurrió un problema: " + ex.Message, "OK");
                    return;
                }



                // Validación de campos
                // Continuar con las validaciones restantes
                if (string.IsNullOrWhiteSpace(streetEntry.Text))
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Calle.", "OK");
                    return;
                }
                if (string.IsNullOrWhiteSpace(neighborhoodEntry.Text))
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Colonia.", "OK");
                    return;
                }
                // The city can only come from the server lookup, so if that lookup failed, no save
                // can get past this check.
                if (string.IsNullOrWhiteSpace(cityEntry.Text))
                {
                    await DisplayAlert("Error", "Por favor, selecciona una Ciudad.", "OK");
                    return;
                }
                if (string.IsNullOrWhiteSpace(exteriorNumberEntry.Text))
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Número Exterior.", "OK");
                    return;
                }
                if (string.IsNullOrWhiteSpace(postalCodeEntry.Text))
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Código Postal.", "OK");
                    return;
                }

                // Crear el objeto de dirección
                var direccion = new Direcciones
                {
                    NombreDireccion = addressNameEntry.Text,
                    Celular = phoneNumberEntry.Text,
                    Calle = streetEntry.Text,
                    Colonia = neighborhoodEntry.Text,
                    NumeroExterior = exteriorNumberEntry.Text,
                    NumeroInterior = interiorNumberEntry.Text,
                    CodigoPostal = postalCodeEntry.Text,
                    Ciudad = cityEntry.Text,
                    Correo = _userCorreo
                };

                // Convertir el objeto a JSON
                var direccionJson = JsonConvert.SerializeObject(direccion);

                // Crear el StringContent para el cuerpo de la solicitud HTTP
                var content = new StringContent(direccionJson, System.Text.Encoding.UTF8, "application/json");

                // Hacer la solicitud POST
                try
                {
                    // The email goes both in the path and in the Correo property of the body. The
                    // URL resolves against _httpClient's base address as described for that field.
                    var response = await _httpClient.PostAsync($"C0017XG3L9B2KQWJZ4VP/Direcciones/{_userCorreo}", content);
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Éxito", "Datos guardados correctamente.", "OK");

                        // Si la página se abrió desde el AddButton, hacer un PopAsync
                        if (_fromAddButton)
                        {
                            // Opened from the add button: return only to the page that opened this
                            // one.
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            // Otherwise the navigation stack is unwound to its root.
                            await Navigation.PopToRootAsync();
                        }
                    }
                    else
                    {
                        await DisplayAlert("Error", "No se pudieron guardar los datos.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", "Error al guardar los datos.", "OK");
                }
            }
            finally
            {
                // Runs on every exit, including each early validation return. Alerts are awaited
                // before this point, so the three-second wait starts after the user dismisses the
                // alert, and taps during it are ignored.
                await Task.Delay(3000);

                isButtonEnabled = true;
            }
        }

        #region prueba
        // Métodos para manejar los eventos de texto
        private void addressNameEntry_TextChanged(object s, TextChangedEventArgs e)
        {
            // These handlers use the same limits and focus order as the lambdas wired in
            // InitializeComponent.
            UpdateCharacterCount(addressNameEntry, addressNameCountLabel, 20);
        }

        

        

        private void phoneNumberEntry_TextChanged(object s, TextChangedEventArgs e)
        {
            UpdateCharacterCount(phoneNumberEntry, phoneNumberCountLabel, 10);
        }

        private void streetEntry_TextChanged(object s, TextChangedEventArgs e)
        {
            UpdateCharacterCount(streetEntry, streetCountLabel, 50);
        }

        private void neighborhoodEntry_TextChanged(object s, TextChangedEventArgs e)
        {
            UpdateCharacterCount(neighborhoodEntry, neighborhoodCountLabel, 30);
        }

        private void exteriorNumberEntry_TextChanged(object s, TextChangedEventArgs e)
        {
            UpdateCharacterCount(exteriorNumberEntry, exteriorNumberCountLabel, 10);
        }

        private void interiorNumberEntry_TextChanged(object s, TextChangedEventArgs e)
        {
            UpdateCharacterCount(interiorNumberEntry, interiorNumberCountLabel, 10);
        }

        private void postalCodeEntry_TextChanged(object s, TextChangedEventArgs e)
        {
            UpdateCharacterCount(postalCodeEntry, postalCodeCountLabel, 5);
        }

        // Métodos para manejar el evento Completed
        private void addressNameEntry_Completed(object sender, EventArgs e)
        {
            phoneNumberEntry.Focus();
        }

       






        private void phoneNumberEntry_Completed(object sender, EventArgs e)
        {
            streetEntry.Focus();
        }

        private void streetEntry_Completed(object sender, EventArgs e)
        {
            neighborhoodEntry.Focus();
        }

        private void neighborhoodEntry_Completed(object sender, EventArgs e)
        {
            exteriorNumberEntry.Focus();
        }

        private void exteriorNumberEntry_Completed(object sender, EventArgs e)
        {
            interiorNumberEntry.Focus();
        }

        private void interiorNumberEntry_Completed(object sender, EventArgs e)
        {
            postalCodeEntry.Focus();
        }

        private void postalCodeEntry_Completed(object sender, EventArgs e)
        {
            // Goes through the same isButtonEnabled guard as the save button.
            OnSaveButtonClicked(sender, e);
        }
        #endregion
    }
    }
