/*
 * Opens the side-menu items Formas de Pago, Aviso de privacidad and Contacto after sign-in and
 * checks what each shows or opens. Contacto depends on the signed-in user's city.
 */
using System.Net.Http.Json;

namespace Tests;

public class MenuTests : PhoneTest
{
    [Fact]
    public void FormasDePagoShowsItsThreePaymentOptions()
    {
        SignIn();

        Assert.Contains("== Formas de Pago ==\nGestión de Formas de Pago\nTarjeta de Crédito\nTarjeta de Debito\nEfectivo", Menu("Formas de Pago") + Run("show"));
    }

    [Fact]
    public void AvisoDePrivacidadOpensThePrivacyAddress()
    {
        SignIn();

        Assert.Contains("OPEN https://distribuidora.example/Inicio/index.php/avisodeprivacidad/", Menu("Aviso de privacidad"));
    }

    [Fact]
    public void ContactShowsThePhoneAndScheduleOfTheCity()
    {
        SignIn();

        var screen = Menu("Contacto") + Run("show");

        Assert.Contains("Teléfono para pedidos de\nChihuahua\n555 010 0001", screen);
        Assert.Contains("Lunes a Viernes:\n7:00 a 19:00", screen);

        // Registers a user with no Ciudad, so Contacto has no city to look up.
        Api().PostAsJsonAsync("C0610QM2S8S3QCBUS9OX/Pnxphipi", new { Correo = "sinciudad@example.com", Contraseña = "secreto1" }).Wait();
        Menu("Cerrar Sesión");
        SignIn("sinciudad@example.com");
        // Without a city, both the city and the phone number fall back to their placeholder texts.
        Assert.Contains("Teléfono para pedidos de\nCiudad no disponible\nNúmero no disponible", Menu("Contacto") + Run("show"));
    }
}
