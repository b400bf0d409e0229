using System.Collections.Generic;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model.DTO
{
    /// <summary>
    /// Reply of list-flanges: the torque reference tables, each row named by the server's own keys.
    /// </summary>
    public class TorqueReferenceDTO
    {
        public List<Flange> flanges { get; set; }

        public List<Adaptor> adaptors { get; set; }

        public List<Gasket> gaskets { get; set; }

        public List<WAGA> wagas { get; set; }
    }
}
