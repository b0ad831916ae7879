/*
 * Tests the address list, its default mark, locating a new address by GPS, and editing an existing
 * address. Addresses are seeded or changed through the API replacement and then read back from the
 * phone's screen text. Location comes from the PHONE_LOCATION variable.
 */
using System.Net.Http.Json;

namespace Tests;

public class AddressTests : PhoneTest
{
    [Fact]
    public void TheAddressListSetsTheDefault()
    {
        // Adds a second address through the API before sign-in, so the list opens with two entries
        // and the first one marked as default.
        Api().PostAsJsonAsync("C0017XG3L9B2KQWJZ4VP/Direcciones/cliente@example.com", new { NombreDireccion = "Trabajo", Celular = "6149998877", Calle = "Calle Dos", Colonia = "Norte", NumeroExterior = "5", CodigoPostal = "31100", Ciudad = "Chihuahua" }).Wait();
        SignIn();
        Assert.Contains("Casa\n[x]", Menu("Direcciones") + Run("show"));

        // "check 2" marks the second entry; "back" leaves the page so that reopening it reloads
        // the list.
        Run("check 2", "back");

        var screen = Menu("Direcciones") + Run("show");
        Assert.Contains("Casa\n[ ]", screen);
        Assert.Contains("Trabajo\n[x]", screen);

        // With the API stopped, the request to change the default fails and the phone has to show
        // its error alert.
        StopApi();
        Assert.Contains("ALERT Error: No se pudo establecer la dirección predeterminada", Run("check 1"));
    }

    [Fact]
    public void ANewAddressIsLocatedAndSavedOnceItsLadaIsValid()
    {
        SignIn();
        Menu("Direcciones");
        Run("tap Agregar nueva Dirección");
        Assert.Contains("ALERT Error: No se pudo obtener la ubicación actual.", Run("tap ubicacion.png"));
        // The variable is set after the phone has started, and the test expects the next tap to
        // use it.
        Environment.SetEnvironmentVariable("PHONE_LOCATION", "25.54,-103.41");
        Assert.Contains("ALERT Ciudad no disponible", Run("tap ubicacion.png"));
        Environment.SetEnvironmentVariable("PHONE_LOCATION", "31.69,-106.42");
        Assert.Contains("[Calle: Avenida 16 de Septiembre]", Run("tap ubicacion.png", "show"));

        Run("type Nombre De Direccion = Trabajo", "type Colonia = Norte", "type Número de Teléfono = 5551234567");
        // As in the profile, the 555 prefix is refused and 614 is accepted.
        Assert.Contains("ALERT Error: Número inválido.", Run("tap Guardar ubicación"));
        Assert.Contains("ALERT Éxito: Datos guardados correctamente.", Run("type Número de Teléfono = 6149998877", "tap Guardar ubicación"));

        Assert.Contains("📌 Avenida 16 de Septiembre, Norte", Run("show"));
    }

    [Fact]
    public void EditingAnAddressSavesIt()
    {
        SignIn();
        Menu("Direcciones");

        Assert.Contains("ALERT Éxito: Dirección actualizada correctamente.", Run("tap ✏️ Editar", "type Calle = Calle Nueva", "tap Guardar ubicación"));

        Assert.Contains("📌 Calle Nueva, Centro", Run("show"));
    }
}
