/*
 * A PointOfInterest subtype that adds no members and differs from its base only by its type.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class ReferencePoint : PointOfInterest
    {
    }
}
