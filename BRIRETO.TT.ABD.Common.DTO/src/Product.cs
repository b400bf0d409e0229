/*
 * Plain data holder describing a product by its id, name, description and article reference, all
 * strings.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class Product
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ArticleReference { get; set; }
    }
}
