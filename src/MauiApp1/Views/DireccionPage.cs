/*
 * Shows a user's saved addresses as cards fetched from a REST endpoint, and lets the user pick a
 * default address, edit one or add a new one. The constructor builds a fixed shell (an add button
 * above an empty list container) and attaches a bearer token from preferences to the page's
 * HttpClient. Each time the page appears, LoadAddresses fetches the list by email and rebuilds one
 * Frame per address. It wires each card's checkbox to SetPredeterminadaAsync and its edit button
 * to EditAddress. Direccion is the JSON shape read from the API, and DireccionUpdateRequest is the
 * body sent when the default changes.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;

namespace MauiApp1.Views
{
    public class DireccionPage : ContentPage
    {
        /// <summary>
        /// One client per page instance. Its default Authorization header is set once in the
        /// constructor and reused by every GET and PUT this page sends.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Identifies the user. It is the last path segment of the list request and is handed to
        /// both the add page and the edit page.
        /// </summary>
        private readonly string _userEmail;
        /// <summary>
        /// Holds one Frame per address. LoadAddresses clears and refills it, and the checkbox
        /// handler walks its Frame children to find the sibling checkboxes.
        /// </summary>
        private readonly StackLayout _addressListLayout;
        private Button _addAddressButton;
        private string ciudadGuardada;

        public DireccionPage(string userEmail)
        {
            _httpClient = new HttpClient();
            _userEmail = userEmail;
            Title = "Direcciones";
            BackgroundColor = Color.FromHex("#FFFFDEAD");

            // Obtener token y agregarlo al encabezado
            string token = Preferences.Get("AuthToken", string.Empty);
            // The header is only set when a token is stored; with none, requests go out without
            // it. The token is read once here, so a token saved later is not seen by this page
            // instance.
            if (!string.IsNullOrEmpty(token))
            {
                _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }

            _addAddressButton = new Button
            {
                Text = "Agregar nueva Dirección",
                TextColor = Colors.Black,
                BackgroundColor = Colors.White,
                FontSize = 16,
                CornerRadius = 8,
                Padding = new Thickness(12, 8),
                ImageSource = "agregardireccion.png",
                HeightRequest = 40,
                WidthRequest = 300,
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 5)
            };

            // Opens the add form. When that page is popped, OnAppearing runs again and reloads the
            // list, so a new address shows up without extra code here.
            _addAddressButton.Clicked += async (sender, args) =>
            {
                await Navigation.PushAsync(new DireccionDatosPage(_userEmail, true));
            };

            _addressListLayout = new StackLayout
            {
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // The ScrollView lets the list grow past the screen height, and the Grid centers the
            // fixed-width add button above the cards.
            var scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(20),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Grid
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            Children = { _addAddressButton }
                        },
                        _addressListLayout
                    }
                }
            };

            Content = scrollView;
        }

        /// <summary>
        /// Runs on first display and again whenever the page comes back to the top of the stack, so
        /// changes made on pushed pages appear. The override must be async void; LoadAddresses
        /// catches its own exceptions.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await LoadAddresses();
        }

        // Carga y muestra las direcciones desde la API
        private async Task LoadAddresses()
        {
            try
            {
                var response = await _httpClient.GetAsync($"{ApiConfig.Url}/api5/api/API_KEY_PLACEHOLDER/Direcciones/{_userEmail}");
                // The old cards are cleared only after the request returns, so they stay visible
                // while waiting. They are also removed on any non-success status, which leaves the
                // list empty.
                _addressListLayout.Children.Clear();

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    // Case-insensitive matching lets camelCase JSON keys such as nombreDireccion
                    // fill the PascalCase properties of Direccion.
                    var addresses = JsonSerializer.Deserialize<List<Direccion>>(jsonResponse, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    // A JSON null body and an empty array both lead to the no-addresses alert, and
                    // that alert repeats on every appearance while the list stays empty.
                    if (addresses != null && addresses.Count > 0)
                    {
                        foreach (var address in addresses)
                        {
                            // IsChecked is set in the initializer before the CheckedChanged
                            // handler is attached, so building the list shows the stored default
                            // without sending a PUT.
                            var checkBox = new CheckBox
                            {
                                IsChecked = address.Predeterminado,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.End,
                                HeightRequest = 20,
                                WidthRequest = 20
                            };

                            checkBox.CheckedChanged += async (s, e) =>
                            {
                                // Only a change to checked does anything. Unchecking, including
                                // the programmatic unchecks below, is ignored, so clearing the
                                // siblings causes no recursion and no extra requests.
                                if (e.Value)
                                {
                                    // Uncheck all other checkboxes
                                    foreach (var child in _addressListLayout.Children.OfType<Frame>())
                                    {
                                        // Relies on the card shape built below: a Frame whose
                                        // StackLayout has the title Grid as its first child, with
                                        // the checkbox inside that Grid. Reordering the card's
                                        // children stops the other boxes from being cleared.
                                        var grid = (child.Content as StackLayout)?.Children.FirstOrDefault() as Grid;
                                        var otherCheckBox = grid?.Children.OfType<CheckBox>().FirstOrDefault();
                                        if (otherCheckBox != null && otherCheckBox != checkBox)
                                        {
                                            otherCheckBox.IsChecked = false;
                                        }
                                    }

                                    // Update predetermined address in database
                                    try
                                    {
                                        // The lambda captures this iteration's address, so each
                                        // checkbox updates its own address. A non-success status
                                        // is reported inside SetPredeterminadaAsync; only thrown
                                        // exceptions, such as network errors, reach this catch.
                                        await SetPredeterminadaAsync(address.Id, address.Correo, address.Ciudad);
                                    }
                                    catch (Exception)
                                    {
                                        await DisplayAlert("Error", "No se pudo establecer la dirección predeterminada", "OK");
                                    }
                                }
                            };

                            var grid = new Grid
                            {
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = GridLength.Star },
                                    new ColumnDefinition { Width = GridLength.Auto }
                                },
                                Children =
                                {
                                    new Label
                                    {
                                        Text = address.NombreDireccion,
                                        FontSize = 16,
                                        FontAttributes = FontAttributes.Bold,
                                        TextColor = Colors.Black,
                                        VerticalOptions = LayoutOptions.Center
                                    },
                                    checkBox
                                }
                            };

                            // The label stays in column 0 by default. That column is Star, so the
                            // name takes the remaining width while the checkbox sits in the
                            // Auto-sized right column.
                            Grid.SetColumn(checkBox, 1);

                            var detailsStack = new StackLayout
                            {
                                Orientation = StackOrientation.Vertical,
                                Spacing = 5,
                                Children =
                                {
                                    new Label { Text = $"📌 {address.Calle}, {address.Colonia}", TextColor = Colors.Black, FontSize = 16 },
                                    new Label { Text = $"🏙️ {address.Ciudad}", TextColor = Colors.Black, FontSize = 16 },
                                    new Label { Text = $"📱 {address.Celular}", TextColor = Colors.Black, FontSize = 16 }
                                }
                            };

                            var editButton = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.End,
                                Spacing = 10,
                                Children =
                                {
                                    new Button
                                    {
                                        // The command captures this iteration's address object and
                                        // passes it whole to the edit page.
                                        Text = "✏️ Editar",
                                        BackgroundColor = Colors.Orange,
                                        TextColor = Colors.Black,
                                        WidthRequest = 100,
                                        HeightRequest = 35,
                                        CornerRadius = 5,
                                        Command = new Command(async () => await EditAddress(address))
                                    }
                                }
                            };

                            var frame = new Frame
                            {
                                Content = new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    Spacing = 5,
                                    VerticalOptions = LayoutOptions.Center,
                                    Children =
                                    {
                                        grid,
                                        detailsStack,
                                        editButton
                                    }
                                },
                                BackgroundColor = Colors.White,
                                CornerRadius = 10,
                                Padding = new Thickness(15),
                                Margin = new Thickness(10, 5),
                                HasShadow = true,
                                BorderColor = Colors.LightGray
                            };

                            // Cards are added in the order the API returns them.
                            _addressListLayout.Children.Add(frame);
                        }
                    }
                    else
                    {
                        await DisplayAlert("No hay direcciones", "No se encontraron direcciones para este correo.", "OK");
                    }
                }
                else if (response.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    await DisplayAlert("Error", "No se pudieron cargar las direcciones.", "OK");
                }
            }
            catch (Exception ex)
            {
                // If deserialization throws, the list has already been cleared and stays empty. If
                // the request itself throws, the previous cards remain.
                await DisplayAlert("Error", $"Ocurrió un problema: {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Sends the chosen address's Id, email and city as JSON in a PUT. A failing status is
        /// shown as an alert here. Exceptions propagate to the checkbox handler, which shows the
        /// same message.
        /// </summary>
        private async Task SetPredeterminadaAsync(int direccionId, string correo, string ciudad)
        {
            var request = new DireccionUpdateRequest
            {
                Id = direccionId,
                Correo = correo,
                Ciudad = ciudad
            };

            // JsonSerializer with default options writes the property names as declared, so the
            // body keys are Id, Correo and Ciudad.
            var content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");
            var response = await _httpClient.PutAsync(ApiConfig.Url + "/api5/api/API_KEY_PLACEHOLDER/Direcciones/Predeterminada", content);

            if (!response.IsSuccessStatusCode)
            {
                await DisplayAlert("Error", "No se pudo establecer la dirección predeterminada", "OK");
            }
        }

        // Edita direccion
        private async Task EditAddress(Direccion address)
        {
            // Passes the deserialized address as is. The list is reloaded when this page appears
            // again after the edit page is popped.
            await Navigation.PushAsync(new DireccionEditPage(_userEmail, address));
        }

        private async void OnAddAddressClicked(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new DireccionDatosPage(_userEmail, true));
        }
    }

    /// <summary>
    /// Mirrors each item of the list response. Fields not shown on the card, such as CodigoPostal
    /// and the exterior and interior numbers, still travel to the edit page with the object.
    /// </summary>
    public class Direccion
    {
        public int Id { get; set; }
        public string Correo { get; set; }
        public string NombreDireccion { get; set; }
        public string Celular { get; set; }
        public string Calle { get; set; }
        public string Colonia { get; set; }
        public string NumeroExterior { get; set; }
        public string NumeroInterior { get; set; }
        public string CodigoPostal { get; set; }
        public string Ciudad { get; set; }
        /// <summary>
        /// Sets the initial state of the card's checkbox.
        /// </summary>
        public bool Predeterminado { get; set; }
    }

    /// <summary>
    /// Body of the PUT that marks an address as the default; only these three fields are sent.
    /// </summary>
    public class DireccionUpdateRequest
    {
        public int Id { get; set; }
        public string Correo { get; set; }
        public string Ciudad { get; set; }
    }
}
