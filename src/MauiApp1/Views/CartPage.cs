/*
 * Shows the shopping cart as an editable list and gates the move to payment. The constructor
 * copies the static Cart's products into the observable ProductsInCart, binds the ListView to it,
 * and builds a row template whose stepper and remove button write changes back to Cart. While the
 * page is shown, CartUpdated rebuilds ProductsInCart from Cart and recomputes visibility and the
 * total. Each product's PropertyChanged on Quantity or QuantityE also recomputes the total. The
 * checkout button checks the login, the product mix and emptiness, in that order, before pushing
 * PagoPage with the customer's email.
 */
using MauiApp1.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using View = Microsoft.Maui.Controls.View;

namespace MauiApp1.Views
{
    public class CartPage : ContentPage
    {
        /// <summary>
        /// Page-level controls built once in the constructor. All but the price notice are shown or
        /// hidden by UpdateCartVisibility, and UpdateTotalPrice writes the total's text; the rows
        /// themselves come from the item template.
        /// </summary>
        private ListView _cartListView;
        private Button _checkoutButton;
        private Label _emptyCartLabel;
        private Label _totalLabel;
        private Label _priceChangeLabel;

        /// <summary>
        /// Page-local mirror of Cart that the ListView binds to. It holds the Producto instances
        /// Cart returns, so edits made in a row change those objects directly.
        /// </summary>
        public ObservableCollection<Producto> ProductsInCart { get; private set; }
        /// <summary>
        /// Customer email passed in by the caller; an empty or whitespace value is treated as not
        /// logged in at checkout, otherwise it is forwarded to PagoPage.
        /// </summary>
        private string _clienteCorreo;

        public CartPage(string clienteCorreo)
        {
            _clienteCorreo = clienteCorreo;

            Title = "Carrito de Compras";

            // Configurar el color de fondo de la página
            BackgroundColor = Color.FromHex("#FFFFDEAD");

            // Seeded here so the first layout and the initial total already reflect the cart
            // before OnAppearing repopulates it.
            ProductsInCart = new ObservableCollection<Producto>(Cart.GetProductsInCart());
            // The page follows the static cart's CartUpdated only while it is shown (OnAppearing to
            // OnDisappearing), so a closed page is not kept alive by it and rebuilds nothing.

            _cartListView = new ListView
            {
                // Establecer el fondo del ListView
                BackgroundColor = Color.FromHex("#FFFFDEAD"),
                ItemsSource = ProductsInCart,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Configuración de la imagen del producto
                    var image = new Image
                    {
                        WidthRequest = 50,
                        HeightRequest = 50,
                        VerticalOptions = LayoutOptions.Center
                    };
                    // Bindings in this template resolve against the row's Producto, which the
                    // ListView sets as each cell's BindingContext.
                    image.SetBinding(Image.SourceProperty, "Image");

                    // Configuración del nombre del producto
                    var nameLabel = new Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = Colors.Black,
                        Margin = new Thickness(0, 0, 0, 5)
                    };
                    nameLabel.SetBinding(Label.TextProperty, "Name");

                    // Configuración del precio del producto
                    var priceLabel = new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Colors.DarkGreen,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 0, 5)
                    };
                    // OneWay with a currency format; for example, a Price of 450 shows as "MXN
                    // 450.00" under a culture that uses a dot as the decimal separator.
                    priceLabel.SetBinding(Label.TextProperty, new Binding("Price", BindingMode.OneWay, stringFormat: "MXN {0:N2}"));

