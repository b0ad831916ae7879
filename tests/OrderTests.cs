/*
 * Covers the order flow: the product list for each city, the cart, checkout, and the order
 * history. Tests sign in, shop through the Productos and Carrito tabs, and then check the screen
 * and the orders stored by the API. Some tests change the API's data first, either by registering
 * users in other cities or by restarting the API on an edited copy of data.json. CartPages reads
 * the Cart class's private event by reflection to count how many pages still follow the cart.
 */
using System.Net.Http.Json;
using System.Reflection;
using MauiApp1.Models;

namespace Tests;

public class OrderTests : PhoneTest
{
    [Fact]
    public void TheCityProductsAreAddedToTheCart()
    {
        SignIn();
        var products = Run("tap ¡Nuevo Pedido!", "show");
        Assert.Contains("Cilindro 30 kg\nCilindro de gas LP de 30 kg.\nMXN 540.00", products);
        Assert.Contains("Estacionario\nLlenado de tanque estacionario, precio por litro.\nMXN 11.50", products);

        // "step 1 = 2" sets the first quantity stepper to 2, so the cart holds 2 × 540 = 1,080.
        Assert.Contains("ALERT Carrito de Compras: Cilindro 30 kg ha sido agregado al carrito.", Run("step 1 = 2", "tap Agregar al carrito"));

        var cart = Run("tab Carrito", "show");
        Assert.Contains("Cilindro 30 kg\nMXN 540.00\n2", cart);
        Assert.Contains("Total: MXN 1,080.00", cart);

        // A closed cart page no longer follows the cart.
        int pages = CartPages();
        Assert.Contains("Total: MXN 1,080.00", Run("tap Menu", "tap Inicio", "tap ¡Nuevo Pedido!", "tab Carrito", "show"));
        Assert.Equal(pages, CartPages());
    }

    /// <summary>
    /// Reads the backing field of the private static CartUpdated event; no handlers gives a null
    /// field and a count of 0.
    /// </summary>
    static int CartPages() =>
        (typeof(Cart).GetField("CartUpdated", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) as Delegate)?.GetInvocationList().Length ?? 0;

    [Fact]
    public void TheCityFlagsHideOrDisableTheProducts()
    {
        // Users registered in Juarez and Delicias, whose city flags change what the product page
        // shows.
        Api().PostAsJsonAsync("C0610QM2S8S3QCBUS9OX/Pnxphipi", new { Correo = "juarez@example.com", Contraseña = "secreto1", Ciudad = "Juarez" }).Wait();
        Api().PostAsJsonAsync("C0610QM2S8S3QCBUS9OX/Pnxphipi", new { Correo = "delicias@example.com", Contraseña = "secreto1", Ciudad = "Delicias" }).Wait();

        SignIn("juarez@example.com");
        var juarez = Run("tap ¡Nuevo Pedido!", "show");
        Assert.Contains("Alta demanda", juarez);
        Assert.Contains("Cilindro 45 kg", juarez);
        Assert.DoesNotContain("Estacionario", juarez);

        Restart();
        // Removes the stored session from the Juarez sign-in, so the new app opens on the sign-in
        // page.
        File.Delete(Path.Combine(DataDirectory, "preferences.json"));
        SignIn("delicias@example.com");
        var delicias = Run("tap ¡Nuevo Pedido!", "show");
        Assert.Contains("Por el momento no hay servicio en tu ciudad.", delicias);
        Assert.Contains("(Agregar al carrito) disabled", delicias);
        Assert.Contains("? Agregar al carrito is disabled", Run("tap Agregar al carrito"));
    }

    [Fact]
    public void TheTankFillTakesAPositiveAmountAndASecondAddKeepsTheNewOne()
    {
        SignIn();
        // "#3" taps the third button labelled Agregar al carrito, the tank fill's; an empty amount
        // is refused.
        Assert.Contains("ALERT Importe inválido", Run("tap ¡Nuevo Pedido!", "tap Agregar al carrito#3"));
        Assert.Contains("ALERT Importe inválido", Run("type Importe en pesos = -5", "tap Agregar al carrito#3"));

        // Leaving the products tab and coming back between the two adds checks that the second add
        // is not merged with the first.
        Run("type Importe en pesos = 500", "tap Agregar al carrito#3", "tab Carrito", "tab Productos");
        Run("type Importe en pesos = 800", "tap Agregar al carrito#3");

        // The total is 800, not 500 + 800 = 1,300, so the second add replaced the first amount.
        Assert.Contains("Total: MXN 800.00", Run("tab Carrito", "show"));
    }

