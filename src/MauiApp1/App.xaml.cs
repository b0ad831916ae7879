using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using DalveRix;

namespace MauiApp1
{
    public partial class App : Application
    {
        /// <summary>
        /// Set from outside this class; nothing shown here assigns it, so it stays null until some
        /// other code does.
        /// </summary>
        public static string DatabasePath { get; internal set; }

        public App()
        {
            InitializeComponent();

            bool isLoggedIn = Preferences.Get("IsLoggedIn", defaultValue: false);
            string userEmail = Preferences.Get("UserEmail", defaultValue: string.Empty);

            // Both keys must agree: a stored flag with an empty email falls back to the sign-in
            // screen.
            if (isLoggedIn && !string.IsNullOrEmpty(userEmail))
            {
                // Si el usuario ya ha iniciado sesión, redirige a la página de bienvenida
                MainPage = new NavigationPage(new HomePage(userEmail));
            }
            else
            {
                // Si el usuario no ha iniciado sesión, muestra la página de inicio de sesión
                MainPage = new NavigationPage(new MainPage());
            }
        }

        public void Logout()
        {
            // Limpia la información de inicio de sesión
            Preferences.Remove("UserEmail");
            // Removing both keys makes the next launch read the defaults false and empty, so
            // sign-in is shown.
            Preferences.Remove("IsLoggedIn");

            // Redirige a la página de inicio de sesión
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
