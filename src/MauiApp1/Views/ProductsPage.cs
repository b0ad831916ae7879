/*
 * Lists the gas products that can be ordered and lets each one be added to Cart. Each time the
 * page appears, LoadProductos does four things in turn: it reads the saved token, asks the API for
 * the city of the user given to the constructor and for the settings of all cities, gets that
 * city's prices through PricingConfig, and rebuilds one card per product from these. Each card
 * binds to its own Producto, so the card's labels, stepper and button all read and write that one
 * object. A failure at any point in loading ends in a single error alert.
 */
using MauiApp1.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MauiApp1.Views
{
    public class ProductsPage : ContentPage
    {
        /// <summary>
        /// Used only as the path segment that asks the API for this user's city.
        /// </summary>
        private readonly string _clienteCorreo;
        private StackLayout _productsLayout;
        private Label _sinServicioLabel;
        private Label _demandaLabel;

        public ProductsPage(string clienteCorreo)
        {
            _clienteCorreo = clienteCorreo;

            Title = "Productos";
            BackgroundColor = Color.FromHex("#FFFFDEAD");

            _sinServicioLabel = new Label
            {
                Text = "Por el momento no hay servicio en tu ciudad.",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.DarkRed,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            _demandaLabel = new Label
            {
                Text = "Alta demanda: tu pedido podría demorar más tiempo.",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.DarkRed,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            _productsLayout = new StackLayout { Padding = new Thickness(10), Spacing = 10 };

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10),
                    Children = { _sinServicioLabel, _demandaLabel, _productsLayout }
                }
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Loading runs on every appearance, so coming back to the page fetches everything
            // again. Because OnAppearing is async void, its errors are caught inside
            // LoadProductos.
            await LoadProductos();
        }

        private async Task LoadProductos()
        {
            try
            {
                string token = Preferences.Get("AuthToken", string.Empty);

                // BaseAddress ends in a slash, so the relative paths below are appended to it: the
                // city request goes to Url/api5/api/<route>/ciudad/<correo>. Without the slash,
                // the api segment would be replaced.
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(ApiConfig.Url + "/api5/api/");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    var responseCiudad = await client.GetAsync($"C0017XG3L9B2KQWJZ4VP/ciudad/{_clienteCorreo}");
                    // Any status outside 2xx throws here, so an unknown user or a rejected token
                    // sends the load to the catch before any card or notice changes.
                    responseCiudad.EnsureSuccessStatusCode();
                    // The body is a JSON string literal, so it is deserialized as a string to drop
                    // the quotes.
                    string ciudad = JsonConvert.DeserializeObject<string>(await responseCiudad.Content.ReadAsStringAsync());

                    var responseCiudades = await client.GetAsync("O001X8Z7V3N6QWL5R2JK/Ciudades");
                    responseCiudades.EnsureSuccessStatusCode();
                    var ciudades = JsonConvert.DeserializeObject<List<CiudadConfig>>(await responseCiudades.Content.ReadAsStringAsync());
                    // Cities are matched by exact, case-sensitive name. A null list or no match
                    // falls back to a CiudadConfig that holds only the city name, and its flags
                    // keep CiudadConfig's own initial values.
                    var config = ciudades?.FirstOrDefault(c => c.ciudad == ciudad) ?? new CiudadConfig { ciudad = ciudad };

                    var precios = await PricingConfig.GetPricesForCityFromApi(ciudad, token);

                    // Both cylinder cards follow cilindros for visibility, the stationary card
                    // follows estacionario, and all three buttons follow habilitado.
                    var productos = new List<Producto>
                    {
                        new Producto { Name = "Cilindro 30 kg", Type = "Cilindro30", Price = precios.cil30Price, Image = "cilindro30.png", Description = "Cilindro de gas LP de 30 kg.", IsVisible = config.cilindros, IsEnabled = config.habilitado },
                        new Producto { Name = "Cilindro 45 kg", Type = "Cilindro45", Price = precios.cil45Price, Image = "cilindro45.png", Description = "Cilindro de gas LP de 45 kg.", IsVisible = config.cilindros, IsEnabled = config.habilitado },
                        new Producto { Name = "Estacionario", Type = "Estacionario", IsEstacionario = true, Price = precios.estacionarioPrice, Image = "estacionario.png", Description = "Llenado de tanque estacionario, precio por litro.", IsVisible = config.estacionario, IsEnabled = config.habilitado }
                    };

                    // The notices and cards change only after every request has succeeded.
                    // Clearing first keeps repeated appearances from stacking duplicate cards.
                    _sinServicioLabel.IsVisible = !config.habilitado;
                    _demandaLabel.IsVisible = config.demanda;
                    _productsLayout.Children.Clear();
                    foreach (var producto in productos)
                    {
                        _productsLayout.Children.Add(CreateProductView(producto));
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"Error al cargar los productos: {ex.Message}", "OK");
            }
        }

        private View CreateProductView(Producto producto)
        {
            var sizeConverter = new SizeConverter();
            var image = new Image { Source = producto.Image, HorizontalOptions = LayoutOptions.Center };
            // Width and height both pass the product's Type through SizeConverter, so the image
            // size depends on the product kind. Like every binding here, they resolve against the
            // Frame's BindingContext, which these children inherit.
            image.SetBinding(WidthRequestProperty, new Binding("Type", converter: sizeConverter));
            image.SetBinding(HeightRequestProperty, new Binding("Type", converter: sizeConverter));

            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Colors.Black
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var descriptionLabel = new Label { TextColor = Colors.Black };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");

            var priceLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.DarkGreen
            };
            // N2 formats in the current culture, e.g. a price of 1234.5 shows as MXN 1,234.50
            // where the group separator is a comma.
            priceLabel.SetBinding(Label.TextProperty, new Binding("Price", BindingMode.OneWay, stringFormat: "MXN {0:N2}"));

            var layout = new StackLayout { Spacing = 5, Children = { image, nameLabel, descriptionLabel, priceLabel } };

            var importeEntry = new Entry
            {
                Placeholder = "Importe en pesos",
                Keyboard = Keyboard.Numeric,
                TextColor = Colors.Black,
                BackgroundColor = Colors.White
            };

            // The stationary product takes an amount in pesos. The others take a count through a
            // stepper limited to 1–5 and bound two-way to Quantity, so moving the stepper writes
            // the count back onto the Producto.
            if (producto.IsEstacionario)
            {
                layout.Children.Add(importeEntry);
            }
            else
            {
                var quantityLabel = new Label { TextColor = Colors.Black };
                quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity", stringFormat: "Cantidad: {0}"));

                var quantityStepper = new Stepper { Minimum = 1, Maximum = 5, Increment = 1 };
                quantityStepper.SetBinding(Stepper.ValueProperty, "Quantity", BindingMode.TwoWay);

                layout.Children.Add(quantityLabel);
                layout.Children.Add(quantityStepper);
            }

            var addButton = new Button
            {
                Text = "Agregar al carrito",
                BackgroundColor = Color.FromHex("#C94141"),
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = 10,
                IsEnabled = producto.IsEnabled
            };
            addButton.Clicked += async (sender, e) =>
            {
                if (producto.IsEstacionario)
                {
                    // Empty, non-numeric, zero or negative input shows an alert and adds nothing.
                    // Parsing follows the current culture: 250 becomes 250 in QuantityE, while abc
                    // or 0 is rejected.
                    if (!decimal.TryParse(importeEntry.Text, out var importe) || importe <= 0)
                    {
                        await DisplayAlert("Importe inválido", "Ingresa un importe en pesos mayor a cero.", "OK");
                        return;
                    }
                    producto.QuantityE = importe;
                }

                // The cart receives the card's own Producto, carrying the amount or count set on
                // it.
                Cart.AddProductToCart(producto);
                await DisplayAlert("Carrito de Compras", $"{producto.Name} ha sido agregado al carrito.", "OK");
            };
            layout.Children.Add(addButton);

            return new Frame
            {
                BindingContext = producto,
                IsVisible = producto.IsVisible,
                Content = layout,
                BackgroundColor = Colors.White,
                CornerRadius = 10,
                Padding = new Thickness(10),
                HasShadow = true
            };
        }
    }
}
