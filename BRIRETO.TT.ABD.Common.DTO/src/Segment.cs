/*
 * Links two points by their id strings rather than by object references.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class Segment
    {
        public string StartPointId { get; set; }

        public string EndPointId { get; set; }
    }
}
