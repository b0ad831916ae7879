/*
 * Plain data holder for a customer's name parts, phone, city and email, with no behavior or
 * validation.
 */
namespace MauiApp1.Models
{
    public class Cliente
    {
        public string Nombre { get; set; }
        public string ApellidoPaterno { get; set; }
        public string ApellidoMaterno { get; set; }
        public string Celular { get; set; }
        public string Ciudad { get; set; }
        public string Correo { get; set; }

    }
}
