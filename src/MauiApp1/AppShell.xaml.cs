/*
 * Shell subclass whose constructor only loads its XAML-defined layout through InitializeComponent.
 */
namespace MauiApp1
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
