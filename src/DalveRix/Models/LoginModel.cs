/*
 * Carries Correo and Contraseña as two settable strings, with no validation.
 */
namespace DalveRix.Models
{
    public class LoginModel
    {
        public string Correo { get; set; }
        public string Contraseña { get; set; }
    }
}
