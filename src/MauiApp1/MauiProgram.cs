/*
 * Builds the app by registering App as the root application type and two OpenSans font files under
 * aliases usable as FontFamily names, then returns the built MauiApp.
 */
using Microsoft.Extensions.Logging;


namespace MauiApp1

{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            return builder.Build();
        }
    }
}
