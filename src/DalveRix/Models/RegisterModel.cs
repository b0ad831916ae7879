/*
 * Carries registration values as settable string properties, with no validation or other logic.
 */
namespace DalveRix.Models
{
    public class RegisterModel
    {
        public string Correo { get; set; }
        public string? Contraseña { get; set; }

        /// <summary>
        /// Nothing here checks that it matches Contraseña.
        /// </summary>
        public string? ConfirmarContraseña { get; set; }

        public string? Pais { get; set; }
        public string? Ciudad { get; set; }
        public string? Estado { get; set; }
        public string TipoDescarga { get; set; }
    }
}
