/*
 * Provides a single command that navigates back one page.
 */
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public class CommentsViewModel : ViewModelBase
    {
        private Command _goBackCommand;

        public Command GoBackCommand
        {
            get => _goBackCommand;
            private set
            {
                if (Equals(_goBackCommand, value)) return;
                _goBackCommand = value;
                OnPropertyChanged(nameof(GoBackCommand));
            }
        }

        /// <summary>
        /// GoBackCommand is assigned once here, and the private setter still raises PropertyChanged
        /// for that assignment. The command awaits GoBack inside its async lambda.
        /// </summary>
        public CommentsViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, Services.Interfaces.ICommonService commonService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService) => GoBackCommand = new Command(async () => await GoBack());

        private Task GoBack() => NavigationService.GoBackAsync(null, null, true, 1);
    }
}
