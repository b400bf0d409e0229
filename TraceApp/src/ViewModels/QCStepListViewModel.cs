/*
 * Shows the steps of one quality-check list, each with its photo and up to four instruction texts,
 * and opens the picture reference page for the step the user selects. On a fresh navigation the
 * QcList passed under "QCList" is stored and its name shown. BuildList then loads the steps, each
 * step's instructions and its picture file one after another, and turns them into QCStepListModel
 * rows. Selection is watched through the view model's own PropertyChanged event, which is detached
 * and re-attached on each navigation so only one subscription exists.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.Model.SQLTableModel;
using TraceApp.Model;
using Xamarin.Forms;
using PCLStorage;
using Xamarin.Essentials;
using TraceApp.Abstract;
using TraceApp.Factory;
using Microsoft.AppCenter.Crashes;

namespace TraceApp.ViewModels
{
    public class QCStepListViewModel : ViewModelWithProduct
    {
        protected readonly IQualityCheckService _qualityCheck;

        /// <summary>
        /// Set only on a NavigationMode.New arrival and read again whenever a step is selected, so
        /// later navigations back to the page keep using the list from that arrival.
        /// </summary>
        QcList qcList;

        private QCStepListModel _selectedQcStep;
        public QCStepListModel SelectedQcStep { get { return _selectedQcStep; } set { if (Equals(_selectedQcStep, value)) return; _selectedQcStep = value; OnPropertyChanged(nameof(SelectedQcStep)); } }

        private string _qcListName;
        public string QCListName { get { return _qcListName; } set { if (string.Equals(_qcListName, value, StringComparison.Ordinal)) return; _qcListName = value; OnPropertyChanged(nameof(QCListName)); } }

        private ObservableCollection<QCStepListModel> _qcStepListItems;
        public ObservableCollection<QCStepListModel> QCStepListItems { get { return _qcStepListItems; } private set { if (Equals(_qcStepListItems, value)) return; _qcStepListItems = value; OnPropertyChanged(nameof(QCStepListItems)); } }

        public QCStepListViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, IScanService scanService, IDecoderFactory decoderFactory, IPicturesService picturesService, IProductImageService productImageService, IQualityCheckService qualityCheck)
        : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService)
        {
            _qualityCheck = qualityCheck ?? throw new ArgumentNullException(nameof(qualityCheck));

            QCStepListItems = new ObservableCollection<QCStepListModel>();
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            PropertyChanged -= QCStepListViewModel_PropertyChangedAsync;

            // Returning from the picture page is not New, so the list is neither reloaded nor
            // rebuilt, and its rows are not appended a second time.
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                qcList = parameters.GetValue<QcList>("QCList");
                QCListName = qcList.Name;
                BuildList(qcList);
            }
            PropertyChanged += QCStepListViewModel_PropertyChangedAsync;
        }

        /// <summary>
        /// Async void event handler; any property change named SelectedQcStep navigates, passing
        /// the list id under "list" and the step id under "step" (step ids repeat from list to list).
        /// </summary>
        private async void QCStepListViewModel_PropertyChangedAsync(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Unlike the QC list page, this handler stays subscribed after navigating. Each later
            // change of SelectedQcStep while subscribed navigates again.
            if (e.PropertyName == nameof(SelectedQcStep))
            {
                LoggerService.TraceInfo(SelectedQcStep.Name);
                var nav = new NavigationParameters();
                nav.Add("list", qcList.Id);
                nav.Add("step", SelectedQcStep.StepId);
                await NavigationService.NavigateAsync<PictureRefViewModel>(nav);
            }
        }

		/// <summary>
		/// Appends one row per step, in the order the service returns the steps. Each step's
		/// instructions and photo are awaited in turn, so rows appear one by one on the main
		/// thread. The collection is not cleared here. An exception is logged and leaves the rows
		/// already added.
		/// </summary>
		private void BuildList(QcList qc)
		{
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					var qcStepList = await _qualityCheck.GetAllQcStepsByListAsync(qc);

					foreach (var step in qcStepList)
					{
						var qciVar = await _qualityCheck.GetAllQcIntructionsByStepAsync(step);
						ObservableCollection<QcInstruction> qciList = new ObservableCollection<QcInstruction>();
						foreach (var insDescription in qciVar)
						{
							qciList.Add(insDescription);
						}

						// Image choice: a step with a PhotoName whose file exists shows that file.
						// A missing file or a null PhotoName falls back to the embedded
						// no_image.png resource.
						if (step.PhotoName != null)
						{
							var photoFile = await _picturesModelService.GetPictureRefFile(step.PhotoName);
							if (photoFile != null)
							{
								var item = new QCStepListModel(ImageSource.FromFile(photoFile.Path), step.Name, qciList, step.Id);
								QCStepListItems.Add(item);
							}
							else
							{
								var item = new QCStepListModel(ImageSource.FromResource("TraceApp.Assets.no_image.png"), step.Name, qciList, step.Id);
								QCStepListItems.Add(item);
							}
						}
						else
						{
							var item = new QCStepListModel(ImageSource.FromResource("TraceApp.Assets.no_image.png"), step.Name, qciList, step.Id);
							QCStepListItems.Add(item);
						}
					}
				}
				catch (Exception ex)
				{
					LoggerService.TraceException(ex);
				}
			});
		}
	}

    /// <summary>
    /// Bindable row for one step. It flattens the instruction list into four fixed properties so
    /// each can be bound separately.
    /// </summary>
    public class QCStepListModel : BindableBase
    {
        private ImageSource _imageStep;
        public ImageSource ImageStep { get { return _imageStep; } set { if (Equals(_imageStep, value)) return; _imageStep = value; OnPropertyChanged(nameof(ImageStep)); } }

        private string _name;
        public string Name { get { return _name; } set { if (string.Equals(_name, value, StringComparison.Ordinal)) return; _name = value; OnPropertyChanged(nameof(Name)); } }

        private int _stepId;
        /// <summary>
        /// Keeps the step's Id so that selecting the row can pass it on.
        /// </summary>
        public int StepId { get { return _stepId; } set { if (_stepId == value) return; _stepId = value; OnPropertyChanged(nameof(StepId)); } }

        private string _instruction1;
        public string Instruction1 { get { return _instruction1; } set { if (string.Equals(_instruction1, value, StringComparison.Ordinal)) return; _instruction1 = value; OnPropertyChanged(nameof(Instruction1)); } }
        private string _instruction2;
        public string Instruction2 { get { return _instruction2; } set { if (string.Equals(_instruction2, value, StringComparison.Ordinal)) return; _instruction2 = value; OnPropertyChanged(nameof(Instruction2)); } }
        private string _instruction3;
        public string Instruction3 { get { return _instruction3; } set { if (string.Equals(_instruction3, value, StringComparison.Ordinal)) return; _instruction3 = value; OnPropertyChanged(nameof(Instruction3)); } }
        private string _instruction4;
        public string Instruction4 { get { return _instruction4; } set { if (string.Equals(_instruction4, value, StringComparison.Ordinal)) return; _instruction4 = value; OnPropertyChanged(nameof(Instruction4)); } }

        /// <summary>
        /// Fills Instruction1 to Instruction4 by position from the first four entries of qci, using
        /// a counter that steps up from 1 for each item. For example, two instructions named
        /// "Clean" and "Check" give Instruction1 "Clean" and Instruction2 "Check", and leave 3 and
        /// 4 null. A fifth or later entry is never read, because the switch has no case above 4.
        /// </summary>
        public QCStepListModel(ImageSource im, string n, ObservableCollection<QcInstruction> qci, int sId)
        {
            var i = 1;
            ImageStep = im;
            Name = n;

            foreach (var val in qci)
            {
                switch (i)
                {
                    case 1:
                        Instruction1 = qci[0].Name;
                        break;
                    case 2:
                        Instruction2 = qci[1].Name;
                        break;
                    case 3:
                        Instruction3 = qci[2].Name;
                        break;
                    case 4:
                        Instruction4 = qci[3].Name;
                        break;
                }
                i++;
            }
            StepId = sId;
        }
    }

}
