/*
 * Shows a page with the signed-in user's order history, fetched from a web API, and lets the user
 * cancel orders that are still open. The constructor builds the layout and a card template, then
 * starts LoadPedidos. LoadPedidos downloads all orders, keeps the ones whose Correo matches the
 * page's email, and turns each into a Pedido whose prebuilt FormattedString the card label shows.
 * CancelarPedido sends a PUT for one order and reloads the list on success. Both requests read the
 * bearer token from Preferences under "AuthToken", and NotifyIfDelivered keeps a separate
 * Preferences entry so that each delivered order raises its alert only once.
 */
using Microsoft.Maui.Graphics;
using System.Globalization;
using System;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using Microsoft.Maui.Storage;

namespace MauiApp1.Views;

/// <summary>
/// Page that shows one user's orders as cards, each with a cancel button whose visibility comes
/// from the order's status and delivery date.
/// </summary>
public class HistorialPage : ContentPage
{
    /// <summary>
    /// Its ItemsSource is replaced with a new list on each successful load, including the reload
    /// after a cancellation.
    /// </summary>
    private CollectionView _pedidosCollection;
    /// <summary>
    /// Compared by exact, case-sensitive string equality with each order's Correo to decide which
    /// orders are shown.
    /// </summary>
    private readonly string _usuarioCorreo;

