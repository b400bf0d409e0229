/*
 * Holds electrofusion fitting data as text: the phase count, resistance details, and fusion-phase
 * and cooling information.
 */
namespace TraceApp.Factory.NewIso
{
    public class Eletrofusion
    {
        public string NumberOfFusionPhases { get; set; }

        public EletrofusionInformation ResistanceInformation { get; set; }

        public string FusionPhaseInformation { get; set; }
        public string CoolingTimeInformation { get; set; }
    }
}
