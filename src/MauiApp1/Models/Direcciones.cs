/*
 * Address record: data annotations mark Id as the key and every string except NumeroInterior as
 * required, so annotation-based validation rejects records missing those fields; Predeterminado is
 * an unannotated bool.
 */
using System.ComponentModel.DataAnnotations;

namespace MauiApp1.Models
{
    public class Direcciones
    {
        [Key]
        public int Id { get; set; }

        [Required]
        public string Correo { get; set; }

        [Required]
        public string NombreDireccion { get; set; }

        [Required]
        public string Celular { get; set; }

        [Required]
        public string Calle { get; set; }

        [Required]
        public string Colonia { get; set; }

        [Required]
        public string NumeroExterior { get; set; }

        public string NumeroInterior { get; set; }

        [Required]
        public string CodigoPostal { get; set; }

        [Required]
        public string Ciudad { get; set; }

        public bool Predeterminado { get; set; }
    }
}
