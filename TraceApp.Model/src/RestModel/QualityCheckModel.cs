using System.Collections.Generic;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model.RestModel
{
    /// <summary>
    /// Reply of qc_list: the quality-check lists with their steps and instructions.
    /// </summary>
    public class QualityCheckModel
    {
        public List<QcList> Lists { get; set; }

        public List<QcStep> Steps { get; set; }

        public List<QcInstruction> Instructions { get; set; }
    }
}
