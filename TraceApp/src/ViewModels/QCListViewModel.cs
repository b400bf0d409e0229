/*
 * Lists the quality-check lists that are not soft-deleted and opens the step list of the one the
 * user selects. The list is rebuilt only on a fresh forward navigation. Selection is observed
 * through the view model's own PropertyChanged event, which then navigates to QCStepListViewModel
 * with the chosen list under "QCList".
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.Model.SQLTableModel;
using TraceApp.Model;
using TraceApp.Resx;
using Xamarin.Forms;
using Xamarin.Essentials;
using PCLStorage;
using System.Threading;
using FFImageLoading.Transformations;
using Microsoft.AppCenter.Crashes;
using TraceApp.Factory;

namespace TraceApp.ViewModels
{
    public class QCListViewModel : ViewModelWithProduct
    {
        protected readonly IQualityCheckService _qualityCheck;

        private QcList _selectedItem;

        public QcList SelectedItem { get { return _selectedItem; } set { if (Equals(_selectedItem, value)) return; _selectedItem = value; OnPropertyChanged(nameof(SelectedItem)); } }

        private ObservableCollection<QcList> _qcListItems;

        public ObservableCollection<QcList> QCListItems { get { return _qcListItems; } private set { if (Equals(_qcListItems, value)) return; _qcListItems = value; OnPropertyChanged(nameof(QCListItems)); } }

        /// <summary>
        /// Serializes BuildList runs so two overlapping rebuilds cannot interleave their Clear and
        /// Add calls.
        /// </summary>
        private readonly SemaphoreSlim _listLock = new SemaphoreSlim(1, 1);

        public QCListViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, IScanService scanService, IDecoderFactory decoderFactory, IPicturesService picturesService, IProductImageService productImageService, IQualityCheckService qualityCheck)
        : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService)
        {
            _qualityCheck = qualityCheck ?? throw new ArgumentNullException(nameof(qualityCheck));

            QCListItems = new ObservableCollection<QcList>();
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            // Removing before adding keeps exactly one subscription however many times the page is
            // navigated to. Returning to the page, which is not NavigationMode.New, keeps the
            // existing items.
            PropertyChanged -= QCViewModel_PropertyChanged;
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                BuildList();
            }

            PropertyChanged += QCViewModel_PropertyChanged;
        }

        private void QCViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedItem))
            {
                // The handler unsubscribes itself so one selection leads to one navigation, and it
                // is attached again on the next OnNavigatingTo. Reselecting the same item raises
                // nothing, because the SelectedItem setter ignores equal values.
                PropertyChanged -= QCViewModel_PropertyChanged;
                GotoStepListPage();
            }
        }

        private Task GotoStepListPage()
        {
            var nav = new NavigationParameters();
            nav.Add("QCList", SelectedItem);
            return NavigationService.NavigateAsync<QCStepListViewModel>(nav);
        }

		private void BuildList()
		{
			// Runs on the main thread because QCListItems is bound to the view. The method itself
			// returns before the list is filled.
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					await _listLock.WaitAsync();

					QCListItems.Clear();

					var qcList = await _qualityCheck.GetAllQcListAsync();
					// A null Deleted marks a live row. Any value there means the row is
					// soft-deleted, so it is skipped.
					var qcListWithoutSoftDeletes = qcList.Where(x => x.Deleted == null);

					foreach (var qc in qcListWithoutSoftDeletes)
					{
						QCListItems.Add(qc);
					}
				}
				catch (Exception ex)
				{
					// Failures are only logged, so the list may be left empty or partly filled.
					LoggerService.TraceException(ex);
				}
				finally
				{
					_listLock.Release();
				}

			});

		}
	}
}
