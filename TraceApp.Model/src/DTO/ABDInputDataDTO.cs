using System.Collections.Generic;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model.DTO
{
    /// <summary>
    /// What a new as-built drawing is made from: its names, the user drawing it and the scanned
    /// assets with their products.
    /// </summary>
    public class ABDInputDataDTO
    {
        public string DrawingName { get; set; }

        public string SketchNumber { get; set; }

        public string ConstructionSiteName { get; set; }

        public string JobName { get; set; }

        public User User { get; set; }

        public List<ABDAssetProduct> AssetProducts { get; set; }
    }

    /// <summary>
    /// One scanned asset: the product it is and the rows of its scan (one per generic data entry).
    /// </summary>
    public class ABDAssetProduct
    {
        public ProductBase Product { get; set; }

        public IEnumerable<ProductScan> ProductScans { get; set; }
    }
}
