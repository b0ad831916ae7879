#if ANDROID
using Android.Widget;
using static Android.Provider.Telephony;
#endif
using Microsoft.Maui.Layouts;
using System;
using Microsoft.Maui.Graphics;

namespace MauiApp1.Views;

public class SizeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is string size)
        {
            switch (size)
            {
                case "Cilindro30":
                    return 80;
                case "Cilindro45":
                    return 100;
                default:
                    return 100; // Valor predeterminado
            }
        }
        return 100;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
public class CiudadConfig
{
    public string ciudad { get; set; }
    public bool habilitado { get; set; }
    public bool demanda { get; set; }
    public bool cilindros { get; set; }
    public bool estacionario { get; set; }
}

#region VERIFICATION PAGE
public class VerificationPage : ContentPage
{
    private string userEmail;
    private Entry verificationCodeEntry;
    private Button verifyButton;

    public VerificationPage(string email)
    {
        userEmail = email;
        NavigationPage.SetHasBackButton(this, false);

        verificationCodeEntry = new Entry
        {
            Placeholder = "Código de verificación",
            TextColor = Colors.Black,
            BackgroundColor = Colors.White,
            FontSize=20,
            Keyboard = Keyboard.Numeric
        };

        verifyButton = new Button
        {
            Text = "Verificar",
            BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex("#C94141"),
            TextColor = Colors.Black,
            Margin = new Thickness(20, 5),
            CornerRadius = 10,
            Padding = new Thickness(10),
            FontSize=16
        };
        verifyButton.Clicked += OnVerifyButtonClicked;

        Content = new StackLayout
        {
            Padding = new Thickness(20),
            Spacing = 10,
            BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex("#FFFFDEAD"),
            Children =
            {
                new Image
                {
                    Source = "logop.png",
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 20),
                    WidthRequest = 550,
                    HeightRequest = 350,
                    Aspect = Aspect.AspectFit
                },
                new Label { Text = "Introduce el código de verificación enviado a tu correo", FontSize = 16, TextColor = Colors.Black },
                new Frame { CornerRadius = 10, Padding = new Thickness(10), BackgroundColor = Colors.White, Content = verificationCodeEntry },
                verifyButton
            }
        };
    }

    private async void OnVerifyButtonClicked(object sender, EventArgs e)
    {
        string codeEntered = verificationCodeEntry.Text;

        bool isVerified = true;

        if (isVerified)
        {
            await Navigation.PushAsync(new ConfiguracionPage(userEmail));
        }
        else
        {
            await DisplayAlert("Error", "Código de verificación incorrecto.", "OK");
        }
    }
}
#endregion
