/*
 * Declares page-name navigation for view models: forward and back moves with modal and animation
 * options, pruning or clearing history by view-model type, returning to the login page, and
 * cleanup after a sequence flow.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Utils
{
    public interface INavigationService
    {
        void RemoveViewModelHistory<TViewModel>() where TViewModel : ViewModelBase;
        void RemoveViewModelHistory(params Type[] models);
        void RemoveViewModelHistory(Type viewModelType);
        void ClearHistory(params Type[] modelsToIgnores);

        /// <summary>
        /// numberOfPageToSkip defaults to 1, a single back step; a null useModalNavigation sets no
        /// explicit modal choice.
        /// </summary>
        Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null,
            bool animated = true, int numberOfPageToSkip = 1);
        Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task GoBackToLoginPage();
        void CleanUpNavigationFromSequenceFlow(List<FlowSequence> flowSequences, ContentPageBase currentModel);
        // Used if we want to recreate the root page instance when it has been polluted after processing.
        void RecreateRootPage();
    }

    public enum NavigationMode
    {
        Back,
        New,
    }
}
