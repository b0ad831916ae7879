/*
 * Checks which page the app opens on at start: the sign-in page with no session, or the home page
 * for a session stored in preferences.json or kept from an earlier start. It also checks the alert
 * for signing in with an empty field.
 */
namespace Tests;

public class StartTests : PhoneTest
{
    [Fact]
    public void WithoutStoredSessionTheSignInPageOpens()
    {
        var screen = Run("show");

        Assert.Contains("[Email: ]", screen);
        Assert.Contains("(Iniciar Sesión)", screen);
    }

    [Fact]
    public void StoredSessionOpensTheHomePageForThatEmail()
    {
        // The file is written before the first Run, and the phone only starts on that first
        // command, so it finds this session at start.
        File.WriteAllText(Path.Combine(DataDirectory, "preferences.json"), """{"IsLoggedIn":"True","UserEmail":"cliente@example.com"}""");

        Assert.Contains("(¡Nuevo Pedido!)", Run("show"));
        Assert.Contains("Perfil de cliente@example.com", Menu("Perfil") + Run("show"));
    }

    [Fact]
    public void SecondStartContinuesTheSessionOfTheFirst()
    {
        // Points the API at a state file in the data folder; the test expects the session to
        // survive restarting both the API and the app.
        Environment.SetEnvironmentVariable("API_STATE", Path.Combine(DataDirectory, "api-state.json"));
        StartApi();
        SignIn();

        StartApi();
        Restart();
        Assert.Contains("Cilindro 30 kg\nCilindro de gas LP de 30 kg.\nMXN 540.00", Run("tap ¡Nuevo Pedido!", "show"));
    }

    [Fact]
    public void SignInWithAnEmptyFieldAlerts()
    {
        // Only the email is typed, so the empty password triggers the alert.
        Assert.Contains("ALERT Error: Ingrese el correo y la contraseña", Run("type Email = cliente@example.com", "tap Iniciar Sesión"));
    }
}
