/*
 * Builds a registration form in code, fills its city list from a web request each time the page
 * appears, and posts the entered account data as JSON. The constructor creates every control and
 * wires its events. OnAppearing calls LoadCitiesAsync, which replaces the city picker's items with
 * a sorted list headed by a placeholder entry. OnRegisterButtonClicked, reached from the button or
 * from completing the password entry, checks the fields in a fixed order and sends a RegisterModel
 * through the shared MainPage client. On success it stores the returned token and email in
 * Preferences and navigates onward. A flag re-enabled after three seconds blocks repeated
 * submissions.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System.Collections.Generic;
using Microsoft.Maui.Devices;
using MauiApp1.Views;
using DalveRix.Models;
using System.Threading.Tasks;
using System.Text.Json;

namespace MauiApp1
{
    public class RegisterPage : ContentPage
    {
        /// <summary>
        /// Assigned once in the constructor; the toggle handlers and OnRegisterButtonClicked rely
        /// on that and dereference these fields directly.
        /// </summary>
        private Entry? emailEntry;
        private Entry? passwordEntry;
        private Entry? confirmPasswordEntry;
        private Picker? countryPicker;
        private Picker? statePicker;
        private Picker? cityPicker;
        private Button? showPasswordButton;
        private Button? showConfirmPasswordButton;
        /// <summary>
        /// Reveal state of each password field; each toggle flips its flag and derives both
        /// IsPassword and the eye icon from it.
        /// </summary>
        private bool isPasswordVisible = false;
        private bool isConfirmPasswordVisible = false;
        /// <summary>
        /// Used only by LoadCitiesAsync with an absolute URL; registration goes through
        /// MainPage.httpClient with a relative path instead.
        /// </summary>
        private HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Cleared at the start of OnRegisterButtonClicked and set again only by
        /// EnableRegisterButtonAfterDelay. The button itself stays enabled the whole time; taps
        /// made while the flag is false simply return early.
        /// </summary>
        private bool isRegisterButtonEnabled = true;

        /// <summary>
        /// Creates the controls first, attaching each one's events as it is made, then nests them
        /// into one ScrollView and assigns grid columns last.
        /// </summary>
        public RegisterPage()
        {
            this.BackgroundColor = Color.FromHex("#FFFFDEAD");

            // Configurar el logo
            var logoImage = new Image
            {
                Source = "logop.png",
                WidthRequest = 550,
                HeightRequest = 150,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 20, 0, 20)
            };

            // Configurar el selector de país fijo como México
            countryPicker = new Picker
            {
                Title = "País",
                ItemsSource = new List<string> { "México" },
                SelectedIndex = 0,
                TextColor = Colors.Black,
                IsVisible = false // Ocultar el selector de país visualmente
            };

            // Configurar el selector de estado fijo como Chihuahua
            statePicker = new Picker
            {
                Title = "Estado",
                BackgroundColor = Color.FromHex("#FFFFDEAD"),
                ItemsSource = new List<string> { "Chihuahua" },
                SelectedIndex = 0,
                TextColor = Colors.Black,
                HeightRequest = 48, // Ajusta según el contenido
                MinimumHeightRequest = 48 // Opcional: Establece la altura mínima
            };

            // Configurar el selector de ciudad
            cityPicker = new Picker
            {
                Title = "Ciudad",
                BackgroundColor = Color.FromHex("#FFFFDEAD"),
                ItemsSource = new List<string> { "Selecciona una ciudad" },
                TextColor = Colors.Black,
                SelectedIndex = 0,
                HeightRequest = 48, // Ajusta según el contenido
                MinimumHeightRequest = 48 // Opcional: Establece la altura mínima
            };

            // Index 0 is the placeholder text. Picking it resets the selection to -1 and warns;
            // that reset fires this handler again, but the index is no longer 0, so it stops
            // there. A null SelectedItem is then rejected by the city check in
            // OnRegisterButtonClicked.
            cityPicker.SelectedIndexChanged += delegate
            {
                if (cityPicker.SelectedIndex == 0)
                {
                    cityPicker.SelectedIndex = -1;
                    DisplayAlert("Selección inválida", "Por favor, selecciona una ciudad válida.", "Aceptar");
                }
            };
            // Completing the email entry moves focus to the password entry rather than submitting.
            emailEntry = new Entry
            {
                Placeholder = "Email",
                PlaceholderColor = Colors.Black,
                Keyboard = Keyboard.Email,
                TextColor = Color.FromHex("#333333"),
                BackgroundColor = Colors.White,
                FontSize = 20
            };



            // Evento para pasar al campo de contraseña al presionar "Next" en el campo de email
            emailEntry.Completed += (sender, e) => passwordEntry?.Focus();
            emailEntry.HandlerChanged += (s, e) =>
            {
            };

            // Configurar Password Entry
            string passwordPlaceholder = DeviceInfo.Current.Platform == DevicePlatform.iOS
                ? "  Password"
                : "Password";

            // The placeholder was chosen just above: on iOS it gets two leading spaces, elsewhere
            // none. Otherwise the entry matches the email one but is masked.
            passwordEntry = new Entry
            {
                Placeholder = passwordPlaceholder,
                PlaceholderColor = Colors.Black,
                IsPassword = true,
                TextColor = Color.FromHex("#333333"),
                BackgroundColor = Colors.White,
                FontSize = 20
            };

            // Evento para pulsar registro al presionar "Next" en el campo de contraseña
            passwordEntry.Completed += (sender, e) => OnRegisterButtonClicked(sender, e);
            passwordEntry.HandlerChanged += (s, e) =>
            {
            };

            // Its text is compared with the password only in OnRegisterButtonClicked. Completing
            // the password entry already submits, so an empty confirmation at that point fails the
            // match check; an empty password is rejected earlier.
            confirmPasswordEntry = new Entry
            {
                Placeholder = "Confirm Password",
                PlaceholderColor = Colors.Black,
                IsPassword = true,
                TextColor = Color.FromHex("#333333"),
                BackgroundColor = Colors.White,
                FontSize = 20
            };

            // Placed in the Auto-width second column beside the password entry by the SetColumn
            // calls at the end of the constructor. The semantic description gives screen readers a
            // label, since the button shows only an image.
            showPasswordButton = new Button
            {
                ImageSource = "eye.png",
                WidthRequest = 70,
                HeightRequest = 50,
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            showPasswordButton.SetValue(SemanticProperties.DescriptionProperty, "Revelar/Esconder Contraseña");
            showPasswordButton.Clicked += ShowPasswordButton_Clicked;


            // Mirrors the password eye button but toggles the confirmation field through its own
            // flag.
            showConfirmPasswordButton = new Button
            {
                ImageSource = "eye.png",
                WidthRequest = 70,
                HeightRequest = 50,
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            showConfirmPasswordButton.SetValue(SemanticProperties.DescriptionProperty, "Ver/Cubrir Confirmar Contraseña");

            showConfirmPasswordButton.Clicked += ShowConfirmPasswordButton_Clicked;



            // Padding depends on Device.RuntimePlatform: 10 on iOS and 15 elsewhere.
            var registerButton = new Button
            {
                Text = "Registrarse",
                BackgroundColor = Color.FromHex("#C94141"),
                TextColor = Colors.Black,
                Margin = new Thickness(27, 8),
                CornerRadius = 15,
                Padding = Device.RuntimePlatform == Device.iOS
                    ? new Thickness(10) // Para iOS: borde estándar
                    : new Thickness(15), // Para Android: borde ajustado para mayor precisión
                FontSize = 18,
                BorderColor = Colors.Black,
                FontAttributes = FontAttributes.Bold,
                BorderWidth = 2
            };
            // This and the password entry's Completed event reach the same handler, so the
            // re-entry flag covers both routes.
            registerButton.Clicked += OnRegisterButtonClicked;



            // Crear footer con el enlace "Aviso de Privacidad"
            var privacyLink = new Label
            {
                Text = "Aviso de Privacidad",
                TextColor = Colors.Blue,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                GestureRecognizers =
        {
            new TapGestureRecognizer
            {
                // Tapping the footer label opens the privacy notice page through the platform
                // launcher.
                Command = new Command(async() =>
                {
                    // Abrir el enlace en el navegador predeterminado
                    await Launcher.OpenAsync("https://provider.example/Inicio/index.php/avisodeprivacidad/");
                })
            }
        }
            };

            // Envolver todo en un ScrollView para evitar que el contenido se corte
            var scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(20),
                    Spacing = 8,
                    BackgroundColor = Color.FromHex("#FFFFDEAD"),
                    Children =
                    {
                        logoImage,
                        new Label
                        {
                            Text = "Registro",
                            FontSize = 24,
                            HorizontalOptions = LayoutOptions.Center,
                            TextColor = Colors.Black
                        },
                        countryPicker,
                        new Label { Text = "Estado", FontSize = 16, TextColor = Colors.Black },
                        statePicker, // Añadido
                        new Label { Text = "Ciudad", FontSize = 16, TextColor = Colors.Black },
                        cityPicker,
                        new Label { Text = "Correo", FontSize = 16, TextColor = Colors.Black },
                        new Frame
                        {
                            Padding = new Thickness(13),
                            CornerRadius = 10,
                            BackgroundColor = Colors.White,
                            Content = emailEntry
                        },
                        new Label { Text = "Contraseña", FontSize = 16, TextColor = Colors.Black },
                        new Frame
                        {
                            Padding = Device.RuntimePlatform == Device.iOS
                                ? new Thickness(1) // Para iOS: borde estándar
                                : new Thickness(10), // Para Android: borde ajustado para mayor precisión
                            CornerRadius = 10,
                            BackgroundColor = Colors.White,
                            Content = new StackLayout
                            {
                                Children =
                                {
                                    new Label { FontSize=8, TextColor=Colors.Black, HorizontalOptions=LayoutOptions.EndAndExpand, GestureRecognizers={new TapGestureRecognizer{Command= new Command(() => { })}}},
                                    new Grid
                                    {
                                        ColumnDefinitions =
                                        {
                                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                            new ColumnDefinition { Width = GridLength.Auto }
                                        },
                                        Children =
                                        {
                                            passwordEntry,
                                            showPasswordButton
                                        }
                                    }
                                }
                            }
                        },
                        new Label { Text = "Confirmar Contraseña", FontSize = 16, TextColor = Colors.Black },
                        new Frame
                        {
                            Padding = Device.RuntimePlatform == Device.iOS
                                ? new Thickness(1) // Para iOS: borde estándar
                                : new Thickness(10), // Para Android: borde ajustado para mayor precisión
                            CornerRadius = 10,
                            BackgroundColor = Colors.White,
                            Content = new Grid
                            {
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition { Width = GridLength.Auto }
                                },
                                Children =
                                {
                                    confirmPasswordEntry,
                                    showConfirmPasswordButton
                                }
                            }
                        },
                        registerButton,
                        privacyLink
                    }
                }
            };

            // The whole form scrolls as one unit, so on small screens the lower fields stay
            // reachable.
            Content = scrollView;

            // Children added to these grids default to column 0. These calls move each eye button
            // into the Auto column, so the entry takes the remaining star width.
            Grid.SetColumn(passwordEntry, 0);
            Grid.SetColumn(showPasswordButton, 1);
            Grid.SetColumn(confirmPasswordEntry, 0);
            Grid.SetColumn(showConfirmPasswordButton, 1);
        }



        /// <summary>
        /// The first tap shows the text and eye_open.png; the second restores masking and eye.png.
        /// IsPassword is always the inverse of the flag.
        /// </summary>
        private void ShowPasswordButton_Clicked(object? sender, EventArgs e)
        {
            isPasswordVisible = !isPasswordVisible;
            passwordEntry.IsPassword = !isPasswordVisible;
            showPasswordButton.ImageSource = isPasswordVisible ? "eye_open.png" : "eye.png";
        }

        /// <summary>
        /// Same toggle as the password button, applied to the confirmation entry and its own flag.
        /// </summary>
        private void ShowConfirmPasswordButton_Clicked(object? sender, EventArgs e)
        {
            isConfirmPasswordVisible = !isConfirmPasswordVisible;
            confirmPasswordEntry.IsPassword = !isConfirmPasswordVisible;
            showConfirmPasswordButton.ImageSource = isConfirmPasswordVisible ? "eye_open.png" : "eye.png";
        }

        /// <summary>
        /// Cities reload on every appearance, including when returning from a pushed page.
        /// LoadCitiesAsync catches its own exceptions, so nothing escapes this async void override.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await LoadCitiesAsync();
        }

        /// <summary>
        /// Fetches a JSON array of city names, sorts it with the default string comparer and puts
        /// the placeholder first. Example: ["B","A"] becomes ["Selecciona una ciudad","A","B"]. A
        /// non-success status, an empty or null list, or any exception leaves the picker as it was
        /// and shows an alert.
        /// </summary>
        private async Task LoadCitiesAsync()
        {
            try
            {
                // Usar directamente la URL absoluta
                string requestUri = $"{ApiConfig.Url}/api5/api/YOUR_API_KEY/Ciudades";

                var response = await _httpClient.GetAsync(requestUri);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // A literal null body deserializes to null, which the next check treats like
                    // an empty list.
                    var ciudades = JsonConvert.DeserializeObject<List<string>>(json);

                    // An empty result keeps the current items, initially just the placeholder, so
                    // registration cannot pass the city check until a later load succeeds.
                    if (ciudades != null && ciudades.Count > 0)
                    {
                        ciudades.Sort();
                        // The placeholder must stay at index 0: the picker handler rejects that
                        // index and the registration check rejects that text.
                        ciudades.Insert(0, "Selecciona una ciudad");

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            cityPicker.ItemsSource = ciudades;
                            cityPicker.SelectedIndex = 0;
                        });
                    }
                    else
                    {
                        await DisplayAlert("Error", "No se encontraron ciudades", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "No se pudieron obtener las ciudades", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"Error al obtener las ciudades: {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Reached from the register button or from completing the password entry. The flag check
        /// is the only barrier against a second run while the first one awaits alerts or the
        /// server.
        /// </summary>
        private async void OnRegisterButtonClicked(object sender, EventArgs e)
        {
            if (!isRegisterButtonEnabled)
            {
                return; // Evita que se ejecute más de una vez
            }

            // Desactivar el botón de registro temporalmente
            isRegisterButtonEnabled = false;

            // Country and state come from single-item pickers preselected at index 0; the country
            // picker is hidden.
            var email = emailEntry.Text;
            var password = passwordEntry.Text;
            var confirmPassword = confirmPasswordEntry.Text;
            var country = countryPicker.SelectedItem?.ToString(); // Tomar el valor seleccionado
            var state = statePicker.SelectedItem?.ToString(); // Tomar el valor seleccionado
            var city = cityPicker.SelectedItem?.ToString();

            // Checks run in this order and stop at the first failure: city chosen, email present,
            // password present, email format, password length, confirmation match. Each failure
            // alerts and schedules the flag reset before returning.
            if (cityPicker.SelectedItem == null || cityPicker.SelectedItem.ToString() == "Selecciona una ciudad")
            {
                await DisplayAlert("Alto", "Ingresa tu ciudad", "OK");
                EnableRegisterButtonAfterDelay(); // Rehabilitar el botón con un retraso
                return;
            }

            if (string.IsNullOrWhiteSpace(email))
            {
                await DisplayAlert("Alto", "Ingresa tu correo", "OK");
                EnableRegisterButtonAfterDelay(); // Rehabilitar el botón con un retraso
                return;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                await DisplayAlert("Alto", "Ingresa tu contraseña", "OK");
                EnableRegisterButtonAfterDelay();
                return;
            }
            // The format check comes after the empty check, so IsValidEmail never receives null or
            // whitespace-only text.
            if (!IsValidEmail(email))
            {
                await DisplayAlert("Alto", "Por favor, ingresa un correo electrónico válido", "OK");
                EnableRegisterButtonAfterDelay();
                return;
            }
            // Length counts UTF-16 characters: "abc12" (5) is rejected and "abc123" (6) passes.
            if (password.Length < 6)
            {
                await DisplayAlert("Alto", "La contraseña debe tener al menos 6 caracteres", "OK");
                EnableRegisterButtonAfterDelay();
                return;
            }
            // A null confirmation never equals a non-empty password, so an untouched confirmation
            // field fails here.
            if (password != confirmPassword)
            {
                await DisplayAlert("Alto", "Las contraseñas no coinciden", "OK");
                EnableRegisterButtonAfterDelay();
                return;
            }


            // The email is lowercased only for the request; Preferences and ConfiguracionPage
            // receive it as typed.
            var registerData = new RegisterModel
            {
                Correo = email.ToLower(),
                Contraseña = password,
                Pais = country,
                Estado = state,
                Ciudad = city,
                TipoDescarga = "Web"

            };

            var json = JsonConvert.SerializeObject(registerData);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            try
            {

                // The relative "Register" path resolves against the shared client's BaseAddress.
                // Without one, PostAsync throws and the catch shows the message. The body is read
                // before the status check so the success branch can parse it.
                var response = await MainPage.httpClient.PostAsync($"Register", content);

                var responseContent = await response.Content.ReadAsStringAsync();

                // Every non-success status is reported as an already-registered email, whatever
                // the server's reason.
                if (response.IsSuccessStatusCode)
                {
                    // Invalid JSON throws into the catch below. A body without Token yields null,
                    // and the keys below are still written.
                    var registerResponse = JsonConvert.DeserializeObject<RegisterResponse>(responseContent);
                    var token = registerResponse?.Token;

                    // These keys record the session for later use; the email keeps its original
                    // casing here.
                    Preferences.Set("UserEmail", email);
                    Preferences.Set("IsLoggedIn", true);
                    Preferences.Set("AuthToken", token); // Guardar el token para futuras solicitudes

                    Preferences.Set("UserCity", city);
                    await DisplayAlert("Éxito", "Registro exitoso", "OK");
                    // Pushes rather than replaces, so going back returns to this page and
                    // OnAppearing reloads the cities.
                    await Navigation.PushAsync(new ConfiguracionPage(email));
                }
                else
                {
                    await DisplayAlert("Error", "Correo ya registrado", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"Error al registrarse: {ex.Message}", "OK");
            }
             // Rehabilitar el botón después de la operación
            finally
            {
                // Runs after success, rejection or exception alike, so the flag always comes back
                // three seconds later, even after navigating away.
                EnableRegisterButtonAfterDelay();
            }
        }

        /// <summary>
        /// Callers do not await this async void method, so they return at once and the flag flips
        /// back after the delay. Several calls can be pending together, but each one only sets the
        /// flag to true.
        /// </summary>
        private async void EnableRegisterButtonAfterDelay()
        {
            await Task.Delay(TimeSpan.FromSeconds(3)); // Espera 3 segundos
            isRegisterButtonEnabled = true; // Rehabilitar el botón
        }
        private bool IsValidEmail(string email)
        {
            // Expresión regular para validar el correo electrónico
            string emailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
            var regex = new System.Text.RegularExpressions.Regex(emailPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return regex.IsMatch(email);
        }

        public class LoginResponse
        {
            public string Token { get; set; }
        }

        /// <summary>
        /// Shape of the success body. Only Token is read, and Newtonsoft matches the property name
        /// without regard to case.
        /// </summary>
        public class RegisterResponse
        {
            public string Token { get; set; }
        }
    }
}
