/*
 * Abstract base that gives every product an image name, manufacturer, EAN and article reference.
 */
namespace TraceApp.Model
{
    public abstract class ProductBase
    {
        //image associated with the product
        public string ImageName { get; set; }

        public string Manufacturer { get; set; }

        public string EAN { get; set; }

        public string ArticleRef { get; set; }
    }
}
