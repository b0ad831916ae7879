/*
 * Builds the app shell as a flyout: a side menu of tappable rows, and a detail NavigationPage
 * whose root page offers a new-order button. Whether a user email was passed decides which menu
 * rows show. Most menu handlers push a page onto the shared detail stack and then close the
 * flyout. Outside iOS a toolbar icon toggles the flyout, while on iOS the navigation bar is hidden
 * on this page. Logout and login leave the shell through the app-level navigation and main page.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using MauiApp1.Views;
using System;
using System.Reflection;
using Microsoft.Maui.Devices;
using System.Linq;

public class HomePage : FlyoutPage
{
    /// <summary>
    /// Empty or whitespace means guest mode; the value is also passed to the order flow and to
    /// several pages pushed from the menu.
    /// </summary>
    private readonly string _userEmail;
    /// <summary>
    /// Detail navigation stack that every menu push and PopToRoot goes through; the constructor
    /// sets it before any handler can run.
    /// </summary>
    private NavigationPage _navigationPage;
    /// <summary>
    /// Created on the first profile tap and reused by later taps.
    /// </summary>
    private ConfiguracionPage _profilePage;

    

    public HomePage(string userEmail)
    {
        _userEmail = userEmail;

        // Both branches build the same menu and detail pages. Only the non-iOS branch sets a title
        // and adds the toolbar toggle, and only the iOS branch hides the navigation bar.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // iOS-specific layout
            BackgroundColor = Color.FromHex("#FFFFDEAD");
            var menuPage = CreateMenuPage();
            var mainPage = CreateMainPage();
            _navigationPage = new NavigationPage(mainPage);

            Flyout = menuPage;
            Detail = _navigationPage;
            NavigationPage.SetHasNavigationBar(this, false);
        }
        else
        {
            // Default layout for other platforms
            Title = "Inicio";
            BackgroundColor = Color.FromHex("#FFFFDEAD");
            var menuPage = CreateMenuPage();
            var mainPage = CreateMainPage();
            _navigationPage = new NavigationPage(mainPage);

            Flyout = menuPage;
            Detail = _navigationPage;

            // Adds the toolbar icon that toggles the flyout; AddToolbarItem skips it if an item
            // with the same icon already exists.
            AddToolbarItem("conf.png", OnConfigButtonClicked);
        }
    }

    private ContentPage CreateMenuPage()
    {
        var menuPage = new ContentPage
        {
            Title = "Menú",
            BackgroundColor = Color.FromHex("#FFFFDEAD")
        };

        var logo = new Image
        {
            Source = "logored.png",
            WidthRequest = 100,
            HeightRequest = 100,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(0, 0, 0, 0)
        };
        // Name stored in Preferences under UserName; when it is absent or blank, no greeting label
        // is created.
        var usernameNombre = Preferences.Get("UserName", null);

        var userLabelNombre = !string.IsNullOrWhiteSpace(usernameNombre)
          ? new Label
          {
              Text = $"Bienvenido {usernameNombre}",
              HorizontalOptions = LayoutOptions.Center,
              FontAttributes = FontAttributes.Bold,
              VerticalOptions = LayoutOptions.Start,
              FontSize = 16,
              TextColor = Colors.Black,
              Margin = new Thickness(0, 0, 0, 0)
          }
          : null;


        var inicioButton = CreateMenuButton("Inicio", "inicio.png", OnHomeClicked);
        var perfilButton = CreateMenuButton("Perfil", "perfil.png", OnProfileClicked);
        var historialButton = CreateMenuButton("Historial", "historial.png", OnHistoryClicked);
        var direccionButton = CreateMenuButton("Direcciones", "direccion.png", OnDireccionClicked);
        var paymentMethodsButton = CreateMenuButton("Formas de Pago", "payment.png", OnPaymentMethodsClicked);
        var ayudaButton = CreateMenuButton("Contacto", "help.png", OnHelpClicked);
        var avisoButton = CreateMenuButton("Aviso de privacidad", "aviso.png", OnAvisoClicked);
        var cerrarSesionButton = CreateMenuButton("Cerrar Sesión", "cerrar.png", OnLogoutClicked);
        var iniciarSesionButton = CreateMenuButton("Iniciar Sesión", "abrir.png", OnLoginClicked);

        // Falls back to 1.0.0 when the assembly has no informational version attribute; the footer
        // pairs it with the current year.
        var version = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "1.0.0";

        var mensaje = new Label
        {
            Text = $"Versión: {version} {DateTime.Now.Year} ©",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.End,
            TextColor = Colors.Black
        };

        // Guest mode hides history, profile, logout, contact and addresses and shows login, and
        // signed-in mode does the reverse. Home, payment methods and the privacy notice keep their
        // default visibility in both modes.
        if (string.IsNullOrWhiteSpace(_userEmail))
        {
            historialButton.IsVisible = false;
            perfilButton.IsVisible = false;
            cerrarSesionButton.IsVisible = false;
            ayudaButton.IsVisible = false;
            iniciarSesionButton.IsVisible = true;
            direccionButton.IsVisible = false;
        }
        else
        {
            historialButton.IsVisible = true;
            perfilButton.IsVisible = true;
            cerrarSesionButton.IsVisible = true;
            ayudaButton.IsVisible = true;
            iniciarSesionButton.IsVisible = false;
            direccionButton.IsVisible = true;
        }

        var menuContent = new StackLayout
        {
            Padding = new Thickness(10),
            Children =
        {
            logo,
            userLabelNombre,
            inicioButton,
            historialButton,
            perfilButton,
            direccionButton,
            paymentMethodsButton,
            ayudaButton,
            avisoButton,
            cerrarSesionButton,
            iniciarSesionButton,
            mensaje
        }
        };

        var scrollView = new ScrollView
        {
            Content = menuContent
        };

        // Two columns: the scrolling menu fills the remaining width, and a 10-unit red strip sits
        // at the right edge.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(10) }
            }
        };

        grid.Add(scrollView, 0, 0);
        grid.Add(new BoxView { Color = Color.FromHex("#C94141") }, 1, 0);

        menuPage.Content = grid;

        return menuPage;
    }

    /// <summary>
    /// Root page of the detail stack: a logo image and the new-order button placed together in one
    /// grid cell.
    /// </summary>
    private ContentPage CreateMainPage()
    {
        var homeImage = new Image
        {
            Source = "logop.png",
            WidthRequest = 340,
            HeightRequest = 550,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start,
        };

        var orderButton = new Button
        {
            Text = "¡Nuevo Pedido!",
            BackgroundColor = Color.FromHex("#C94141"),
            TextColor = Color.FromHex("#000000"),
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(20),
            CornerRadius = 30, // Bordes redondeados
            WidthRequest = 250, // Ancho del botón
            HeightRequest = 75, // Alto del botón
            FontSize = 20, // Tamaño de fuente mayor
            BorderColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            BorderWidth = 2
        };

        // Pushes onto the detail stack, so the order flow opens inside the flyout shell; each tap
        // creates a new MainMenuPage.
        orderButton.Clicked += async (sender, e) =>
        {
            // Ir al menú principal, pasando el _userEmail
            await _navigationPage.PushAsync(new MainMenuPage(_userEmail));
        };

        var page = new ContentPage
        {
            BackgroundColor = Color.FromHex("#FFFFDEAD"),
            Title = "Inicio",
            Content = new Grid
            {
                Padding = new Thickness(20),
                BackgroundColor = Color.FromHex("#FFFFDEAD"),

                Children = { homeImage, orderButton }
            }
        };

        return page;
    }
    private void AddToolbarItem(string iconName, EventHandler clickHandler)
    {
        // Compares the string form of each icon source with the file name, so a second call with
        // the same icon adds nothing.
        if (ToolbarItems.Any(item => item.IconImageSource.ToString() == iconName))
        {
            return;
        }

        var toolbarItem = new ToolbarItem
        {
            IconImageSource = iconName,
            Order = ToolbarItemOrder.Primary,
            Priority = 2,
            Text = "Menu"
        };

        toolbarItem.Clicked += clickHandler;
        ToolbarItems.Add(toolbarItem);
    }



    private void OnConfigButtonClicked(object sender, EventArgs e)
    {
        // Toggles the flyout: it opens when closed and closes when open.
        IsPresented = !IsPresented;
    }

    /// <summary>
    /// Each row is an icon and a label inside a red rounded Frame. The tap gesture's Command calls
    /// the given Action, so handlers take no arguments.
    /// </summary>
    private Frame CreateMenuButton(string text, string imageName, Action clickHandler)
    {
        var stackLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Padding = new Thickness(10, 10, 10, 10),
            HorizontalOptions = LayoutOptions.Start,
            Children =
            {
                new Image
                {
                    Source = imageName,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Center
                },
                new Label
                {
                    Text = text,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Colors.Black,
                    FontSize = 18
                }
            }
        };

        var container = new ContentView
        {
            Content = stackLayout,
            Padding = new Thickness(0),
            BackgroundColor = Colors.Transparent
        };

        var frame = new Frame
        {
            Content = container,
            BackgroundColor = Color.FromHex("#C94141"),
            CornerRadius = 10,
            Padding = new Thickness(0),
            Margin = new Thickness(5, 5, 5, 5),
            BorderColor = Colors.Transparent,
            HasShadow = true,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        frame.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() => clickHandler())
        });

        return frame;
    }



    /// <summary>
    /// Opens the payment methods page with a null argument. Like the other push handlers, it closes
    /// the flyout only after the push completes.
    /// </summary>
    private async void OnPaymentMethodsClicked()
    {
        await _navigationPage.PushAsync(new FormaPagoPage(null));
        IsPresented = false;
    }

    /// <summary>
    /// Builds the profile page only on first use, preferring the UserEmail preference and falling
    /// back to the constructor email; later taps push that same instance again.
    /// </summary>
    private async void OnProfileClicked()
    {
        // Crear una nueva instancia del ConfiguracionPage
        if (_profilePage == null)
        {
            // Verifica si el correo se ha guardado en Preferences, utilizando _userEmail como valor por defecto
            var userEmail = Preferences.Get("UserEmail", _userEmail);  // Esto asegura que se reutilice el correo guardado

            // Crear una nueva instancia del ConfiguracionPage con el correo
            _profilePage = new ConfiguracionPage(userEmail)
            {
                Title = "Perfil"
            };
        }

        // Navegar a la página de perfil
        await _navigationPage.PushAsync(_profilePage);
        IsPresented = false;
    }

    private async void OnHelpClicked()
    {
        // A value stored under UserEmail takes priority over the constructor email.
        string userEmail = Preferences.Get("UserEmail", _userEmail);
        await _navigationPage.PushAsync(new AyudaPage(userEmail));
        IsPresented = false;
    }

    private async void OnAvisoClicked()
    {
        string url = "https://distribuidora.example/Inicio/index.php/avisodeprivacidad/";
        // Opens the privacy notice through the system launcher instead of the navigation stack.
        await Launcher.OpenAsync(new Uri(url));
        IsPresented = false;
    }

    private async void OnHomeClicked()
    {
        // Returns the detail stack to the new-order page without rebuilding it.
        await _navigationPage.PopToRootAsync();
        IsPresented = false;
    }

    private async void OnHistoryClicked()
    {
        // History and addresses receive the constructor email directly, not the Preferences value
        // that profile and contact use.
        await _navigationPage.PushAsync(new HistorialPage(_userEmail));
        IsPresented = false;
    }
    private async void OnDireccionClicked()
    {
        await _navigationPage.PushAsync(new DireccionPage(_userEmail));
        IsPresented = false;
    }

    /// <summary>
    /// Pops this page's own Navigation rather than the detail stack, then hands off to the app's
    /// Logout.
    /// </summary>
    private async void OnLogoutClicked()
    {
        // Navegar de regreso a la página de inicio de sesión
        await Navigation.PopToRootAsync();

        // Eliminar credenciales almacenadas y mostrar la página de inicio de sesión
        ((MauiApp1.App)Application.Current).Logout();
    }

    /// <summary>
    /// Pops this page's own Navigation, then replaces the whole main page with a new navigation
    /// root around MainPage, dropping this flyout shell.
    /// </summary>
    private async void OnLoginClicked()
    {
        // Navegar de regreso a la página de inicio de sesión
        await Navigation.PopToRootAsync();

        // Establecer la página raíz como la página de inicio de sesión
        Application.Current.MainPage = new NavigationPage(new MauiApp1.MainPage());
    }
}