    [Fact]
    public void CheckoutOfOneKindStoresTheOrderAndEmptiesTheCart()
    {
        SignIn();
        // Puts one 30 kg cylinder and a 500-peso tank fill in the cart, so checkout has to refuse
        // the mix.
        Run("tap ¡Nuevo Pedido!", "tap Agregar al carrito", "type Importe en pesos = 500", "tap Agregar al carrito#3", "tab Carrito");
        Assert.Contains("ALERT Error: No puedes proceder con Cilindros y Estacionarios", Run("tap Confirmar Productos"));

        // "Eliminar#2" removes the second cart row, the tank fill, and leaves only the cylinder.
        Run("tap Eliminar#2", "tap Confirmar Productos");
        // Confirming before "check 1" marks an address gives the warning instead of placing the
        // order.
        Assert.Contains("ALERT Advertencia: Verifica que los datos son correctos", Run("tap Confirmar Pedido"));
        Assert.Contains("ALERT Pago: Pedido confirmado con éxito.", Run("check 1", "tap Confirmar Pedido"));

        Assert.Contains("El carrito de compras está vacío", Run("show"));
        var orden = Api().GetFromJsonAsync<List<MauiApp1.Orden>>("O001X8Z7V3N6QWL5R2JK").Result.Last();
        // The newest stored order holds the one 540 cylinder, is still Pendiente, and carries the
        // street of the customer's address.
        Assert.Equal(("cliente@example.com", "Pendiente", 540m, "Avenida Independencia"), (orden.Correo, orden.Estatus, orden.Total, orden.Calle));
    }

    [Fact]
    public void AnOrderInATimeZoneThePhoneDoesNotKnowEndsInAnAlert()
    {
        var data = Path.Combine(DataDirectory, "data.json");
        // Renames the city's time zone in a copy of the API data to one the phone cannot resolve,
        // then restarts the API on it.
        File.WriteAllText(data, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")).Replace("America/Chihuahua", "America/Chihuahua_Centro"));
        StartApi(data);
        SignIn();
        Run("tap ¡Nuevo Pedido!", "tap Agregar al carrito", "tab Carrito", "tap Confirmar Productos", "check 1");

        // Only the start of the message is checked, since the rest carries the error's own text.
        Assert.Contains("ALERT Error: Error al procesar el pedido: ", Run("tap Confirmar Pedido"));
    }

    [Fact]
    public void TheHistoryShowsTheOrdersAndCancelsAPendingOneOnceConfirmed()
    {
        // Posts a pending 810 order for today, so the history holds a pending order that can be
        // cancelled.
        Api().PostAsJsonAsync("O001X8Z7V3N6QWL5R2JK", new MauiApp1.Orden { Correo = "cliente@example.com", Productos = "Cilindro 45 kg (Cantidad: 1, Precio: 810 MXN)", Total = 810, FechaEntrega = DateTime.Today, Estatus = "Pendiente", Ciudad = "Chihuahua" }).Wait();
        SignIn();

        var history = Menu("Historial") + Run("show");
        Assert.Contains("ALERT Notificación: ¡Tu pedido ha sido entregado!", history);
        Assert.Contains("Estatus: Entregado", history);
        Assert.Contains("Estatus: Pendiente\n(Cancelar)", history);

        // "answer no" sets the reply to the confirmation the tap raises, so the order stays
        // pending; "answer yes" then cancels it.
        Assert.Contains("Estatus: Pendiente", Run("answer no", "tap Cancelar", "show"));
        Assert.Contains("ALERT Éxito: El pedido ha sido cancelado.", Run("answer yes", "tap Cancelar"));
        Assert.Contains("Estatus: Cancelado por el cliente", Run("show"));
    }
}
