/*
 * Flat order record: who ordered (Correo), the products as one string, payment method, delivery
 * address and phone, a decimal total, order and delivery timestamps, Estatus, TipoDescarga and
 * Observacion.
 */
using System;


namespace MauiApp1
{
    public class Orden
    {
        public int Id {  get; set; }
        public string Correo {  get; set; }
        public DateTime FechaHora { get; set; }
        public string Productos { get; set; }
        public string MetodoPago { get; set; }
        public string Calle { get; set; }
        public string Colonia { get; set; }
        public string NumeroExterior { get; set; }
        public string NumeroInterior { get; set; }
        public string Ciudad { get; set; }
        public string Celular { get; set; }
        /// <summary>
        /// Decimal keeps the money total exact, avoiding binary floating-point rounding.
        /// </summary>
        public decimal Total {  get; set; }
        public DateTime FechaEntrega {  get; set; }
        public string Estatus {  get; set; }
        public string TipoDescarga {  get; set; }   
        public string Observacion  { get; set; }
    }
}
