/*
 * Keeps one shared in-memory cart for the whole app, keyed by product Name, and raises CartUpdated
 * after changes so views can refresh.
 */
namespace MauiApp1.Models
{
    public static class Cart
    {
        private static List<Producto> _productsInCart = new List<Producto>();

        public static event EventHandler CartUpdated;

        /// <summary>
        /// A product whose Name is already present is not added again; its Quantity and QuantityE
        /// are copied onto the stored instance instead.
        /// </summary>
        public static void AddProductToCart(Producto product)
        {
            var existingProduct = _productsInCart.FirstOrDefault(p => p.Name == product.Name);
            if (existingProduct != null)
            {
                existingProduct.Quantity = product.Quantity;
                existingProduct.QuantityE = product.QuantityE;
            }
            else
            {
                _productsInCart.Add(product);
            }
            OnCartUpdated();
        }

        /// <summary>
        /// Raises CartUpdated even when no product with that Name was found.
        /// </summary>
        public static void RemoveProductFromCart(Producto product)
        {
            var existingProduct = _productsInCart.FirstOrDefault(p => p.Name == product.Name);
            if (existingProduct != null)
            {
                _productsInCart.Remove(existingProduct);
            }
            OnCartUpdated();
        }

        /// <summary>
        /// Returns the backing list itself, so callers see later changes.
        /// </summary>
        public static IEnumerable<Producto> GetProductsInCart()
        {
            return _productsInCart;
        }

        public static void ClearCart()
        {
            _productsInCart.Clear();
            OnCartUpdated();
        }

        /// <summary>
        /// Floors the quantity at 1 here, and Producto's setter caps it at 5: 0 becomes 1, 9
        /// becomes 5. Nothing is raised if the Name is absent.
        /// </summary>
        public static void UpdateProductQuantity(Producto product, int quantity)
        {
            var existingProduct = _productsInCart.FirstOrDefault(p => p.Name == product.Name);


            if (existingProduct != null)
            {
                existingProduct.Quantity = Math.Max(quantity, 1);
                OnCartUpdated();
            }
        }

        /// <summary>
        /// Example: 12.50×2 + 3.00×1 = 28.00; an empty cart gives 0.
        /// </summary>
        public static decimal GetTotalPrice()
        {
            return _productsInCart.Sum(p => p.Price * p.Quantity);
        }

        public static bool IsCartEmpty()
        {
            return !_productsInCart.Any();
        }

        /// <summary>
        /// Sender is null because the class is static.
        /// </summary>
        private static void OnCartUpdated()
        {
            CartUpdated?.Invoke(null, EventArgs.Empty);
        }
    }
}
