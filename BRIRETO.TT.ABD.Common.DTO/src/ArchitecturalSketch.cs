/*
 * A sketch record with an id and name, tied to a job only through the JobId string.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class ArchitecturalSketch
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string JobId { get; set; }
    }
}
