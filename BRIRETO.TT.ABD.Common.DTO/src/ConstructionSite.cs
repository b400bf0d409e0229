/*
 * A construction site record of an id and a display name, held by Measurements.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class ConstructionSite
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