    /// <summary>
    /// The page is fully built before LoadPedidos runs; LoadPedidos is async void, so the
    /// constructor returns before the request finishes.
    /// </summary>
    public HistorialPage(string usuarioCorreo)
    {
        _usuarioCorreo = usuarioCorreo;

        Title = "Historial";
        BackgroundColor = Color.FromHex("#FFFFDEAD");

        var headerLabel = new Label
        {
            Text = "Historial de Pedidos",
            FontSize = 28, // Tamaño ajustado
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(20),
            TextColor = Color.FromHex("#6A3F00") // Color ajustado
        };

        // Configuración de productos
        var itemTemplate = new DataTemplate(() =>
        {
            // Whatever FormattedText is set here is replaced by the binding below once the card
            // gets its Pedido as binding context.
            var orderLabel = new Label
            {
                FontSize = 18, // Tamaño ajustado
                TextColor = Color.FromHex("#6A3F00"), // Color ajustado
                LineBreakMode = LineBreakMode.WordWrap, // Wrap completo
                Padding = new Thickness(10),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Número de orden: ", FontAttributes = FontAttributes.Bold },
                        new Span { Text = "{Binding Id}\n" },
                        new Span { Text = "Entrega: ", FontAttributes = FontAttributes.Bold },
                        new Span { Text = "{Binding FechaEntrega:dd/MM/yyyy}\n" },
                        new Span { Text = "Total: ", FontAttributes = FontAttributes.Bold },
                        new Span { Text = "{Binding Total:C}", FontAttributes = FontAttributes.Bold }
                    }
                }
            };
            // Binds to Pedido.FormattedText, so the card shows the spans LoadPedidos built for
            // that order.
            orderLabel.SetBinding(Label.FormattedTextProperty, "FormattedText");

            var cancelButton = new Button
            {
                Text = "Cancelar",
                BackgroundColor = Color.FromHex("#FFCD5C5C"), // Rojo apagado
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center
            };

            // Binding order matters: CancelButtonMultiConverter reads Estatus as values[0] and
            // FechaEntrega as values[1].
            cancelButton.SetBinding(IsVisibleProperty, new MultiBinding
            {
                Bindings = { new Binding("Estatus"), new Binding("FechaEntrega") }, // Ambas propiedades
                Converter = new CancelButtonMultiConverter()
            });

            // The label inherits the card's binding context, so it passes the Pedido behind this
            // card.
            cancelButton.Clicked += (sender, args) =>
            {
                CancelarPedido(orderLabel.BindingContext);
            };

            // Contenedor
            var productStack = new StackLayout
            {
                Children = { orderLabel, cancelButton }
            };

            // The Frame is the template's root, so each item's Pedido becomes its binding context
            // and flows down to the label and button.
            return new Frame
            {
                Padding = new Thickness(1),
                Margin = new Thickness(10, 5),
                CornerRadius = 10,
                HasShadow = true,
                BackgroundColor = Color.FromHex("#FFF8E7"), // Color de fondo
                Content = new ContentView
                {
                    Content = productStack
                }
            };
        });

        // Configuración
        _pedidosCollection = new CollectionView
        {
            ItemTemplate = itemTemplate,
            SelectionMode = SelectionMode.None,
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        // The header sits above the list, which fills the remaining height.
        StackLayout mainLayout = new StackLayout
        {
            Padding = new Thickness(10), // Padding ajustado
            Children = { headerLabel, _pedidosCollection },
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        Content = mainLayout;

        // Loads the list as soon as the page is built; nothing else here loads it, apart from the
        // reload after a successful cancellation.
        LoadPedidos();
    }

    /// <summary>
    /// Returning true stops the default back handling, so hardware back always returns to the
    /// navigation root instead of the previous page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        Navigation.PopToRootAsync();
        return true;
    }

    /// <summary>
    /// Each step that touches the UI first checks IsVisible, so a page that is not visible shows no
    /// alerts and leaves its list unchanged.
    /// </summary>
    private async void LoadPedidos()
    {
        if (!IsVisible)
            return;

        try
        {
            // If no token is stored, the request still goes out with an empty bearer value; a
            // rejected request ends in the catch block below.
            string token = Preferences.Get("AuthToken", string.Empty);

            using (var client = new HttpClient())
            {
                // The trailing slash makes the relative path below append to "api/" instead of
                // replacing it.
                client.BaseAddress = new Uri(ApiConfig.Url + "/api5/api/");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // GetFromJsonAsync throws on a non-success status or bad JSON, which the catch
                // below turns into an error alert.
                var pedidos = await client.GetFromJsonAsync<List<Orden>>($"O001X8Z7V3N6QWL5R2JK");

                if (pedidos != null)
                {
                    // The server returns every order, so filtering by the user's email happens
                    // here on the client.
                    var pedidosFiltrados = pedidos
                        .Where(o => o.Correo == _usuarioCorreo)
                        .Select(o =>
                        {
                            var formattedText = new FormattedString();
                            formattedText.Spans.Add(new Span { Text = "Productos: ", FontAttributes = FontAttributes.Bold });
                            formattedText.Spans.Add(new Span { Text = $" {o.Productos}\n", FontAttributes = FontAttributes.Bold });
                            formattedText.Spans.Add(new Span { Text = "Pago: ", FontAttributes = FontAttributes.Bold });
                            formattedText.Spans.Add(new Span { Text = $" {o.MetodoPago}\n", FontAttributes = FontAttributes.Bold });
                            formattedText.Spans.Add(new Span { Text = "Total: ", FontAttributes = FontAttributes.Bold });
                            formattedText.Spans.Add(new Span { Text = $"MXN {o.Total}\n", FontAttributes = FontAttributes.Bold }); // Moneda ajustada
                            formattedText.Spans.Add(new Span { Text = "Fecha: ", FontAttributes = FontAttributes.Bold });
                            formattedText.Spans.Add(new Span { Text = $"{o.FechaEntrega:dd/MM/yyyy}" });
                            // The status line takes its colour from GetEstatusColor, for example
                            // SeaGreen for "Entregado".
                            formattedText.Spans.Add(new Span { Text = $"\nEstatus: {o.Estatus}\n", TextColor = GetEstatusColor(o.Estatus), FontAttributes = FontAttributes.Bold });
                            // The observation lines are added only when the text is not blank, so
                            // cards without one end at the status line.
                            if (!string.IsNullOrWhiteSpace(o.Observacion))
                            {
                                formattedText.Spans.Add(new Span { Text = "Observación: ", FontAttributes = FontAttributes.Bold });
                                formattedText.Spans.Add(new Span { Text = $" {o.Observacion}" });
                            }

                            // Ciudad is copied because CancelarPedido sends it in the cancel
                            // request body.
                            return new Pedido
                            {
                                Id = o.Id,
                                FechaEntrega = o.FechaEntrega,
                                Total = o.Total,
                                Estatus = o.Estatus,
                                Ciudad = o.Ciudad,
                                FormattedText = formattedText
                            };
                        }).ToList();

                    // Crear notificación de entrega
                    NotifyIfDelivered(pedidosFiltrados);

                    // Mostrar todos los detalles del pedido
                    if (IsVisible)
                        _pedidosCollection.ItemsSource = pedidosFiltrados;
                    else
                        return;
                }
                else
                {
                    // Reached when the response body deserializes to null, not when the list is
                    // empty; an empty list just shows no cards.
                    if (IsVisible)
                        await DisplayAlert("Advertencia", "No se encontraron pedidos.", "OK");
                    else
                        return;
                }
            }
        }
        catch (Exception ex)
        {
            // Network, HTTP status and JSON errors all land here with the exception message.
            if (IsVisible)
                await DisplayAlert("Error", "Error al cargar el historial de pedidos: " + ex.Message, "OK");
            else
                return;
        }
    }


    // Crear notificación cuando el pedido cambie a "Entragado"
    private void NotifyIfDelivered(List<Pedido> pedidosFiltrados)
    {
        // Holds the ids already notified as one semicolon-joined string; splitting an empty stored
        // value gives a single empty entry, which matches no id.
        var storedIds = Preferences.Get("PedidosNotificados", string.Empty).Split(';').ToList();

        foreach (var pedido in pedidosFiltrados)
        {
            // Example: stored "3;7" with order 9 delivered shows the alert and stores "3;7;9";
            // order 7 delivered again shows nothing.
            if (pedido.Estatus == "Entregado" && !storedIds.Contains(pedido.Id.ToString()))
            {
                DisplayAlert("Notificación", $"¡Tu pedido ha sido entregado!", "OK");

                storedIds.Add(pedido.Id.ToString());
                // Saved after each new id, so ids already handled stay recorded even if a later
                // iteration fails.
                Preferences.Set("PedidosNotificados", string.Join(';', storedIds));
            }
        }
    }

    // Función para obtener color del texto según el estado del pedido
    private Color GetEstatusColor(string estatus)
    {
        // Any status not listed, including null, falls to the default and looks the same as
        // "Pendiente".
        switch (estatus)
        {
            case "Cancelado":
                return Colors.IndianRed;
            case "Cancelado por el cliente":
                return Colors.Orange;
            case "Pendiente":
                return Colors.Black;
            case "Programado":
                return Colors.Gray;
            case "Entregado":
                return Colors.SeaGreen;
            case "Suspendido":
                return Colors.Tomato;
            case "Competencia":
                return Colors.Gold;
            case "No Gente":
                return Colors.LightSkyBlue;
            default:
                return Colors.Black;
        }
    }

    /// <summary>
    /// Receives the card label's binding context; anything other than a Pedido goes straight to the
    /// error alert at the end.
    /// </summary>
    private async void CancelarPedido(object selectedPedido)
    {
        if (selectedPedido is Pedido pedido)
        {
            bool confirm = await DisplayAlert("Confirmar", "¿Estás seguro de que deseas cancelar este pedido?", "Sí", "No");
            if (confirm)
            {
                try
                {
                    string token = Preferences.Get("AuthToken", string.Empty);
                    // Unlike LoadPedidos, this stops before sending when no token is stored.
                    if (string.IsNullOrEmpty(token))
                    {
                        await DisplayAlert("Error", "No se pudo obtener el token de autenticación.", "OK");
                        return;
                    }

                    // Configurar y hacer la solicitud PUT
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(ApiConfig.Url + "/api5/api/");
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                        // Crear la solicitud PUT con id y ciudad
                        var request = new
                        {
                            Id = pedido.Id,
                            Ciudad = pedido.Ciudad,
                        };

                        // Convertir la solicitud a JSON
                        var jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                        // The body carries Id and Ciudad, serialized with Newtonsoft.Json, while
                        // the id also appears in the URL path.
                        var httpContent = new StringContent(jsonRequest, System.Text.Encoding.UTF8, "application/json");

                        // Enviar la solicitud PUT
                        var response = await client.PutAsync($"O001X8Z7V3N6QWL5R2JK/cancelar/{pedido.Id}", httpContent);

                        // Manejo de la respuesta
                        if (response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Éxito", "El pedido ha sido cancelado.", "OK");
                            // Reloads from the server so the card picks up the new status and its
                            // cancel button hides through the converter.
                            LoadPedidos(); // Actualizar la lista de pedidos
                        }
                        else
                        {
                            // On failure the server's response body is shown to the user as the
                            // reason.
                            var errorMessage = await response.Content.ReadAsStringAsync();
                            await DisplayAlert("Error", $"No se pudo cancelar el pedido: {errorMessage}", "OK");
                        }
                    }
                }
                catch (HttpRequestException httpEx)
                {
                    // Catches connection and request failures; the general catch after it handles
                    // every other exception.
                    await DisplayAlert("Error de Red", $"No se pudo conectar al servidor: {httpEx.Message}", "OK");
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", $"Error al cancelar el pedido: {ex.Message}", "OK");
                }
            }
        }
        else
        {
            await DisplayAlert("Error", "No se pudo obtener la información del pedido.", "OK");
        }
    }
    /// <summary>
    /// Returns true when the date passed as the converter parameter is on or before the bound
    /// delivery date; either value not being a DateTime gives false.
    /// </summary>
    public class FechaEntregaVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime fechaEntrega && parameter is DateTime fechaReferencia)
            {
                return fechaReferencia <= fechaEntrega; // Mostrar el botón si la fecha de referencia es <= fecha de entrega
            }
            return false; // Por defecto, no mostrar
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Decides whether the cancel button is visible from the order's status and delivery date.
    /// </summary>
    public class CancelButtonMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Validar que los valores sean no nulos
            if (values[0] is string estatus && values[1] is DateTime fechaEntrega)
            {
                // Condiciones para mostrar u ocultar
                return (estatus == "Pendiente" || estatus == "Programado") &&
                       DateTime.Now.Date <= fechaEntrega.Date; // Comparar solo las fechas
            }
            return false; // Por defecto, no mostrar
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// One card's data; FormattedText is the ready-made content that the card's label binds to.
    /// </summary>
    public class Pedido
    {
        public int Id { get; set; }
        public DateTime FechaEntrega { get; set; }
        public decimal Total { get; set; }
        public string Estatus { get; set; }
        public FormattedString FormattedText { get; set; }
        public string FullDetails { get; set; } 
        public string Ciudad { get; set; }
    }
}
