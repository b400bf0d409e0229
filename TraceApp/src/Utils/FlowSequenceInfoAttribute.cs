/*
 * Marks a type as one step of a flow by recording its view-model type, page type and FlowKey, and
 * whether it is the flow's entry point, which is false unless passed.
 */
using System;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Utils
{
    public class FlowSequenceInfoAttribute : Attribute
    {
        public Type ViewModelType { get; }
        
        public Type PageType { get; }
        
        public FlowKey FlowKey { get; }

        public bool IsFlowKeyEntryPoint { get; }
        

        public FlowSequenceInfoAttribute(Type modelView, Type pageType, FlowKey flowKey, bool isFlowKeyEntryPoint = false)
        {
            ViewModelType = modelView;
            PageType = pageType;
            FlowKey = flowKey;
            IsFlowKeyEntryPoint = isFlowKeyEntryPoint;
        }
    }
}
