/*
 * Builds the guided flow as a list of steps, pairing each required FlowSequence with the view
 * model type its FlowKey opens, and marks the running step with the IsCurrentStep flag on the
 * FlowSequence objects themselves. BeginFlowOrNavigateTo ends any earlier flow, rebuilds the list
 * and opens the first step, or the given view model when no step is left. Each later
 * GetNextNavigationModelType call moves the flag one step on and returns that step's type, ending
 * the flow after the last step. CanNavigateToNextStep reports whether any step holds the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.Model.SQLTableModel;
using TraceApp.Utils;

namespace TraceApp.Abstract
{
    /// <summary>
    /// Runs the guided flow over the required steps of the flow sequence (by rank), each step
    /// opening the entry page FlowPageModelLinker gives for its key; keys without an entry page
    /// are left out. The current step carries IsCurrentStep.
    /// </summary>
    public class FlowModel : IFlowModel
    {
        private readonly IFlowSequenceService _flowSequenceService;
        private readonly IFlowPageModelLinker _flowPageModelLinker;
        private readonly INavigationService _navigationService;
        private List<(FlowSequence Step, Type ModelType)> _steps = new List<(FlowSequence, Type)>();

        public FlowModel(IFlowSequenceService flowSequenceService, IFlowPageModelLinker flowPageModelLinker, INavigationService navigationService)
        {
            _flowSequenceService = flowSequenceService ?? throw new ArgumentNullException(nameof(flowSequenceService));
            _flowPageModelLinker = flowPageModelLinker ?? throw new ArgumentNullException(nameof(flowPageModelLinker));
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
        }

        public async Task BeginFlowOrNavigateTo(Type viewModelType, NavigationParameters parameters = null)
        {
            // Clears the flags of the previous flow's steps before the list is replaced, so an old
            // step cannot stay marked as current.
            FlowEnded();
            // A null sequence is treated as empty, so the plain navigation below runs.
            var sequence = await _flowSequenceService.GetRequiredSequence() ?? new List<FlowSequence>();
            // Ranks 3, 1, 2 give steps in the order 1, 2, 3; a step whose key yields no entry type
            // is dropped, so the ranks left may have gaps.
            _steps = sequence.OrderBy(x => x.DisplayOrder)
                .Select(x => (Step: x, ModelType: EntryPoint(x.FlowKey)))
                .Where(x => x.ModelType != null)
                .ToList();

            var first = _steps.FirstOrDefault();
            // FirstOrDefault on an empty list of value tuples gives (null, null), so a null Step
            // means there is no flow.
            if (first.Step == null)
            {
                await _navigationService.NavigateAsync(viewModelType.Name, parameters);
                return;
            }

            // The flag is set before navigating, so the first step's page already sees the flow
            // running.
            first.Step.IsCurrentStep = true;
            // When a flow starts, viewModelType is not used; the parameters go to the first step's
            // page instead.
            await _navigationService.NavigateAsync(first.ModelType.Name, parameters);
        }

        public Type GetNextNavigationModelType()
        {
            var current = _steps.FindIndex(x => x.Step.IsCurrentStep);
            // No flagged step (the flow has already ended or never started) gives null without
            // touching the list.
            if (current < 0)
            {
                return null;
            }

            _steps[current].Step.IsCurrentStep = false;
            // With 3 steps and the current step at index 2, 2 + 1 >= 3, so the flow ends and null
            // is returned.
            if (current + 1 >= _steps.Count)
            {
                FlowEnded();
                return null;
            }

            _steps[current + 1].Step.IsCurrentStep = true;
            return _steps[current + 1].ModelType;
        }

        public bool CanNavigateToNextStep()
        {
            return _steps.Any(x => x.Step.IsCurrentStep);
        }

        public void FlowEnded()
        {
            _steps.ForEach(x => x.Step.IsCurrentStep = false);
            _steps = new List<(FlowSequence, Type)>();
        }

        /// <summary>
        /// Exceptions from the linker become null, and the step is then filtered out when the list
        /// is built.
        /// </summary>
        private Type EntryPoint(FlowKey flowKey)
        {
            try
            {
                return _flowPageModelLinker.FindModelEntryPointByFlowKey(flowKey);
            }
            catch (Exception)
            {
                // A key whose pages have no entry point can't open a step.
                return null;
            }
        }
    }
}
