using System;
using System.Collections.Generic;

namespace TraceApp.Model.RestModel
{
    /// <summary>
    /// A catalogue product as the server sends it (stored as SQLTableModel.GFProduct).
    /// </summary>
    public class GfProduct
    {
        public string ArticleRef { get; set; }

        public bool Standard { get; set; }

        public string NameEn { get; set; }

        public string NameFr { get; set; }

        public string NameIt { get; set; }

        public string NameDe { get; set; }

        public string Material { get; set; }

        public string Dimension { get; set; }

        public string Druck { get; set; }

        public string SDR { get; set; }

        public string PictureFilename { get; set; }

        public DateTime Modified { get; set; }

        public string EAN { get; set; }
    }

    /// <summary>
    /// One page of article reference to EAN pairs, all stamped with the page's Modified date.
    /// </summary>
    public class GfProductRef
    {
        public List<ProductRefItem> Products { get; set; }

        public DateTime Modified { get; set; }

        public class ProductRefItem
        {
            public string ArticleRef { get; set; }

            public string Ean { get; set; }
        }
    }

    /// <summary>
    /// Body of a products POST: the products wanted, by article reference or by EAN.
    /// </summary>
    public class MissingProductRequest
    {
        public IEnumerable<string> ArticleRefs { get; set; }

        public IEnumerable<string> Eans { get; set; }
    }
}
