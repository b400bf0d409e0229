/*
 * Product with Name, Druck, SDR, Dimension and Material, whose constructor sets a fixed
 * manufacturer and whose text form spans three lines.
 */
using System.Text;

namespace TraceApp.Model
{
    public class GFProduct : ProductBase
    {
        public GFProduct()
        {
            Manufacturer = "Vendor";
        }
        public string Name { get; set; }

        public string Druck { get; set; }
        public string SDR { get; set; }
        public string Dimension { get; set; }
        public string Material { get; set; }

        /// <summary>
        /// Writes Name, then Druck and SDR joined by a space, then Dimension; Material is left out,
        /// and a null part becomes empty text.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine(Name).AppendLine(Druck + " " + SDR).Append(Dimension);
            return builder.ToString();
        }
    }
}
