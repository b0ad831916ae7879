/*
 * Builds the order checkout screen in code and sends the order for the current customer. The
 * constructor copies the cart once into `CartItems`, lays out the product cards, the total, the
 * payment, date and address pickers and the confirmation checkbox, and then shows the total. Each
 * time the page appears, `OnAppearing` loads the customer's saved addresses into the address
 * picker. When the confirm button is tapped, `OnPagarButton_Clicked` validates the form and calls
 * `CreateOrden`, which looks up a time zone for the chosen city. It then checks that city's demand
 * flag and posts the order. The address picker, the address labels and `_direccionesList` are
 * shared state between loading, selection and order creation.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;
using MauiApp1.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace MauiApp1.Views
{
    /// <summary>
    /// The fields hold the controls that later methods read or rewrite, so they are kept past
    /// construction.
    /// </summary>
    public class PagoPage : ContentPage
    {
        private Picker _paymentMethodPicker;
        private Button _pagarButton;
        private CheckBox _confirmProductsCheckBox;
        private Label _emptyCartLabel;
        private StackLayout _productsLayout;
        private Label _totalPriceLabel;
        private Label _advertenciaLabel;
        private Label _callReminderLabel;
        private Frame _addressFrame;
        private Label _calleLabel;
        private Label _coloniaLabel;
        private Label _numeroExteriorLabel;
        private Label _numeroInteriorLabel;
        private Label _celularLabel;
        private Label _ciudadLabel;
        private Label _codigoPostalLabel;
        private DatePicker _datePicker;
        private Picker _addressPicker;
        /// <summary>
        /// The customer's email. It is used as the path segment of the address lookup and as the
        /// order's `Correo`.
        /// </summary>
        private string _clienteCorreo;
        /// <summary>
        /// The addresses from the last successful load, sorted default-first. The picker's
        /// `ItemsSource` points at this same list.
        /// </summary>
        private List<Direcciones> _direccionesList;
        /// <summary>
        /// Guards the confirm handler against running twice at once. It is cleared when a tap
        /// starts and set again two seconds after that tap's work ends.
        /// </summary>
        private bool isPagarButtonEnabled = true;

        /// <summary>
        /// A snapshot of the cart taken in the constructor. Changes made to `Cart` afterwards do
        /// not reach this page.
        /// </summary>
        public ObservableCollection<CartItem> CartItems { get; private set; }

        /// <summary>
        /// Everything is built in this one pass, and nothing needs the network until the page
        /// appears. `clienteCorreo` must be set, because the address request and the order both
        /// depend on it.
        /// </summary>
        public PagoPage(string clienteCorreo)
        {
            Title = "Pago";
            BackgroundColor = Color.FromHex("#FFFFDEAD");
            _clienteCorreo = clienteCorreo;

            // Each `CartItem.Price` holds a line total, not a unit price. For a product with Price
            // 50 and Quantity 3 the line total is 150, while an item named "Estacionario" takes
            // its `QuantityE` value as the total unchanged. Every later sum relies on this rule.
            CartItems = new ObservableCollection<CartItem>(
                Cart.GetProductsInCart().Select(p => new CartItem
                {
                    Name = p.Name,
                    Quantity = p.Quantity,
                    Price = p.Name == "Estacionario" ? (double)p.QuantityE : (double)(p.Price * p.Quantity)
                })
                .ToList());

            // One card per cart item, each showing the name, quantity and line total formatted
            // with two decimals.
            _productsLayout = new StackLayout { Padding = new Thickness(10), Spacing = 2 };
            foreach (var item in CartItems)
            {
                var itemFrame = new Frame
                {
                    Padding = new Thickness(10),
                    Margin = new Thickness(10, 0),
                    CornerRadius = 10,
                    HasShadow = true,
                    BorderColor = Color.FromHex("#DDDDDD"),
                    BackgroundColor = Color.FromHex("#ffffff"),
                    Content = new StackLayout
                    {
                        Spacing = 1,
                        Children =
                        {
                            new Label
                            {
                                Text = item.Name,
                                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                TextColor = Colors.Black
                            },
                            new Label
                            {
                                Text = $"Cantidad: {item.Quantity}",
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                TextColor = Colors.Black
                            },
                            new Label
                            {
                                Text = $"Total: MXN {item.Price:N2}",
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Colors.DarkGreen
                            }
                        }
                    }
                };
                _productsLayout.Children.Add(itemFrame);
            }

            // The text is filled later by `UpdateTotalPriceLabel`, once all controls exist.
            _totalPriceLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.DarkRed,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 1, 10, 1)
            };

            _advertenciaLabel = new Label
            {
                Text = "Los precios pueden variar.",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Colors.Red,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(1)
            };

            _callReminderLabel = new Label
            {
                Text = "Al confirmar recibirás una llamada de Distribuidora Ejemplo",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Colors.Black,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(1)
            };

            // The button's `Clicked` handler starts the whole validate-and-send sequence.
            _pagarButton = new Button
            {
                Text = "Confirmar Pedido",
                BackgroundColor = Color.FromHex("#2196F3"),
                TextColor = Colors.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                CornerRadius = 20,
                Margin = new Thickness(1),
                Padding = new Thickness(15),
                HorizontalOptions = LayoutOptions.Center,
                BorderColor = Color.FromHex("#1E88E5"),
                FontAttributes = FontAttributes.Bold,
                BorderWidth = 1
            };
            _pagarButton.Clicked += OnPagarButton_Clicked;

            // Hidden at first. The constructor shows it when the snapshot is empty, and the
            // confirm handler shows it again on an empty cart.
            _emptyCartLabel = new Label
            {
                Text = "El carrito de compras está vacío",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Italic,
                TextColor = Colors.Gray,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false
            };

            // Starts at index 0, so a payment method is selected unless the selection is later
            // cleared.
            _paymentMethodPicker = new Picker
            {
                Title = "Selecciona un método de pago",
                Items = { "Efectivo", "Tarjeta de Débito", "Tarjeta de Credito" },
                SelectedIndex = 0,
                TextColor = Colors.Black,
                FontSize = 25,
                BackgroundColor = Device.RuntimePlatform == Device.Android ? Colors.Transparent : Color.FromHex("#ffffff")
            };
            _paymentMethodPicker.HandlerChanged += (s, e) =>
            {
            };

            // The picker stays empty until `LoadDirecciones` assigns its source. Any change of
            // selection rewrites the address labels.
            _addressPicker = new Picker
            {
                Title = "Selecciona una dirección",
                TextColor = Colors.Black,
                FontSize = 25,
                BackgroundColor = Device.RuntimePlatform == Device.Android ? Colors.Transparent : Color.FromHex("#ffffff")
            };
            _addressPicker.SelectedIndexChanged += OnAddressPicker_SelectedIndexChanged;
            _addressPicker.HandlerChanged += (s, e) =>
            {
            };

            // On Android the picker is added bare with a transparent background. On other
            // platforms it sits inside a white, bordered Frame. The date and address sections use
            // the same pattern.
            var paymentMethodStack = new StackLayout
            {
                Spacing = 1,
                Margin = new Thickness(10),
                Children =
                {
                    new Label
                    {
                        Text = "Método de pago al entregar",
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Colors.Black,
                        HorizontalOptions = LayoutOptions.Center
                    },
                    Device.RuntimePlatform == Device.Android
                        ? _paymentMethodPicker
                        : new Frame
                        {
                            BorderColor = Colors.LightGray,
                            CornerRadius = 10,
                            HasShadow = true,
                            BackgroundColor = Colors.White,
                            Padding = new Thickness(15),
                            Content = _paymentMethodPicker
                        }
                }
            };

            var addressStack = new StackLayout
            {
                Spacing = 1,
                Margin = new Thickness(10),
                Children =
                {
                    new Label
                    {
                        Text = "Dirección de entrega",
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Colors.Black,
                        HorizontalOptions = LayoutOptions.Center
                    },
                    Device.RuntimePlatform == Device.Android
                        ? _addressPicker
                        : new Frame
                        {
                            BorderColor = Colors.LightGray,
                            CornerRadius = 10,
                            HasShadow = true,
                            BackgroundColor = Colors.White,
                            Padding = new Thickness(15),
                            Content = _addressPicker
                        }
                }
            };

            _calleLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Colors.Black
            };

            _coloniaLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Colors.Black
            };

            _numeroExteriorLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Colors.Black
            };

            _numeroInteriorLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Colors.Black
            };

            _celularLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Colors.Black
            };

            _ciudadLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Colors.Black
            };

            _codigoPostalLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Colors.Black
            };

            // Groups the seven address labels that `UpdateAddressInfo` overwrites whenever an
            // address is chosen.
            _addressFrame = new Frame
            {
                BackgroundColor = Colors.White,
                CornerRadius = 20,
                Padding = new Thickness(10),
                Content = new StackLayout
                {
                    Spacing = 3,
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                new Label
                                {
                                    Text = "Información de la dirección",
                                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Colors.Black
                                }
                            }
                        },
                        _calleLabel,
                        _coloniaLabel,
                        _numeroExteriorLabel,
                        _numeroInteriorLabel,
                        _celularLabel,
                        _ciudadLabel,
                        _codigoPostalLabel
                    }
                }
            };

            _confirmProductsCheckBox = new CheckBox
            {
                Color = Colors.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            // The text beside the checkbox is also tappable, and a tap flips the checkbox. The
            // confirm handler refuses to continue unless the box is checked.
            var confirmCheckBoxWithText = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    _confirmProductsCheckBox,
                    new Label
                    {
                        Text = "   Los datos son correctos",
                        FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                        FontAutoScalingEnabled = false,
                        TextColor = Colors.Green,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.NoWrap,
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = new Command(() =>
                                {
                                    _confirmProductsCheckBox.IsChecked = !_confirmProductsCheckBox.IsChecked;
                                })
                            }
                        }
                    }
                }
            };

            DatePickerHandler.Mapper.AppendToMapping("Borderless", (handler, view) =>
            {
            });

            // Delivery can be chosen from today up to five days ahead and is shown as
            // day-month-year.
            _datePicker = new DatePicker
            {
                Format = "dd-MM-yyyy",
                MinimumDate = DateTime.Now,
                MaximumDate = DateTime.Now.AddDays(5),
                TextColor = Colors.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 25,
                Date = DateTime.UtcNow,
                BackgroundColor = Device.RuntimePlatform == Device.Android ? Colors.Transparent : Color.FromHex("#ffffff")
            };

            var deliveryDateStack = new StackLayout
            {
                Spacing = 1,
                Margin = new Thickness(10),
                Children =
                {
                    new Label
                    {
                        Text = "Fecha de entrega",
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Colors.Black,
                        HorizontalOptions = LayoutOptions.Center
                    },
                    Device.RuntimePlatform == Device.Android
                        ? _datePicker
                        : new Frame
                        {
                            BorderColor = Colors.LightGray,
                            CornerRadius = 10,
                            HasShadow = true,
                            BackgroundColor = Colors.White,
                            Padding = new Thickness(15),
                            Content = _datePicker
                        }
                }
            };

            // The fields appear top to bottom in this order inside a scroll view, so a long cart
            // does not push the button off screen.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Spacing = 3,
                    Padding = new Thickness(20),
                    Children =
                    {
                        _productsLayout,
                        _totalPriceLabel,
                        paymentMethodStack,
                        deliveryDateStack,
                        addressStack,
                        _addressFrame,
                        confirmCheckBoxWithText,
                        _pagarButton,
                        _callReminderLabel,
                        _emptyCartLabel
                    }
                }
            };

            // Example: line totals of 150 and 400 give "Total a pagar: MXN 550.00". The separators
            // depend on the current culture.
            UpdateTotalPriceLabel();
            _emptyCartLabel.IsVisible = CartItems.Count == 0;
        }

        /// <summary>
        /// Runs on every appearance, so addresses are reloaded after returning from the
        /// address-creation page. Errors are handled inside `LoadDirecciones`, so nothing escapes
        /// this async void override.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await LoadDirecciones();
        }

        /// <summary>
        /// Fetches the customer's addresses and fills the picker, with the default address first
        /// and selected. A non-success status is treated as "no saved addresses" and sends the user
        /// to create one. Any exception, whether network or JSON, ends in an error alert and leaves
        /// the picker unchanged.
        /// </summary>
        private async Task LoadDirecciones()
        {
            try
            {
                // Falls back to an empty string when no token is stored, and that empty value is
                // still sent as the bearer credential.
                string token = Preferences.Get("AuthToken", string.Empty);

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(ApiConfig.Url + "/api5/api/");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    // The relative path is resolved against the base address set just above.
                    HttpResponseMessage response = await client.GetAsync("C0017XG3L9B2KQWJZ4VP/Direcciones/" + _clienteCorreo);

                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        // Deserialized with Newtonsoft.Json into the shared list. An empty body or
                        // the JSON literal null gives null, which the next check handles.
                        _direccionesList = JsonConvert.DeserializeObject<List<Direcciones>>(jsonResponse);

                        if (_direccionesList == null || !_direccionesList.Any())
                        {
                            await DisplayAlert("Advertencia", "No se encontraron direcciones para este usuario.", "OK");
                            return;
                        }

                        // Descending on a bool places `Predeterminado == true` first, and names
                        // then sort ascending within each group.
                        _direccionesList = _direccionesList
                            .OrderByDescending(d => d.Predeterminado)
                            .ThenBy(d => d.NombreDireccion)
                            .ToList();

                        _addressPicker.ItemsSource = _direccionesList;
                        _addressPicker.ItemDisplayBinding = new Binding("NombreDireccion");

                        // After the sort, a default address, if present, is element 0. The search
                        // still states the intent and falls through to index 0 when none is
                        // marked.
                        var defaultAddress = _direccionesList.FirstOrDefault(d => d.Predeterminado);
                        if (defaultAddress != null)
                        {
                            // Setting the selection also fires the picker's change handler, which
                            // fills the same labels. The direct call here only writes the same
                            // text again.
                            _addressPicker.SelectedItem = defaultAddress;
                            UpdateAddressInfo(defaultAddress);
                        }
                        else if (_direccionesList.Count > 0)
                        {
                            _addressPicker.SelectedIndex = 0;
                            UpdateAddressInfo(_direccionesList[0]);
                        }
                    }
                    else
                    {
                        // Reached for any non-success status, not only for a missing list.
                        await DisplayAlert("No tienes direcciones guardadas", "Para poder continuar, crea una ahora.", "Entendido");
                        await Navigation.PushAsync(new DireccionPage(_clienteCorreo));
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Error al cargar las direcciones: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Updates the labels only when the selection is a `Direcciones`. A cleared selection
        /// leaves the last shown address text in place.
        /// </summary>
        private void OnAddressPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedDireccion = _addressPicker.SelectedItem as Direcciones;
            if (selectedDireccion != null)
            {
                UpdateAddressInfo(selectedDireccion);
            }
        }

        /// <summary>
        /// Every field has a placeholder when null, so a partly filled address still shows all
        /// seven lines. The interior number uses "N/A" and the rest use "No disponible".
        /// </summary>
        private void UpdateAddressInfo(Direcciones direccion)
        {
            _calleLabel.Text = $"Calle: {direccion.Calle ?? "No disponible"}";
            _coloniaLabel.Text = $"Colonia: {direccion.Colonia ?? "No disponible"}";
            _numeroExteriorLabel.Text = $"Número Exterior: {direccion.NumeroExterior ?? "No disponible"}";
            _numeroInteriorLabel.Text = $"Número Interior: {direccion.NumeroInterior ?? "N/A"}";
            _celularLabel.Text = $"Celular: {direccion.Celular ?? "No disponible"}";
            _codigoPostalLabel.Text = $"Código Postal: {direccion.CodigoPostal ?? "No disponible"}";
            _ciudadLabel.Text = $"Ciudad: {direccion.Ciudad ?? "No disponible"}";
        }

        /// <summary>
        /// The checks run in a fixed order: confirmation box, payment method, non-empty cart,
        /// chosen address. The first one that fails shows its message and stops. Only when all pass
        /// is the order built, the cities checked and the order posted.
        /// </summary>
        private async void OnPagarButton_Clicked(object sender, EventArgs e)
        {
            // A second tap while a previous one is still running, or within its two-second
            // cooldown, returns at once.
            if (!isPagarButtonEnabled) return;
            isPagarButtonEnabled = false;

            // Every early return below still passes through `finally`, so the guard is always
            // restored.
            try
            {
                if (!_confirmProductsCheckBox.IsChecked)
                {
                    await DisplayAlert("Advertencia", "Verifica que los datos son correctos", "OK");
                    return;
                }

                if (_paymentMethodPicker.SelectedIndex == -1)
                {
                    await DisplayAlert("Advertencia", "Por favor, selecciona un método de pago.", "OK");
                    return;
                }

                // An empty cart shows the empty-cart label instead of an alert.
                if (!CartItems.Any())
                {
                    _emptyCartLabel.IsVisible = true;
                    return;
                }

                if (_addressPicker.SelectedItem == null)
                {
                    await DisplayAlert("Advertencia", "Por favor, selecciona una dirección de entrega.", "OK");
                    return;
                }

                _emptyCartLabel.IsVisible = false;

                // Errors from order creation, the city lookup or the post are all reported in this
                // one alert, and the cart is left intact.
                try
                {
                    // Built first, because the demand check below needs the order's city and the
                    // time-zone lookup happens inside `CreateOrden`.
                    var orden = await CreateOrden();

                    string token = Preferences.Get("AuthToken", string.Empty);

                    using (HttpClient client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(ApiConfig.Url + "/api5/api/");
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                        // A non-success status throws here and aborts the order before anything is
                        // posted.
                        var responseCiudades = await client.GetAsync("O001X8Z7V3N6QWL5R2JK/Ciudades");
                        responseCiudades.EnsureSuccessStatusCode();

                        var ciudadesJson = await responseCiudades.Content.ReadAsStringAsync();
                        var ciudades = JsonConvert.DeserializeObject<List<Ciudad>>(ciudadesJson);

                        // The match is an exact, case-sensitive comparison of names. A null or
                        // unlisted city simply skips the demand notice.
                        var ciudadOrden = orden.Ciudad;
                        var ciudad = ciudades.FirstOrDefault(c => c.Nombre == ciudadOrden);

                        // High demand only warns; the order is still sent after the user closes
                        // the alert.
                        if (ciudad != null && ciudad.Demanda == true)
                        {
                            await DisplayAlert("Aviso", "Su pedido podría demorar más tiempo por la alta demanda. Disculpe las molestias.", "OK");
                        }

                        // Serialized through System.Net.Http.Json, not the Newtonsoft serializer
                        // used for the responses.
                        var response = await client.PostAsJsonAsync("O001X8Z7V3N6QWL5R2JK", orden);

                        if (response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Pago", "Pedido confirmado con éxito.", "OK");
                            // The cart is cleared and the page popped only after the server
                            // accepts the order. A rejected order keeps both and shows the
                            // response body.
                            Cart.ClearCart();
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            var errorContent = await response.Content.ReadAsStringAsync();
                            await DisplayAlert("Error", $"Hubo un problema al confirmar el pedido. Detalles: {errorContent}", "OK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", "Error al procesar el pedido: " + ex.Message, "OK");
                }
            }
            finally
            {
                // Because the delay sits in `finally`, every tap, whether it fails or succeeds,
                // locks the button for two more seconds.
                await Task.Delay(2000);
                isPagarButtonEnabled = true;
            }
        }

        /// <summary>
        /// Returns the time-zone ID the server lists for this city and the running platform. Any
        /// non-success status, missing entry, empty zone or exception falls back to the fixed ID at
        /// the end, so this method never throws.
        /// </summary>
        private async Task<string> ObtenerZonaHorariaDesdeApi(string ciudad)
        {
            try
            {
                string token = Preferences.Get("AuthToken", string.Empty);
                // No base address is set on this client, so the full URL is built below.
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    var url = $"{ApiConfig.Url}/api5/api/O001X8Z7V3N6QWL5R2JK/Zonahorarias/{ciudad}";
                    var response = await client.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var zonasPorDispositivo = JsonConvert.DeserializeObject<List<ApiTimeZoneResponse>>(json);

                        // Only iOS is told apart. Every other platform asks for the "Android"
                        // entry.
                        var plataformaActual = DeviceInfo.Platform == DevicePlatform.iOS ? "iOS" : "Android";
                        // The match ignores case, so "android" matches "Android". An entry with a
                        // null `Dispositivo` throws inside the predicate, which the empty catch
                        // turns into the fallback.
                        var zonaPlataforma = zonasPorDispositivo?.FirstOrDefault(z => z.Dispositivo.Equals(plataformaActual, StringComparison.OrdinalIgnoreCase));

                        if (!string.IsNullOrEmpty(zonaPlataforma?.Zona))
                        {
                            return zonaPlataforma.Zona;
                        }
                    }
                }
            }
            catch
            {
            }

            return "America/Chihuahua";
        }

        /// <summary>
        /// Builds the order from the current page state. Callers must first make sure an address
        /// and a payment method are selected, because `MetodoPago` calls `ToString` on the selected
        /// item.
        /// </summary>
        private async Task<Orden> CreateOrden()
        {
            var selectedDireccion = _addressPicker.SelectedItem as Direcciones;

            // This default is used only for the time-zone lookup. The order's own `Ciudad` stays
            // the address's value, even when that is null.
            string ciudad = selectedDireccion?.Ciudad ?? "Chihuahua";

            // `FindSystemTimeZoneById` below throws if the device does not know the returned ID.
            // The exception reaches the confirm handler's catch.
            string zonaHoraria = await ObtenerZonaHorariaDesdeApi(ciudad);

            // `FechaHora` is the current local time in the city's zone. `Productos` joins every
            // item, as in "A (Cantidad: 2, Precio: 100 MXN), B (Cantidad: 1, Precio: 400 MXN)",
            // where Precio is the line total. `Total` is the decimal sum of those totals, 500 in
            // this example.
            return new Orden
            {
                Correo = _clienteCorreo,
                FechaHora = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(zonaHoraria)),
                Productos = string.Join(", ", CartItems.Select(item => $"{item.Name} (Cantidad: {item.Quantity}, Precio: {item.Price} MXN)")),
                MetodoPago = _paymentMethodPicker.SelectedItem.ToString(),
                Celular = selectedDireccion?.Celular,
                Calle = selectedDireccion?.Calle,
                Colonia = selectedDireccion?.Colonia,
                NumeroExterior = selectedDireccion?.NumeroExterior,
                NumeroInterior = selectedDireccion?.NumeroInterior,
                Ciudad = selectedDireccion?.Ciudad,
                Total = CartItems.Sum(item => (decimal)item.Price),
                FechaEntrega = _datePicker.Date.Value,
                Estatus = "Pendiente",
                TipoDescarga = "Web"
            };
        }

        /// <summary>
        /// Sums the line totals, which already include quantity, so nothing is multiplied here.
        /// </summary>
        private void UpdateTotalPriceLabel()
        {
            _totalPriceLabel.Text = $"Total a pagar: MXN {CartItems.Sum(item => item.Price):N2}";
        }

        /// <summary>
        /// One entry of the cities response, with Newtonsoft mapping the lowercase JSON keys to
        /// these properties. Only `Nombre` and `Demanda` are read on this page.
        /// </summary>
        public class Ciudad
        {
            [JsonProperty("ciudad")]
            public string Nombre { get; set; }

            [JsonProperty("demanda")]
            public bool Demanda { get; set; }

            [JsonProperty("habilitado")]
            public bool Habilitado { get; set; }
        }

        /// <summary>
        /// One time-zone entry per device type. Newtonsoft matches these property names to JSON
        /// keys without regard to case.
        /// </summary>
        public class ApiTimeZoneResponse
        {
            public string Dispositivo { get; set; }
            public string Zona { get; set; }
        }
    }
}
