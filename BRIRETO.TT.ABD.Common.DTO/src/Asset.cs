/*
 * A plain record of one asset that links to a job, a sketch item and a product by string values,
 * and flags whether it is drawn in the sketch.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class Asset
    {
        public string Id { get; set; }

        public string JobName { get; set; }

        public string SketchNumber { get; set; }

        public string SketchItemNumber { get; set; }

        public string ProductId { get; set; }

        public bool IsDrawnInSketch { get; set; }

        public string ImageFileName { get; set; }
    }
}
