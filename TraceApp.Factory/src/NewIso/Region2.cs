/*
 * Holds one fusion phase as text: the regulation mode label, level, target heating and heating
 * time.
 */
namespace TraceApp.Factory.NewIso
{
    public class Region2
    {
        public string TypeOfRegulation { get; set; }

        public string LevelOfRegulation { get; set; }

        public string NominalTargetHeating { get; set; }

        public string HeatingTime { get; set; }
    }
}
