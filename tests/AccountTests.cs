using SQLite;

namespace Tests;

public class AccountTests : PhoneTest
{
    [Fact]
    public void SignInOpensTheHomePageAndAWrongPasswordIsRefused()
    {
        // SignIn returns everything the three commands printed, so the alert only has to appear
        // somewhere in that text.
        Assert.Contains("ALERT Error: Correo o contraseña incorrectos", SignIn(contraseña: "otra"));

        // The failed attempt leaves the sign-in page open, so typing again overwrites both fields
        // before the second tap.
        SignIn();

        Assert.Contains("(¡Nuevo Pedido!)", Run("show"));
    }

    [Fact]
    public void RegisteringStoresTheUserAfterItsChecks()
    {
        Run("tap ¿Aún no tienes cuenta? Regístrate aquí.", "pick Ciudad = Juarez", "type Email = nuevo@example.com", "type Password = 123");
        // With a three-character password and an empty confirmation, the test expects the length
        // alert, not the mismatch alert.
        Assert.Contains("ALERT Alto: La contraseña debe tener al menos 6 caracteres", Run("tap Registrarse"));
        Assert.Contains("ALERT Alto: Las contraseñas no coinciden", Run("type Password = secreto2", "type Confirm Password = secreto3", "tap Registrarse"));

        var screen = Run("type Confirm Password = secreto2", "tap Registrarse", "show");

        Assert.Contains("ALERT Éxito: Registro exitoso", screen);
        Assert.Contains("Perfil de nuevo@example.com", screen);
        // Api sets the Authorization header only when the login succeeds, so a header here shows
        // the API stored the new user with this password.
        Assert.NotNull(Api("nuevo@example.com", "secreto2").DefaultRequestHeaders.Authorization);
    }

    [Fact]
    public void RegisteringATakenEmailIsRefused()
    {
        Run("tap ¿Aún no tienes cuenta? Regístrate aquí.", "pick Ciudad = Chihuahua", "type Email = cliente@example.com", "type Password = secreto9", "type Confirm Password = secreto9");

        Assert.Contains("ALERT Error: Correo ya registrado", Run("tap Registrarse"));
    }

    [Fact]
    public void TheProfileIsLoadedAndSavedOnceItsLadaIsValid()
    {
        SignIn();
        // Menu returns only what the two taps printed, so "show" is added to get the form's
        // fields.
        Assert.Contains("[Nombre: Ana]", Menu("Perfil") + Run("show"));

        // The 555 prefix is refused and 614, the Chihuahua lada in LibraryTests, is accepted.
        Assert.Contains("ALERT Error: Número inválido.", Run("type Número de Teléfono = 5551234567", "tap Guardar Cambios"));
        Assert.Contains("ALERT Éxito: Datos guardados correctamente.", Run("type Nombre = Berta", "type Número de Teléfono = 6149990000", "tap Guardar Cambios"));

        var screen = Menu("Perfil") + Run("show");
        Assert.Contains("[Nombre: Berta]", screen);
        Assert.Contains("[Número de Teléfono: 6149990000]", screen);
    }

    [Fact]
    public void EachProfileSaveReplacesTheLocalCopy()
    {
        SignIn();
        Menu("Perfil");
        Run("type Nombre = Berta", "tap Guardar Cambios");
        Menu("Perfil");
        Run("type Nombre = Carla", "tap Guardar Cambios");

        using var database = new SQLiteConnection(Path.Combine(DataDirectory, "clientdata.db3"));
        // Assert.Single fails if the two saves left two rows instead of the second replacing the
        // first.
        Assert.Equal("Carla", Assert.Single(database.Table<ClientData>().ToList()).Nombre);
    }

    [Fact]
    public void SigningOutAndDeletingTheAccountShowTheSignInPageAlsoOnTheNextStart()
    {
        SignIn();
        Menu("Cerrar Sesión");
        Assert.Contains("(Iniciar Sesión)", Run("show"));
        // After Restart, the next Run starts a new app on the same data folder, so the sign-in
        // page must come from stored state.
        Restart();
        Assert.Contains("(Iniciar Sesión)", Run("show"));

        SignIn();
        Menu("Perfil");
        // Deleting the account opens an unsubscribe address in the browser instead of showing a
        // page.
        Assert.Contains("OPEN https://tienda.example/Inicio/index.php/unsubscribe/", Run("tap Eliminar Cuenta"));
        Assert.Contains("(Iniciar Sesión)", Run("show"));
        Restart();
        Assert.Contains("(Iniciar Sesión)", Run("show"));
    }
}
