/*
 * Maps view-model types to flow keys and flow sequence attributes, and a flow key back to its
 * entry-point model type.
 */
using System;
using System.Collections.Generic;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Utils
{
    public interface IFlowPageModelLinker
    {
        FlowKey FindFlowKeyByModelType(Type viewModelType);
        FlowSequenceInfoAttribute GetFlowSequenceInfo(Type viewModelType);
        Type FindModelEntryPointByFlowKey(FlowKey flowKey);
        List<FlowSequenceInfoAttribute> GetSubsequentFlowSequenceInfo();
    }
}
