/*
 * Product reference whose constructor sets the manufacturer to a fixed value.
 */
namespace TraceApp.Model
{
    public class ProductRef : ProductBase
    {
        public ProductRef()
        {
            Manufacturer = "Vendor";
        }
    }
}
