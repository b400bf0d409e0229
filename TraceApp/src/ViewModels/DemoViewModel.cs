/*
 * Presents the embedded demo images as a selectable list with an empty item at each end, and
 * leaves the page when the user selects either end item. The constructor builds the list and
 * selects the first real image before it subscribes to its own PropertyChanged. OnNavigatedTo
 * shows the instructions as a long alert after the base navigation step.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;

namespace TraceApp.ViewModels
{
    public class DemoViewModel : ViewModelBase
    {
        private ObservableCollection<DemoImage> _sourceList;
        private DemoImage _selectedItem;
        protected IMessageService _messageService;

        public ObservableCollection<DemoImage> SourceList
        {
            get => _sourceList;
            private set
            {
                if (Equals(SourceList, value)) return;
                _sourceList = value;
                OnPropertyChanged(this, new PropertyChangedEventArgs(nameof(SourceList)));
            }
        }

        public DemoImage SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value)) return;
                _selectedItem = value;
                OnPropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedItem)));
            }
        }

        public DemoViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICSVReader csvReader, Services.Interfaces.ICommonService commonService, IMessageService messageService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));
            // For example, three embedded images give five items: indices 1 to 3 hold the images,
            // and indices 0 and 4 hold the empty padding items.
            var items = UiService.GetEmbeddedResourcePath("TraceApp.Assets.Demo");
            SourceList = new ObservableCollection<DemoImage>(items.Select(x => new DemoImage(x)));
            SourceList.Insert(0, new DemoImage(string.Empty));
            SourceList.Add(new DemoImage(string.Empty));
            // Set before the PropertyChanged subscription below, so this first selection cannot
            // trigger the back navigation. With no embedded images, index 1 is the trailing
            // padding item.
            SelectedItem = SourceList[1];
            PropertyChanged += OnPropertyChanged;
        }

        public override async Task OnNavigatedTo(NavigationParameters parameters)
        {
            await base.OnNavigatedTo(parameters);
            _messageService.LongAlert(Resx.AppResources.tv_demo_instructions);
        }

        /// <summary>
        /// Navigates back when the selected item sits at the first or last index. A null selection
        /// gives index -1 and does nothing.
        /// </summary>
        public async void OnPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedItem))
            {
                var index = SourceList.IndexOf(SelectedItem);

                if (index == SourceList.Count - 1 || index == 0)
                {
                    await NavigationService.GoBackAsync(null, null, true, 1);
                }
            }
        }
    }
}
