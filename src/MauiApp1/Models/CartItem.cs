/*
 * Holds one cart line: a name, a whole-number quantity and a double price.
 */
namespace MauiApp1.Models
{
    public class CartItem
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public double Price { get; set; }
    }
}
