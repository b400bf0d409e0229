/*
 * Plain data holder for a triple of double components named X, Y and Z.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Common
{
    public class Vector3
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
