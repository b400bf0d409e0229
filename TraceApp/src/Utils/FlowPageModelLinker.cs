/*
 * Builds an index, once in the constructor, of every type in NDTView's assembly that carries
 * FlowSequenceInfoAttribute, grouping the attributes by FlowKey. Every lookup then answers from
 * that index alone: the attribute or flow key for a view-model type, the non-entry steps of all
 * flows, or the entry-point view-model type of one flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TraceApp.Model.SQLTableModel;
using TraceApp.Views;

namespace TraceApp.Utils
{
    public class FlowPageModelLinker : IFlowPageModelLinker
    {
        private readonly Dictionary<FlowKey, List<FlowSequenceInfoAttribute>> _sequences = new Dictionary<FlowKey, List<FlowSequenceInfoAttribute>>();

        public FlowPageModelLinker()
        {
            BuildList();
        }

        private void BuildList()
        {
            foreach (Type type in typeof(NDTView).Assembly.GetTypes().Where(t=> t.IsDefined(typeof(FlowSequenceInfoAttribute))))
            {
                var attributes = type.GetCustomAttribute<FlowSequenceInfoAttribute>();
                // TryGetValue leaves attributeList null for a key not seen yet, so a new list is
                // started; the write-back stores it, and for a known key it reassigns the same
                // list.
                _sequences.TryGetValue(attributes.FlowKey, out var attributeList);
                if (attributeList == null)
                {
                    attributeList = new List<FlowSequenceInfoAttribute>();
                }
                
                attributeList.Add(attributes);
                _sequences[attributes.FlowKey] = attributeList;
            }
        }

        public FlowKey FindFlowKeyByModelType(Type viewModelType)
        {
            return GetFlowSequenceInfo(viewModelType)?.FlowKey ?? FlowKey.None;
        }
        
        public FlowSequenceInfoAttribute GetFlowSequenceInfo(Type viewModelType)
        {
            // Linear search in which the first attribute whose ViewModelType matches wins; returns
            // null when none matches, which FindFlowKeyByModelType maps to FlowKey.None.
            foreach (var sequence in _sequences)
            {
                foreach (var flowSequenceInfoAttribute in sequence.Value)
                {
                    if (flowSequenceInfoAttribute.ViewModelType == viewModelType)
                    {
                        return flowSequenceInfoAttribute;
                    }
                }
            }

            return null;
        }

        public List<FlowSequenceInfoAttribute> GetSubsequentFlowSequenceInfo()
        {
            // Flattens all flows into a new list on each call, so a caller's RemoveAll leaves the
            // index intact.
            return _sequences.SelectMany(x => x.Value).Where(x => !x.IsFlowKeyEntryPoint).ToList();
        }

        public Type FindModelEntryPointByFlowKey(FlowKey flowKey)
        {
            // An unknown key returns null, a known key with no entry point throws, and otherwise
            // the first entry point's view-model type is returned.
            _sequences.TryGetValue(flowKey, out var findAll);

            if (findAll != null)
            {
                var result = findAll.FirstOrDefault(x => x.IsFlowKeyEntryPoint);
                if (result == null)
                {
                    throw new Exception($"No entry point found for flow key {flowKey}");
                }

                return result.ViewModelType;
            }

            return null;
        }
    }
}
