/*
 * Holds a card's name, number and expiry date, each as a string.
 */
namespace MauiApp1
{
    public class CardInfo
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public string ExpiryDate { get; set; }
    }
}
