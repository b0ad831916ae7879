/*
 * Builds an edit form for one saved address, fills it from the existing record and sends the
 * edited version back to the server with an HTTP PUT. The constructor prepares an authenticated
 * HttpClient, builds the controls, then copies the stored values in. Each counted field keeps a
 * live character counter that also cuts the text to its limit. A location button can overwrite
 * several fields from reverse geocoding. Saving checks the required fields, checks the phone
 * prefix against a list fetched from the server, and only then submits, while a flag plus a
 * three-second delay blocks overlapping saves.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

namespace MauiApp1.Views
{
    public class DireccionEditPage : ContentPage
    {
        /// <summary>
        /// Created in InitializeComponent, not in field initializers, so they are null until the
        /// constructor calls it.
        /// </summary>
        private Entry addressNameEntry, phoneNumberEntry, streetEntry, neighborhoodEntry, exteriorNumberEntry, interiorNumberEntry,postalCodeEntry, cityEntry, emailEntry;
        /// <summary>
        /// Each label shows "current/limit" for the entry of the same name; the city and email
        /// entries have no counter.
        /// </summary>
        private Label addressNameCountLabel, phoneNumberCountLabel, streetCountLabel, neighborhoodCountLabel, exteriorNumberCountLabel, interiorNumberCountLabel, postalCodeCountLabel;
        /// <summary>
        /// Used for the final PUT; the phone-prefix lookup in OnSaveButtonClicked builds its own
        /// short-lived client instead.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly string _userCorreo;
        /// <summary>
        /// Supplies the initial field values plus the Id and Predeterminado values that the update
        /// carries over unchanged.
        /// </summary>
        private readonly Direccion _direccionExistente;
        /// <summary>
        /// Guards OnSaveButtonClicked against re-entry; it is cleared at the start of a save and
        /// set again only in that method's finally block.
        /// </summary>
        private bool isButtonEnabled = true;

        public DireccionEditPage(string correo, Direccion direccionExistente)
        {
            _userCorreo = correo;
            _direccionExistente = direccionExistente;
            _httpClient = new HttpClient
            {
                BaseAddress = new Uri(ApiConfig.Url + "/api5/api/YOUR_API_KEY")
            };
            // The bearer header is attached only when a token is stored; with an empty token,
            // requests go out without an Authorization header.
            var token = Preferences.Get("AuthToken", string.Empty);
            if (!string.IsNullOrEmpty(token))
            {
                _httpClient.DefaultRequestHeaders.Authorization
                    = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            // Must run before LoadExistingAddressData, because that method writes to the entries
            // this call creates.
            InitializeComponent();
            // The city can't be typed, so its value comes only from the existing record; the
            // location button does not change it either.
            cityEntry.IsReadOnly = true;
            BackgroundColor = Color.FromHex("#FFFFDEAD");
            // The TextChanged handlers are already attached, so each assignment here updates its
            // counter and trims overlong stored text. For example, a 12-character phone shows
            // "12/10", is cut to 10 characters, and the second TextChanged then shows "10/10".
            LoadExistingAddressData();
            emailEntry.IsVisible = false;
        }

        private void LoadExistingAddressData()
        {
            addressNameEntry.Text = _direccionExistente.NombreDireccion;
            phoneNumberEntry.Text = _direccionExistente.Celular;
            streetEntry.Text = _direccionExistente.Calle;
            neighborhoodEntry.Text = _direccionExistente.Colonia;
            exteriorNumberEntry.Text = _direccionExistente.NumeroExterior;
            interiorNumberEntry.Text = _direccionExistente.NumeroInterior;
            postalCodeEntry.Text = _direccionExistente.CodigoPostal;
            cityEntry.Text = _direccionExistente.Ciudad;
            emailEntry.Text = _direccionExistente.Correo;
        }

        /// <summary>
        /// Creates every control and sets character limits: 20 for the alias, 10 for phone,
        /// exterior and interior numbers, 50 for street, 30 for neighborhood and 5 for postal code.
        /// It puts the street entry in a grid beside the location button and wraps each field in a
        /// labeled frame inside a scroll view. Completed events are chained so Return moves focus
        /// down the form. Completed on the postal code calls OnSaveButtonClicked directly, so it
        /// passes through the same re-entry guard as the button.
        /// </summary>
        private void InitializeComponent()
        {
            // Inicializar las entradas
            addressNameEntry = CreateEntry("Nombre De Direccion");
            addressNameCountLabel = CreateCountLabel();

            phoneNumberEntry = CreateEntry("Número de Teléfono", Keyboard.Numeric);
            phoneNumberCountLabel = CreateCountLabel();

            streetEntry = CreateEntry("Calle");
            streetCountLabel = CreateCountLabel();

            neighborhoodEntry = CreateEntry("Colonia");
            neighborhoodCountLabel = CreateCountLabel();

            cityEntry = CreateEntry("Ciudad");

            exteriorNumberEntry = CreateEntry("Número Exterior");
            exteriorNumberCountLabel = CreateCountLabel();

            interiorNumberEntry = CreateEntry("Número Interior (Opcional)");
            interiorNumberCountLabel = CreateCountLabel();

            postalCodeEntry = CreateEntry("Código Postal");
            postalCodeCountLabel = CreateCountLabel();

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
                BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex("#ffffff")
            };

            addressNameEntry.HandlerChanged += (s, e) => { };
            cityEntry.HandlerChanged += (s, e) => { };
            phoneNumberEntry.HandlerChanged += (s, e) => { };
            streetEntry.HandlerChanged += (s, e) => { };
            neighborhoodEntry.HandlerChanged += (s, e) => { };
            exteriorNumberEntry.HandlerChanged += (s, e) => { };
            interiorNumberEntry.HandlerChanged += (s, e) => { };
            postalCodeEntry.HandlerChanged += (s, e) => { };
            emailEntry.HandlerChanged += (s, e) => { };

            Microsoft.Maui.Handlers.PickerHandler.Mapper.AppendToMapping(
            "Borderless",
            (handler, view) =>
            {
            });

            // Crear botones
            var locationButton = new Button
            {
                ImageSource = "ubicacion.png",
                BackgroundColor = Colors.Transparent,
                WidthRequest = 35,
                HeightRequest = 35,
                Padding = new Thickness(0),
            };

            locationButton.Clicked += OnLocateButtonClicked;

            Grid streetLayout = new Grid()
            {
                ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(50) }
            },
                Margin = new Thickness(0),
            };

            streetLayout.Add(streetEntry, 0, 0);
            streetLayout.Add(locationButton, 1, 0);

            var saveButton = new Button
            {
                Text = "Guardar ubicación",
                BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex("#C94141"),
                TextColor = Colors.Black,
                Margin = new Thickness(27, 8),
                CornerRadius = 15,
                Padding = new Thickness(15),
                FontSize = 18,
                BorderColor = Colors.Black,
                FontAttributes = FontAttributes.Bold ,
                BorderWidth = 2,
            };

            saveButton.Clicked += OnSaveButtonClicked;

            var titleLabel = new Label
            {
                Text = "Editar ubicación",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 10),
                TextColor = Colors.Black
            };

            var scrollView = new ScrollView();
            var stackLayout = new StackLayout
            {
                Padding = new Thickness(5),
                Spacing = 1,
                Children =
                {
                            titleLabel,
                            CreateLabeledFrame("Alias de la Dirección", CreateEntryWithCounter(addressNameEntry, addressNameCountLabel)),
                            CreateLabeledFrame("Número de Teléfono", CreateEntryWithCounter(phoneNumberEntry, phoneNumberCountLabel)),
                            CreateLabeledFrame("Calle", new StackLayout { Children = { streetLayout } }),
                            CreateLabeledFrame("Colonia", CreateEntryWithCounter(neighborhoodEntry, neighborhoodCountLabel)),
                            CreateLabeledFrame("Ciudad", cityEntry),
                            CreateLabeledFrame("Número Exterior", CreateEntryWithCounter(exteriorNumberEntry, exteriorNumberCountLabel)),
                            CreateLabeledFrame("Número Interior (Opcional)", CreateEntryWithCounter(interiorNumberEntry, interiorNumberCountLabel)),
                            CreateLabeledFrame("Código Postal", CreateEntryWithCounter(postalCodeEntry, postalCodeCountLabel)),
                            saveButton
                        },
                        BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex("#FFFFDEAD")
                    };

            scrollView.Content = stackLayout;
            this.Content = scrollView;

            // Configurar Return Types para navegación
            addressNameEntry.Completed += (sender, e) => phoneNumberEntry.Focus();
            phoneNumberEntry.Completed += (sender, e) => streetEntry.Focus();
            streetEntry.Completed += (sender, e) => neighborhoodEntry.Focus();
            neighborhoodEntry.Completed += (sender, e) => exteriorNumberEntry.Focus();
            exteriorNumberEntry.Completed += (sender, e) => interiorNumberEntry.Focus();
            interiorNumberEntry.Completed += (sender, e) => postalCodeEntry.Focus();
            postalCodeEntry.Completed += (sender, e) => OnSaveButtonClicked(sender, e);
        }
        private Label CreateCountLabel()
        {
            return new Label
            {
                TextColor = Colors.Gray,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 8, 0),
                VerticalTextAlignment = TextAlignment.Center,
                LineHeight = 1.1,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
            };
        }

        /// <summary>
        /// Places the entry in a grid that expands horizontally, with the counter in a second grid
        /// after it on the same row.
        /// </summary>
        private StackLayout CreateEntryWithCounter(Entry entry, Label counter)
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38,
                Children =
                {
                    new Grid { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { entry } },
                    new Grid { VerticalOptions = LayoutOptions.Center, Children = { counter } },
                }
            };

            return layout;
        }

        /// <summary>
        /// Wraps a field in a bordered white card with a bold caption above it; content can be a
        /// single entry or a layout holding an entry and its counter.
        /// </summary>
        private Frame CreateLabeledFrame(string labelText, View content)
        {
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
                    FontAttributes = FontAttributes.Bold ,
                    Margin = new Thickness(5, 0, 0, 2)
                },
                content
            }
                },
                BorderColor = Microsoft.Maui.Graphics.Color.FromHex("#C94141"),
                BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex("#ffffff"),
                CornerRadius = 5,
                Margin = new Thickness(10, 4, 10, 6),
                Padding = new Thickness(5, 2),
                HasShadow = false,
            };
            return frame;
        }

        /// <summary>
        /// A null keyboard falls back to Keyboard.Text, so callers pass one only for special input
        /// such as the phone number.
        /// </summary>
        private Entry CreateEntry(string placeholder, Keyboard keyboard = null, double fontSize = 16)
        {

            return new Entry
            {
                Placeholder = placeholder,
                TextColor = Colors.Black,
                Keyboard = keyboard ?? Keyboard.Text,
                BackgroundColor = Colors.White,
                FontSize = fontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                Margin = new Thickness(5, 0, 0, 0),
            };
        }

        private void UpdateCharacterCount(Entry entry, Label countLabel, int maxLength)
        {
            // A null Text counts as 0, so a cleared entry or a null geocoding value shows
            // "0/limit".
            countLabel.Text = $"{entry.Text?.Length ?? 0}/{maxLength}";
            // The null-conditional comparison is false when Text is null, so Substring is reached
            // only with a non-null string longer than the limit.
            if (entry.Text?.Length > maxLength)
            {
                // Assigning Text raises TextChanged again, which recounts the shortened value;
                // that second pass finds the length equal to the limit and stops.
                entry.Text = entry.Text.Substring(0, maxLength);
            }
        }

        private async void OnLocateButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Uses the cached last known position rather than requesting a new fix, so it can
                // return null when no position has been recorded, which leads to the alert below.
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    var placemarks = await Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude);

                    // Only the first placemark from reverse geocoding is used; an empty result
                    // leads to the "address could not be obtained" alert.
                    var placemark = placemarks.FirstOrDefault();

                    if (placemark != null)
                    {
                        // A null locality becomes an empty string, so the comparisons below don't
                        // throw and fall through to the unavailable-city alert.
                        string city = placemark.Locality ?? string.Empty;
                        // One name must match exactly, while the others match as case-sensitive
                        // substrings of the locality.
                        if (city == "Cuauhtémoc" || city.Contains("Parral") || city.Contains("Juárez") || city.Contains("Chihuahua")
                          )
                        {
                            // Only street, neighborhood, exterior number and postal code are
                            // overwritten. Placemark parts can be null, which clears the entry,
                            // and a value longer than its limit is trimmed by the TextChanged
                            // handler.
                            streetEntry.Text = placemark.Thoroughfare;
                            neighborhoodEntry.Text = placemark.SubLocality;
                            exteriorNumberEntry.Text = placemark.SubThoroughfare;
                            postalCodeEntry.Text = placemark.PostalCode;
                        }
                        else
                        {
                            await DisplayAlert("Ciudad no disponible", "Una disculpa la ciudad no está disponible por el momento.", "OK");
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
                // Any exception from geolocation or geocoding is shown by its message instead of
                // escaping the async void handler.
                await DisplayAlert("Error", $"Error al obtener la ubicación: {ex.Message}", "OK");
            }
        }
        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            // Taps that arrive while a save is running, or during the three-second delay after it,
            // are ignored.
            if (!isButtonEnabled) return;

            isButtonEnabled = false;

            try
            {
                if (string.IsNullOrWhiteSpace(addressNameEntry.Text))
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Nombre de la Dirección.", "OK");
                    return;
                }

                // Length must equal exactly 10; the counter limit keeps longer text out, and this
                // check rejects shorter input.
                if (string.IsNullOrWhiteSpace(phoneNumberEntry.Text) || phoneNumberEntry.Text.Length != 10)
                {
                    await DisplayAlert("Error", "Por favor, rellena el campo Número de Teléfono con 10 dígitos.", "OK");
                    return;
                }

                try
                {
                    // A separate client is built for the prefix list and disposed after the check;
                    // it repeats the token lookup done in the constructor.
                    using (var client = new HttpClient
                    {
                        BaseAddress = new Uri(ApiConfig.Url + "/api5/api/YOUR_API_KEY/Ladas")
                    })
                    {
                        var token = Preferences.Get("AuthToken", string.Empty);
                        if (!string.IsNullOrEmpty(token))
                        {
                            client.DefaultRequestHeaders.Authorization
                                = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                        }
                        var response = await client.GetAsync("");

                        if (!response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Error", "No se pudo obtener la lista de ladas.", "OK");
                            return;
                        }

                        var responseContent = await response.Content.ReadAsStringAsync();
                        var ladas = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Ladas>>(responseContent);

                        // The phone passes if it starts with the decimal text of any fetched
                        // prefix; for example, prefix 614 accepts "6141234567". An empty list
                        // rejects every number.
                        var telefonoValido = ladas.Any(l => phoneNumberEntry.Text.StartsWith(l.Lada.ToString()));
                        if (!telefonoValido)
                        {
                            await DisplayAlert("Error", "Número inválido.", "OK");
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Network failures, deserialization errors and similar exceptions end the save
                    // here, so no update is sent without a completed prefix check.
                    await DisplayAlert("Error", $"Ocurrió un problema: {ex.Message}", "OK");
                    return;
                }

                // The remaining required fields are checked only after the network check, so a
                // blank street is reported only once the phone has passed. The interior number has
                // no check and may be sent empty or null.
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

                // Id and Predeterminado come from the original record, so the update targets the
                // same address and keeps its default flag. Correo comes from the constructor
                // argument rather than from the hidden entry.
                var direccionActualizada = new MauiApp1.Models.Direcciones
                {
                    Id = _direccionExistente.Id,
                    NombreDireccion = addressNameEntry.Text,
                    Celular = phoneNumberEntry.Text,
                    Calle = streetEntry.Text,
                    Colonia = neighborhoodEntry.Text,
                    NumeroExterior = exteriorNumberEntry.Text,
                    NumeroInterior = interiorNumberEntry.Text,
                    CodigoPostal = postalCodeEntry.Text,
                    Ciudad = cityEntry.Text,
                    Correo = _userCorreo,
                    Predeterminado = _direccionExistente.Predeterminado  // Mantener el valor existente
                };


                var json = Newtonsoft.Json.JsonConvert.SerializeObject(direccionActualizada);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                try
                {
                    // The path is resolved against the client's base address and ends with the
                    // record Id.
                    var response = await _httpClient.PutAsync($"YOUR_API_KEY/Direcciones/{_direccionExistente.Id}", content);

                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Éxito", "Dirección actualizada correctamente.", "OK");
                        // The page closes only on a success status; on failure, the form stays
                        // open with the user's edits.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Error", "No se pudieron actualizar los datos.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", $"Error al actualizar los datos: {ex.Message}", "OK");
                }
            }
            finally
            {
                // Runs on every exit, including the validation returns, so after any attempt the
                // button stays inactive for three seconds after the alert is dismissed.
                await Task.Delay(3000);
                isButtonEnabled = true;
            }
        }
    }
}
