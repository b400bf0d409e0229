using System;
using System.Threading.Tasks;
using TraceApp.Utils;

namespace TraceApp.Abstract
{
    /// <summary>
    /// The guided flow: after a new asset, its required modules are opened one after the other in
    /// the order of the flow sequence.
    /// </summary>
    public interface IFlowModel
    {
        /// <summary>
        /// Starts the flow at its first step, or goes to the given view model when there is no flow.
        /// </summary>
        Task BeginFlowOrNavigateTo(Type viewModelType, NavigationParameters parameters = null);

        /// <summary>
        /// Moves the flow to its next step and gives that step's view model; null, and the flow
        /// ends, when there is none.
        /// </summary>
        Type GetNextNavigationModelType();

        /// <summary>
        /// True while the flow runs.
        /// </summary>
        bool CanNavigateToNextStep();

        void FlowEnded();
    }
}
