using System.ComponentModel;

namespace MauiApp1.Models
{
    public class Producto : INotifyPropertyChanged
    {
        /// <summary>
        /// Cart matches entries by Name, so it serves as identity there.
        /// </summary>
        public string Name { get; set; }
        public decimal Price { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string Type { get; set; }
        public bool IsEstacionario { get; set; }
        public decimal QuantityE { get; set; }
        /// <summary>
        /// Starts at 1, the lowest value the setter allows.
        /// </summary>
        private int _quantity = 1;
        public int Quantity
        {
            get => _quantity;
            // Values are clamped to 1–5: 0 becomes 1 and 8 becomes 5. The event fires on every
            // set, even when the value is unchanged.
            set
            {
                if (value < 1)
                {
                    _quantity = 1; // Establecer el valor mínimo en 1 sin uso recursivo de la propiedad Quantity
                }
                else if (value > 5)
                {
                    _quantity = 5; // Establecer el valor máximo en 5 sin uso recursivo de la propiedad Quantity
                }
                else if (_quantity != value)
                {
                    _quantity = value; // Asignar el valor sin usar la propiedad Quantity de nuevo
                }

                OnPropertyChanged(nameof(Quantity)); // Notificar cambios si es necesario
            }
        }
        /// <summary>
        /// Only Quantity raises PropertyChanged, so changing other properties won't refresh
        /// bindings.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;

        // Implementación de la interfaz INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
