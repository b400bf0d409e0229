/*
 * Holds product-list state in static fields shared across the app. addProduct appends to the
 * static ProductListFilter, not the instance field, so that collection must be assigned first.
 */
using TraceApp.Model;
using TraceApp.UserControl;

namespace TraceApp.StatiClass
{
    public class ProductFilter
    {
        public static CustomObservableCollections<ProductItem> ProductListFilter;
        public static bool PreventTorqueTextchanged;
        public static int ProductCount;
        public static string GifName;
        public static bool stopUpdating;

        public CustomObservableCollections<ProductItem> _ProductListFilter;
        public void addProduct(ProductItem product)
        {
            ProductListFilter.Add(product);
        }
    }
}
