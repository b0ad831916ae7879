/*
 * Builds the tabbed main menu with a products tab and a cart tab, passing the signed-in user's
 * email to each.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System.Net.Http;
using System.Net.Http.Headers;
namespace MauiApp1.Views;

public class MainMenuPage : TabbedPage
{
    private readonly string _correo;

    public MainMenuPage(string correo)
    {

        _correo = correo;


        Title = "Menú";
        BackgroundColor = Color.FromHex("#FFFFDEAD");

        var productsPage = new ProductsPage(_correo) { Title = "Productos" };
        var cartPage = new CartPage(_correo) { Title = "Carrito" };
    
        // Tab icons and selected and unselected colors are set only on iOS.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            productsPage.IconImageSource = "products_icon.png";
            cartPage.IconImageSource = "cart_icon.png";
            SelectedTabColor = Color.FromHex("#C94141");
            UnselectedTabColor = Colors.Gray;
            BarTextColor = Colors.Black;
        }
        Children.Add(productsPage);
        Children.Add(cartPage);
        BarBackgroundColor = Color.FromHex("#FFFFDEAD");
        // Set again outside the iOS branch so every platform gets black tab text.
        BarTextColor = Colors.Black;
    
    }

}
