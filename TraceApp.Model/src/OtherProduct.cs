/*
 * Product described by free text plus an optional manufacturer.
 */
using System;
using System.Text;

namespace TraceApp.Model
{
    public class OtherProduct : ProductBase
    {
        public string Description { get; set; }

        /// <summary>
        /// Puts Manufacturer on its own line only when it is non-empty, then Description; e.g. a
        /// null manufacturer with "Valve" gives just "Valve".
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            if (!String.IsNullOrEmpty(Manufacturer))
            {
                builder.AppendLine(Manufacturer);
            }
            builder.Append(Description);
            return builder.ToString();
        }
    }
}
