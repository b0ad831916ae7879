/*
 * Login page built entirely in code: the constructor lays out an email field, a password field
 * with a show/hide toggle, a login button, a tappable register link and a transparent loading
 * overlay. On start it reads the stored "UserEmail" preference and, if one is present, pushes
 * HomePage straight away. A login sends the normalized email and password as camelCase JSON to the
 * "Login" endpoint on the shared HttpClient. On success it saves the email, a logged-in flag and
 * the returned token in Preferences, which is the same "UserEmail" key the startup check reads,
 * and then makes HomePage the app's root page. Failures are shown as alerts, and the overlay stays
 * visible for the length of the request.
 */
using DalveRix.Models;
using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MauiApp1;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Read and normalized by OnLoginButtonClicked; pressing its Completed key moves focus to the
    /// password field.
    /// </summary>
    private Entry usernameEntry;
    private Entry passwordEntry;
    private Button showPasswordButton;
    /// <summary>
    /// Starts false to match the entry's initial IsPassword = true, so the first tap reveals the
    /// text.
    /// </summary>
    private bool isPasswordVisible = false;
    // Animación de carga
    private ActivityIndicator activityIndicator;
    // Capa de carga (overlay)
    private Grid loadingOverlay;
    /// <summary>
    /// Static, so every MainPage instance shares one client. The base address ends in "/", so the
    /// relative "Login" used by PostAsync is appended to the full path instead of replacing its
    /// last segment.
    /// </summary>
    public static readonly HttpClient httpClient = new HttpClient
    {
        BaseAddress = new Uri(ApiConfig.Url + "/api5/api/YOUR_API_KEY/")
    };

    /// <summary>
    /// Builds every control in code. The password entry is added to a two-column grid inside a
    /// Frame so the eye button can sit beside the text.
    /// </summary>
    public MainPage()
    {
        InitializeComponent();
        // Same colour as the stackLayout background, so the page and the form blend together.
        this.BackgroundColor = Color.FromHex("#FFFFDEAD");

        // Ocultar la barra de navegación en esta página
        NavigationPage.SetHasNavigationBar(this, false);

        // Verifica si el usuario ya ha iniciado sesión y redirige a HomePage si es correcto
        CheckIfUserIsAuthenticated();

        // Modificar el campo de correo
        usernameEntry = new Entry
        {
            Placeholder = "Email",
            PlaceholderColor = Colors.Black,
            Keyboard = Keyboard.Email,
            TextColor = Color.FromHex("#333333"),
            BackgroundColor = Colors.White,
            FontSize = 20,
        };
        // Gives screen readers a spoken name, since the visible "Correo" label is a separate
        // element.
        AutomationProperties.SetIsInAccessibleTree(usernameEntry, true);
        AutomationProperties.SetName(usernameEntry, "Introduce tu correo electrónico");
        // The lambda reads the passwordEntry field only when the event fires, so it works even
        // though passwordEntry is assigned further down.
        usernameEntry.Completed += (sender, e) => passwordEntry.Focus();
        usernameEntry.HandlerChanged += (s, e) =>
        {
        };

        // Modificar el campo de contraseña
        passwordEntry = new Entry
        {
            Placeholder = DeviceInfo.Current.Platform == DevicePlatform.iOS ? "  Password" : "Password",
            PlaceholderColor = Colors.Black,
            IsPassword = true,
            TextColor = Color.FromHex("#333333"),
            BackgroundColor = Colors.White,
            FontSize = 20,
        };
        AutomationProperties.SetIsInAccessibleTree(passwordEntry, true);
        AutomationProperties.SetName(passwordEntry, "Introduce tu contraseña");
        // Reuses the button's handler. The handler ignores sender, so it does not matter that the
        // entry is passed instead of the button.
        passwordEntry.Completed += (sender, e) => OnLoginButtonClicked(sender, e); // Llamar al evento de login al presionar Enter en Android o el botón Go en iOS
        passwordEntry.HandlerChanged += (s, e) =>
        {
        };

        // Botón para mostrar/ocultar la contraseña
        showPasswordButton = new Button
        {
            ImageSource = "eye.png", // Imagen de ojo cerrado
            WidthRequest = 70,
            HeightRequest = 50,
            BackgroundColor = Colors.Transparent,
        };
        showPasswordButton.HorizontalOptions = LayoutOptions.End;
        showPasswordButton.VerticalOptions = LayoutOptions.Center;
        // Puts the eye button in the grid's Auto-width column, next to the star column that holds
        // passwordEntry.
        Grid.SetColumn(showPasswordButton, 1);
        showPasswordButton.SetValue(SemanticProperties.DescriptionProperty, "Mostrar/Ocultar Contraseña");
        showPasswordButton.Clicked += ShowPasswordButton_Clicked;

        // Botón de inicio de sesión
        var loginButton = new Button
        {
            Text = "Iniciar Sesión",
            BackgroundColor = Color.FromHex("#C94141"),
            TextColor = Colors.Black,
            Margin = new Thickness(25, 1),
            CornerRadius = 15,
            Padding = new Thickness(10),
            FontSize = 18,
            BorderColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            BorderWidth = 2,
        };
        // Both this button and the password field's Completed key run the same login flow.
        loginButton.Clicked += OnLoginButtonClicked;

        // Animación de carga
        activityIndicator = new ActivityIndicator
        {
            IsVisible = false,
            IsRunning = false,
            Color = Colors.Black,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };

        // Etiqueta para crear nuevo usuario
        var registerLabel = new Label
        {
            Text = "¿Aún no tienes cuenta? Regístrate aquí.",
            TextColor = Colors.Black,
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 15,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(2, 1),
            FontAutoScalingEnabled = false,
            LineBreakMode = LineBreakMode.NoWrap
        };
        // A Label has no Clicked event, so a tap gesture is what opens the registration page.
        var registerTap = new TapGestureRecognizer(); // si se toca el texto se dirige a la página de registro
        registerTap.Tapped += OnRegisterButtonClicked;
        registerLabel.GestureRecognizers.Add(registerTap);

        var logoImage = new Image
        {
            Source = "logop.png",
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center
        };

        // Both branches currently set the same 300x200 size.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            logoImage.WidthRequest = 300;
            logoImage.HeightRequest = 200;
        }
        else
        {
            logoImage.WidthRequest = 300;
            logoImage.HeightRequest = 200;
        }

        // Children appear top to bottom: logo, email caption and frame, password caption and
        // frame, then the login button and the register link.
        var stackLayout = new StackLayout
        {
            Padding = new Thickness(20),
            Spacing = 6,
            BackgroundColor = Color.FromHex("#FFFFDEAD"),
            Children =
                {
                    logoImage,
                    new Label { Text = "Correo", FontSize = 16, TextColor = Colors.Black }, // Título para el campo de correo
                        new Frame
                        {
                            CornerRadius = 10,
                            Padding = Device.RuntimePlatform == "iOS"? new Thickness(13):new Thickness(5),
                            BackgroundColor = Colors.White,
                            Content = usernameEntry
                        },
                    new Label { Text = "Contraseña", FontSize = 16, TextColor = Colors.Black }, // Título para el campo de contraseña
                    // Envolvemoss la contraseña en un marco para simular un emtry independiente
                    new Frame
                    {
                        CornerRadius = 10,
                        Padding = Device.RuntimePlatform == "iOS"? new Thickness(1):new Thickness(-2),
                        BackgroundColor = Colors.White,
                        Content = new StackLayout
                        {
                            Children = {
                                new Label {
                                    FontSize = 8,
                                    TextColor = Colors.Black,
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    GestureRecognizers = {
                                        new TapGestureRecognizer
                                            {
                                                Command = new Command(() =>
                                                 {})
                                            }
                                        }
                                   },
                                new Grid{
                                    ColumnDefinitions = {
                                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                                        new ColumnDefinition {Width = GridLength.Auto}

                                    },
                                    Children = { passwordEntry, showPasswordButton }
                                }
                            }
                        }
                    },
                    new StackLayout {
                        Spacing = 10,
                        Children = { loginButton, registerLabel } }
                }
        };

        // Contenedor principal con capa de carga
        loadingOverlay = new Grid
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            IsVisible = false,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Children = { new ActivityIndicator
            {
                    // This spinner is always running, so showing or hiding loadingOverlay is
                    // enough to control it.
                    Color = Colors.Red,
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
            }
        }
        };

        // Both children share the single cell. loadingOverlay is added last, so it is drawn on top
        // of the form.
        this.Content = new Grid
        {
            Children = { stackLayout, loadingOverlay }
        };
    }

    /// <summary>
    /// Each tap flips the flag and sets IsPassword to its opposite, so the text and the icon stay
    /// in sync.
    /// </summary>
    private void ShowPasswordButton_Clicked(object sender, EventArgs e)
    {
        // Alterna la visibilidad de la contraseña
        isPasswordVisible = !isPasswordVisible;
        passwordEntry.IsPassword = !isPasswordVisible;

        // Cambia el icono del botón según el estado de visibilidad
        showPasswordButton.ImageSource = isPasswordVisible ? "eye_open.png" : "eye.png";
    }

    /// <summary>
    /// Treats any non-empty stored email as a valid session; the stored token is not checked here.
    /// Because it is async void and started from the constructor, the constructor does not wait for
    /// the push, and MainPage stays underneath HomePage on the navigation stack.
    /// </summary>
    private async void CheckIfUserIsAuthenticated()
    {
        string email = Preferences.Get("UserEmail", null);

        if (!string.IsNullOrEmpty(email)) // Usuario ya autenticado
        {
            await Navigation.PushAsync(new HomePage(email));
        }
    }

    // Evento para el botón de login
    private async void OnLoginButtonClicked(object sender, EventArgs e)
    {
        string correo = usernameEntry.Text?.Trim().ToLower();
        string password = passwordEntry.Text;

        // The password is not trimmed, so a password made only of spaces passes this check and is
        // sent as typed.
        if (string.IsNullOrEmpty(correo) || string.IsNullOrEmpty(password))
        {
            await DisplayAlert("Error", "Ingrese el correo y la contraseña", "OK");
            return;
        }

        // Se construye el JSON con los datos del formulario de iniciar sesión
        var loginModel = new LoginModel
        {
            Correo = correo.ToLower().Trim(),
            Contraseña = password
        };

        // Serializar el loginModel a JSON
        var json = JsonConvert.SerializeObject(loginModel, new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        });

        // Crear el contenido de la solicitud
        var content = new StringContent(json, Encoding.UTF8, "application/json");

        // The overlay is shown only after validation, so the early return never leaves it visible.
        // The finally block hides it again on every other path.
        ShowLoading(true);

        try
        {
            // Llamar a la API
            var response = await httpClient.PostAsync("Login", content);
            // The body is read before the status check but is only used on success.
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // Deserializar la respuesta JSON a un modelo de respuesta de login
                var loginResponse = JsonConvert.DeserializeObject<RegisterPage.LoginResponse>(responseContent);
                // The token is null if the body deserializes to null or carries no token.
                string token = loginResponse?.Token;

                // Guardar el email y el token en Preferences
                Preferences.Set("UserEmail", correo.Trim().ToLower());
                Preferences.Set("IsLoggedIn", true);
                // After saving, the app's MainPage is replaced rather than a page being pushed, so
                // the login page is no longer on the back stack.
                Preferences.Set("AuthToken", token);

                // Redirigir al usuario a la página de inicio
                Microsoft.Maui.Controls.Application.Current.MainPage = new NavigationPage(new HomePage(correo));
            }
            else
            {
                // Any non-success status, whatever its code, is reported as wrong credentials.
                await DisplayAlert("Error", "Correo o contraseña incorrectos", "OK");
            }
        }
        catch (HttpRequestException ex)
        {
            // Raised by HttpClient for connection or DNS failures. It is caught before the general
            // Exception handler so it gets its own message.
            await DisplayAlert("Error", $"Problema de red: {ex.Message}", "OK");
        }
        catch (TaskCanceledException)
        {
            // HttpClient signals a timeout by raising TaskCanceledException, hence the timeout
            // wording.
            await DisplayAlert("Error", "Tiempo de espera agotado al intentar conectarse con la API", "OK");
        }
        catch (Exception ex)
        {
            // Catches anything else, including JSON deserialization errors on a success response.
            await DisplayAlert("Error", $"Error al iniciar sesión: {ex.Message}", "OK");
        }
        finally
        {
            // Runs after whichever branch or alert has finished, so the overlay always closes.
            ShowLoading(false);
        }
    }

    /// <summary>
    /// Only toggles the overlay's visibility.
    /// </summary>
    private void ShowLoading(bool show)
    {
        loadingOverlay.IsVisible = show;
    }

    private async void OnRegisterButtonClicked(object sender, EventArgs e)
    {
        // Pushes the page, so the back button returns to this login page.
        await Navigation.PushAsync(new RegisterPage());
    }
}