                    // Etiqueta de la cantidad del producto
                    var quantityLabel = new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End,
                        TextColor = Colors.Black,
                        Margin = new Thickness(0, 5, 0, 0)
                    };
                    quantityLabel.SetBinding(Label.TextProperty, "Quantity");

                    // Etiqueta del importe del producto estacionario
                    var quantityELabel = new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End,
                        Margin = new Thickness(0, 5, 0, 0),
                        TextColor = Colors.Black,
                        IsVisible = false // Inicialmente oculta
                    };
                    // QuantityE is shown as a money amount, not a count, so it uses the same MXN
                    // format as the price; it is only made visible for the Estacionario product.
                    quantityELabel.SetBinding(Label.TextProperty, new Binding("QuantityE", BindingMode.OneWay, stringFormat: "MXN {0:N2}"));


                    // Control para cambiar la cantidad
                    var quantityStepper = new Stepper
                    {
                        Minimum = 1,
                        Maximum = 1000,
                        Increment = 1,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 100,
                        HorizontalOptions = LayoutOptions.End,
                        IsVisible = true // Inicialmente visible
                    };
                    // The range 1 to 1000 means a row can't be stepped to zero, so taking an item
                    // out goes through the Eliminar button. TwoWay lets the stepper both show and
                    // write Quantity.
                    quantityStepper.SetBinding(Stepper.ValueProperty, "Quantity", BindingMode.TwoWay);

                    // Evento para actualizar la cantidad
                    quantityStepper.ValueChanged += (sender, e) =>
                    {
                        if (quantityStepper.BindingContext is Producto product)
                        {
                            int newQuantity = (int)e.NewValue;
                            // When the binding first pushes the product's own Quantity into the
                            // stepper, NewValue equals Quantity and nothing is written. Cart is
                            // only told about values that differ from the stored one. The
                            // stepper's double value is truncated to int.
                            if (newQuantity != product.Quantity)
                            {
                                product.Quantity = newQuantity; // Actualiza el objeto producto
                                Cart.UpdateProductQuantity(product, newQuantity); // Actualiza el carrito si es necesario
                            }
                        }
                    };

                    // Evento PropertyChanged para actualizar la visibilidad
                    nameLabel.PropertyChanged += (s, e) =>
                    {
                        // The label's PropertyChanged fires for any of its properties, including
                        // Text when the Name binding applies, so this check runs again whenever a
                        // cell receives a product. Both branches set all three controls, so a
                        // reused cell never keeps the previous product's layout.
                        if (nameLabel.BindingContext is Producto producto)
                        {
                            // Only an exact Name of "Estacionario" switches the row to the amount
                            // view; every other product keeps the count and the stepper.
                            if (producto.Name == "Estacionario")
                            {
                                quantityStepper.IsVisible = false;
                                quantityLabel.IsVisible = false;
                                quantityELabel.IsVisible = true;
                            }
                            else
                            {
                                quantityStepper.IsVisible = true;
                                quantityLabel.IsVisible = true;
                                quantityELabel.IsVisible = false;
                            }
                        }
                    };

                    // Configuración del botón para eliminar el producto
                    var removeButton = new Button
                    {
                        Text = "Eliminar",
                        BackgroundColor = Color.FromHex("#C94141"),
                        TextColor = Colors.White,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        CornerRadius = 5,
                        Padding = new Thickness(15),
                        Margin = new Thickness(0, 10, 0, 0)
                    };
                    // Reads the product from the button's BindingContext at click time, so the
                    // handler follows whatever product the cell currently shows.
                    removeButton.Clicked += (sender, e) =>
                    {
                        if (removeButton.BindingContext is Producto product)
                        {
                            RemoveProduct(product);
                        }
                    };

                    // Configuración de ViewCell con altura ajustada
                    var viewCell = new ViewCell
                    {
                        Height = 150, // Ajusta la altura aquí
                        View = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Padding = new Thickness(10), // Ajusta el padding si es necesario
                            Spacing = 10,
                            Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            Children = { image,
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    VerticalOptions = LayoutOptions.Center,
                                    Children = { nameLabel, priceLabel }
                                },
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    Children = { quantityLabel, quantityELabel, quantityStepper }
                                }
                            }
                        },
                        removeButton
                    }
                        }
                    };

                    return viewCell;
                }),
                RowHeight = 170 // Ajusta la altura de las filas en la lista
            };

            // Highlighting is done by hand. Every cell is first reset to transparent, then only
            // the selected one gets a color. When the selection is cleared, SelectedItem is not a
            // Producto and all rows stay transparent.
            _cartListView.ItemSelected += (sender, e) =>
            {
                // Establecer todos los elementos a transparente
                foreach (var item in _cartListView.ItemsSource.Cast<Producto>())
                {
                    // TemplatedItems is indexed by position in ItemsSource, so the item's index in
                    // a fresh list of the source is used to find its cell. A cell that isn't a
                    // ViewCell is skipped.
                    var cell = _cartListView.TemplatedItems[_cartListView.ItemsSource.Cast<Producto>().ToList().IndexOf(item)] as ViewCell;
                    if (cell != null)
                    {
                        cell.View.BackgroundColor = Colors.Transparent;
                    }
                }

                // Establecer el elemento seleccionado con fondo personalizado
                if (e.SelectedItem is Producto selectedProduct)
                {
                    var cell = _cartListView.TemplatedItems[_cartListView.ItemsSource.Cast<Producto>().ToList().IndexOf(selectedProduct)] as ViewCell;
                    if (cell != null)
                    {
                        // Uses the same color as the page and list background, so the selected row
                        // takes the page color while the other rows stay transparent.
                        cell.View.BackgroundColor = Color.FromHex("#FFFFDEAD");
                    }
                }
            };

            _checkoutButton = new Button
            {
                Text = "Confirmar Productos",
                BackgroundColor = Color.FromHex("#2196F3"),
                TextColor = Colors.White,
                FontAutoScalingEnabled = false,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10),
                Padding = new Thickness(15),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.Center
            };
            // The button is only visible while Cart has items; all checkout checks live in
            // CheckoutButton_Clicked.
            _checkoutButton.Clicked += CheckoutButton_Clicked;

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
            // Its text is filled by UpdateTotalPrice, and it stays hidden until
            // UpdateCartVisibility finds items in Cart.
            _totalLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Black,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10),
                IsVisible = false 
            };

            _priceChangeLabel = new Label
            {
                Text = "Los precios están sujetos a cambios frecuentes.",
                TextColor = Colors.DarkRed,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Start
            };


            // Top to bottom: empty message, list, total, checkout button, then the price notice,
            // which is never hidden.
            Content = new StackLayout
            {
                Padding = new Thickness(10),
                Children =
                {
                    _emptyCartLabel,
                    _cartListView,
                    _totalLabel,
                    _checkoutButton,
                    _priceChangeLabel
                }
            };

            // Called only after every control exists, because both methods write to the fields
            // created above and would hit null fields if run earlier.
            UpdateCartVisibility();
            UpdateTotalPrice();

            // Subscribe to property changed events for quantity updates
            foreach (var product in ProductsInCart)
            {
                // Lets stepper edits to Quantity, or changes to QuantityE, update the total
                // without waiting for a CartUpdated event.
                product.PropertyChanged += Product_PropertyChanged;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Cart.CartUpdated += OnCartUpdated;
            // Runs the handler once by hand so the list is resynced with Cart on every appearance,
            // including changes made while the page was hidden and not listening.
            OnCartUpdated(this, EventArgs.Empty);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the += in OnAppearing.
            Cart.CartUpdated -= OnCartUpdated;
        }

        private void Product_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the two properties that feed UpdateTotalPrice trigger a recalculation; other
            // changes, such as Name, are ignored.
            if (e.PropertyName == nameof(Producto.Quantity) || e.PropertyName == nameof(Producto.QuantityE))
            {
                UpdateTotalPrice();
            }
        }

        /// <summary>
        /// async void because it is called from a click handler. Exceptions, including those from
        /// Cart, are caught here and shown as an alert instead of escaping.
        /// </summary>
        private async void RemoveProduct(Producto product)
        {
            try
            {
                if (product != null)
                {
                    // Cart is changed first and the bound collection second, so the row leaves the
                    // list and the total is recomputed from what remains.
                    Cart.RemoveProductFromCart(product);
                    ProductsInCart.Remove(product);
                    UpdateTotalPrice();
                    // Awaited after the removal, so the collection has already changed when the
                    // message appears. The product object is still referenced here, so its Name is
                    // still available.
                    await DisplayAlert("Carrito de Compras", $"{product.Name} ha sido eliminado del carrito.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"Se produjo un error al eliminar el producto: {ex.Message}", "OK");
            }
        }

        private async void CheckoutButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Not logged in: after the alert, the whole MainPage is replaced by a new
                // navigation root on MainPage, which drops the current navigation stack, and
                // checkout stops.
                if (string.IsNullOrWhiteSpace(_clienteCorreo))
                {
                    await DisplayAlert("Iniciar sesión", "Para continuar, por favor inicie sesión.", "OK");
                    Application.Current.MainPage = new NavigationPage(new MainPage());
                    return;
                }

                // Cylinders are matched by a "Cilindro" name prefix, while the stationary product
                // needs an exact name match, as in the row template and the total.
                bool hasCilindros = ProductsInCart.Any(p => p.Name.StartsWith("Cilindro"));
                bool hasEstacionario = ProductsInCart.Any(p => p.Name == "Estacionario");

                // A cart with both kinds is refused before the emptiness check, and the user is
                // told to remove one of them.
                if (hasCilindros && hasEstacionario)
                {
                    await DisplayAlert("Error", "No puedes proceder con Cilindros y Estacionarios en el mismo carrito. Por favor, elimina uno de los productos.", "OK");
                    return;
                }

                // Emptiness is read from Cart, not from ProductsInCart, the same way as in
                // UpdateCartVisibility.
                if (Cart.IsCartEmpty())
                {
                    await DisplayAlert("Carrito de Compras", "El carrito está vacío. Agregue productos antes de proceder al pago.", "OK");
                    return;
                }

                // PushAsync needs the page to sit inside a NavigationPage; any exception raised
                // here ends up in the catch below as an alert.
                await Navigation.PushAsync(new PagoPage(_clienteCorreo));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"Se produjo un error al proceder al pago: {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Rebuilds ProductsInCart from scratch so the list shows exactly what Cart holds. The
        /// Clear and Add calls raise collection changes that the ListView follows.
        /// </summary>
        private void OnCartUpdated(object sender, EventArgs e)
        {
            ProductsInCart.Clear();
            foreach (var product in Cart.GetProductsInCart())
            {
                ProductsInCart.Add(product);
                // Hooks each product handed back by Cart so that its Quantity and QuantityE
                // changes feed the total.
                product.PropertyChanged += Product_PropertyChanged;
            }
            UpdateCartVisibility();
            UpdateTotalPrice();
        }

        private void UpdateCartVisibility()
        {
            // Every control that only makes sense with items is driven by this one flag. For
            // example, an empty Cart leaves only the empty message and the price notice visible.
            bool isEmpty = Cart.IsCartEmpty();
            _emptyCartLabel.IsVisible = isEmpty;
            _cartListView.IsVisible = !isEmpty;
            _totalLabel.IsVisible = !isEmpty;
            _checkoutButton.IsVisible = !isEmpty;
        }

        private void UpdateTotalPrice()
        {
            // Estacionario adds its QuantityE amount as is, and every other product adds Price
            // times Quantity. For example, a Price of 450 with Quantity 2 plus an Estacionario
            // QuantityE of 1200 gives 900 + 1200 = 2100, shown as "Total: MXN 2,100.00" under an
            // en-US culture. An empty list sums to 0.
            var total = ProductsInCart.Sum(p => p.Name == "Estacionario" ? p.QuantityE : p.Price * p.Quantity);
            _totalLabel.Text = $"Total: MXN {total:N2}";
        }


    }
}
