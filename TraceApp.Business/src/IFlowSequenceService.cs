/*
 * Declares reads of FlowSequence lists, either all or split into required and optional, plus a
 * FetchFlowSequence call that returns no data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public interface IFlowSequenceService
    {
        Task<List<FlowSequence>> GetAll();

        Task<List<FlowSequence>> GetRequiredSequence();

        Task<List<FlowSequence>> GetOptionalSequence();

        Task FetchFlowSequence();
    }
}
