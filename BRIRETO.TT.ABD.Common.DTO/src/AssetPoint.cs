/*
 * A PointOfInterest that also carries an AssetId string, so it can sit in Measurements.POIs beside
 * plain points.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class AssetPoint : PointOfInterest
    {
        public string AssetId { get; set; }
    }
}
