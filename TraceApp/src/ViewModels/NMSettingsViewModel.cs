/*
 * Drives the torque settings screen, where an assembly of flange, adaptor and gasket article
 * references is gathered and the torque value and bolt count are filled in from the torque service
 * whenever an article is known. On a new navigation it starts a fresh TorqueAssembly, saves it
 * under "NMTorqueAssembly" and populates it from the product context's Artref; an "EAN" navigation
 * parameter is resolved to an article reference and populated the same way. PopulateTorqueAssembly
 * routes each reference by asset type to one of the Update*Info methods, asking the user for the
 * type when the lookup gives none, and those methods push results into NbBolts and TorqueValue on
 * the main thread. The Next command checks those two strings, fetches limits and measurements,
 * saves everything and opens the bolt screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LanriVex;
using Newtonsoft.Json;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Extensions;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public class NMSettingsViewModel : NMMainViewModel
    {
        /// <summary>
        /// Held alongside the base class's copies of the same services; the constructor rejects a
        /// null for each of them.
        /// </summary>
        protected IMeasurementService _measurementService;
        protected ITorqueService _torqueService;
        protected IProductService _productService;

        /// <summary>
        /// EAN received through the "EAN" navigation parameter. PopulateTorqueAssembly uses it as
        /// the article reference when the reference it is given is null or empty.
        /// </summary>
        private string _scannedEAN;

        private Command cancelCommand;
        /// <summary>
        /// All four commands are assigned once in the constructor; the private setters raise a
        /// change notification only when a different instance is set.
        /// </summary>
        public Command CancelCommand
        {
            get { return cancelCommand; }
            private set
            {
                if (Equals(cancelCommand, value))
                {
                    return;
                }

                cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        private Command nextCommand;
        public Command NextCommand
        {
            get { return nextCommand; }
            private set
            {
                if (Equals(nextCommand, value))
                {
                    return;
                }

                nextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }

        private Command scanCommand;
        public Command ScanCommand
        {
            get { return scanCommand; }
            private set
            {
                if (Equals(scanCommand, value))
                {
                    return;
                }

                scanCommand = value;
                OnPropertyChanged(nameof(ScanCommand));
            }
        }

        private Command<string> sideClickedCommand;
        public Command<string> SideClickedCommand
        {
            get { return sideClickedCommand; }
            private set
            {
                if (Equals(SideClickedCommand, value))
                {
                    return;
                }

                sideClickedCommand = value;
                OnPropertyChanged(nameof(SideClickedCommand));
            }
        }

        /// <summary>
        /// Kept as the raw entry text; NextCommandhandler requires it to parse as a double before
        /// it is used. Ordinal comparison stops repeated notifications for identical text.
        /// </summary>
        private string torqueValue;
        public string TorqueValue
        {
            get => torqueValue;
            set
            {
                if (string.Equals(torqueValue, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                torqueValue = value;
                OnPropertyChanged(nameof(TorqueValue));
            }
        }

        /// <summary>
        /// Raw entry text; NextCommandhandler requires it to parse as an int and then pass the
        /// measurement service's bolt number check.
        /// </summary>
        private string nbBolts;
        public string NbBolts
        {
            get => nbBolts;
            set 
            {
                if (string.Equals(nbBolts, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                nbBolts = value;
                OnPropertyChanged(nameof(NbBolts));
            }
        }

        /// <summary>
        /// Rebuilt on every navigation from the torque service's gasket types, with a "-" entry
        /// appended last, which is also the GasketType a new TorqueAssembly starts with.
        /// </summary>
        private ObservableCollection<string> _gasketTypeItems;
        public ObservableCollection<string> GasketTypeItems
        {
            get { return _gasketTypeItems; }
            set
            {
                if (object.Equals(GasketTypeItems, value))
                {
                    return;
                }

                _gasketTypeItems = value;
                OnPropertyChanged(nameof(GasketTypeItems));
            }
        }

        /// <summary>
        /// Side1 and Side2 hold "1" and "2". SideClickedHandler stores one of them in
        /// TorqueAssembly.Side, and UpdateWAGAInfo compares against them to choose the first or the
        /// second bolt and torque pair.
        /// </summary>
        private string _side1;
        public string Side1
        {
            get => _side1;
            set
            {
                if (string.Equals(_side1, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _side1 = value;
                OnPropertyChanged(nameof(Side1));
            }
        }

        private string _side2;
        public string Side2
        {
            get => _side2;
            set
            {
                if (string.Equals(_side2, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _side2 = value;
                OnPropertyChanged(nameof(Side2));
            }
        }

        public NMSettingsViewModel(
            IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService,
            IScanService scanService,
            IDecoderFactory decoderFactory,
            IPicturesService picturesModelService,
            IProductImageService productImageService,
            ITorqueService torqueService,
            IMeasurementService measurementService,
            IGenericDataService genericDataService
        )
            : base(uiService,
                  navigationService,
                  loggerService,
                  weldingService,
                  productService,
                  commonService,
                  settingService,
                  scanService,
                  decoderFactory,
                  picturesModelService,
                  productImageService,
                  torqueService,
                  measurementService,
                 genericDataService)
        {
            this._measurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            this._torqueService = torqueService ?? throw new ArgumentNullException(nameof(torqueService));
            this._productService = productService ?? throw new ArgumentNullException(nameof(productService));

            // Set before any handler can run, so side comparisons always have the "1" and "2"
            // labels to match against.
            Side1 = "1";
            Side2 = "2";

            // Each command wraps an async handler in a lambda the command does not await, so a tap
            // starts the work and returns at once.
            CancelCommand = new Command(async () => await CancelCommandHandler());
            NextCommand = new Command(async () => await NextCommandhandler());
            ScanCommand = new Command(async () => await ScanCommandHandler());
            SideClickedCommand = new Command<string>(async (string side) => await SideClickedHandler(side));

            // Starts empty, so the EAN fallback in PopulateTorqueAssembly does nothing until a
            // navigation supplies an EAN.
            _scannedEAN = string.Empty;
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            //Get Gasket Type item list
            List<string> list = await _torqueService.GetAllGasketTypeAsync();
            // The list is replaced rather than cleared, so a changed set of gasket types shows up
            // on each visit.
            GasketTypeItems = new ObservableCollection<string>(list);
            GasketTypeItems.Add("-");

            // Only a New navigation resets the assembly; returning to this page, for example after
            // scanning, keeps the TorqueAssembly already being edited.
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                TorqueAssembly = new TorqueAssemblyInfo();
                TorqueAssembly.GasketType = "-";
                // The fresh assembly is persisted before it is populated, so the saved copy holds
                // the "-" gasket type even if population stops at the user prompt.
                await UiService.SavePropertyAsync("NMTorqueAssembly", TorqueAssembly);

                await PopulateTorqueAssembly(ProductContext.Artref);
            }

            if (parameters.TryGetValueAs<string, object, string>("EAN", out _scannedEAN))
            {
                // The resolved reference may be empty; PopulateTorqueAssembly then falls back to
                // the scanned EAN itself as the reference.
                string articleRef = await _productService.GeArticleRefByEANAsync(_scannedEAN);
                await PopulateTorqueAssembly(articleRef);
            }
        }

        /// <summary>
        /// With an asset type, returns true only when the database type equals it (a Flange
        /// reference tested as Adaptor gives false); without one, returns true when the lookup
        /// finds any type.
        /// </summary>
        public async Task<bool> TestIfArticleExistsInDatabase(string articleRef, TorqueAssemblyInfo.NMAssetType? assetType = null)
        {
            TorqueAssemblyInfo.NMAssetType? arrRefAssetInDb = await _torqueService.FindArticleType(articleRef);

            if (assetType.HasValue)
            {
                return arrRefAssetInDb == assetType;
            }

            return arrRefAssetInDb.HasValue;
        }
  
        //Populate with parameters
        private async Task<TorqueAssemblyInfo.NMAssetType?> PopulateTorqueAssembly(string articleRef, TorqueAssemblyInfo.NMAssetType? assetType = null)
        {
            //Get type if not known
            if (assetType.HasValue == false)
            {
                // The lookup runs only when the caller gave no type, so a type the user picked is
                // kept even if the database reports another or none.
                assetType = await _torqueService.FindArticleType(articleRef);
            }

            // Example: articleRef "" and _scannedEAN "123" makes "123" the reference stored below.
            if (string.IsNullOrEmpty(articleRef) && string.IsNullOrEmpty(_scannedEAN) == false)
            {
                articleRef = _scannedEAN;
            }

            if (assetType != null)
            {
                // Flange_WAGA marks the assembly two-sided before updating. Any enum value without
                // a case, like a null type, falls through to the user prompt.
                switch (assetType)
                {
                    case TorqueAssemblyInfo.NMAssetType.Flange_WAGA:
                        TorqueAssembly.FlangeArticleRef = articleRef;
                        TorqueAssembly.TwoSided = true;
                        await UpdateWAGAInfo();
                        break;
                    case TorqueAssemblyInfo.NMAssetType.Flange:
                        TorqueAssembly.FlangeArticleRef = articleRef;
                        await UpdateFlangeInfo();
                        break;
                    case TorqueAssemblyInfo.NMAssetType.Adaptor:
                        TorqueAssembly.AdaptorArticleRef = articleRef;
                        await UpdateAdaptorInfo();
                        break;
                    case TorqueAssemblyInfo.NMAssetType.Gasket:
                        TorqueAssembly.GasketArticleRef = articleRef;
                        await UpdateGasketInfo();
                        break;
                    default:
                        await PopulateTorqueAssemblyFromUser(articleRef);
                        break;
                }
            }
            else
            {
                //Ask the user to specify the assetType
                await PopulateTorqueAssemblyFromUser(articleRef);
            }

            // Returns the type that was held on reaching the switch, which is null when the prompt
            // path was taken with no type given.
            return assetType;
        }

        private async Task<TorqueAssemblyInfo.NMAssetType?> PopulateTorqueAssemblyFromUser(string articleRef)
        {
            // Only Flange, Adaptor and Gasket are offered, so a two-sided flange cannot be chosen
            // here; the choices are enum names so they can be parsed back.
            string action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(
                "Please specify the asset type.",
                "cancel",
                null,
                new string[]
                {
                   TorqueAssemblyInfo.NMAssetType.Flange.ToString(),
                   TorqueAssemblyInfo.NMAssetType.Adaptor.ToString(),
                   TorqueAssemblyInfo.NMAssetType.Gasket.ToString(),
                }
            );

            // Null comes back when the sheet is dismissed without a choice; in both cases nothing
            // is populated.
            if (action == null || action == "cancel")
            {
                return null;
            }

            // The parsed type is passed back explicitly, so the lookup is skipped and the switch
            // hits a matching case, which stops the recursion after one step.
            TorqueAssemblyInfo.NMAssetType? assetType = (TorqueAssemblyInfo.NMAssetType)Enum.Parse(typeof(TorqueAssemblyInfo.NMAssetType), action);
            return await PopulateTorqueAssembly(articleRef, assetType);
        }

        public async Task UpdateFlangeInfo()
        {
            // Nothing is looked up until a flange reference exists.
            if (string.IsNullOrEmpty(TorqueAssembly.FlangeArticleRef))
                return;

            //Check if the article is present in DB
            TorqueAssembly.FlangeInDatabase = await TestIfArticleExistsInDatabase(TorqueAssembly.FlangeArticleRef, TorqueAssemblyInfo.NMAssetType.Flange).ConfigureAwait(false);

            //If flange is double sided
            var tableModelWAGA = await _torqueService.GetWAGAProductInfoAsync(TorqueAssembly.FlangeArticleRef).ConfigureAwait(false);
            // A WAGA record takes precedence over the database check: the flange becomes two-sided
            // and its bolts and torque come from the chosen side instead.
            if (tableModelWAGA != null)
            {
                TorqueAssembly.TwoSided = true;
                await UpdateWAGAInfo().ConfigureAwait(false);
            }
            else
            {
                //Update the torque value based on the article ref
                if (TorqueAssembly.FlangeInDatabase)
                {
                    int? articleRefBoltsNmb = await _torqueService.GetBoltNumberAsync(TorqueAssembly.FlangeArticleRef).ConfigureAwait(false);

                    if (articleRefBoltsNmb.HasValue)
                    {
                        // After ConfigureAwait(false) the continuation can run on a worker thread,
                        // so bound properties are set through the main thread.
                        Device.BeginInvokeOnMainThread(() => NbBolts = articleRefBoltsNmb.ToString());
                    }
                }
            }
        }

        public async Task UpdateAdaptorInfo()
        {
            if (string.IsNullOrEmpty(TorqueAssembly.AdaptorArticleRef))
                return;

            //Check if the article is present in DB
            TorqueAssembly.AdaptorInDatabase = await TestIfArticleExistsInDatabase(TorqueAssembly.AdaptorArticleRef, TorqueAssemblyInfo.NMAssetType.Adaptor).ConfigureAwait(false);

            // Bolt data is read only for an adaptor stored with the Adaptor type.
            if (!TorqueAssembly.AdaptorInDatabase)
                return;

            // A flange that is set and found in the database owns the bolt count, so the adaptor's
            // count is used only when no such flange exists.
            if (!string.IsNullOrEmpty(TorqueAssembly.FlangeArticleRef) && TorqueAssembly.FlangeInDatabase)
                return;

            //Update bolt info
            int? articleRefBoltsNmb = await _torqueService.GetBoltNumberAsync(TorqueAssembly.AdaptorArticleRef).ConfigureAwait(false);

            if (articleRefBoltsNmb.HasValue)
            {
                Device.BeginInvokeOnMainThread(() => NbBolts = articleRefBoltsNmb.ToString());
            }
        }

        /// <summary>
        /// Fills the torque value and gasket type from a gasket stored with the Gasket type; the
        /// bolt count is left to the flange or adaptor.
        /// </summary>
        public async Task UpdateGasketInfo()
        {
            if (string.IsNullOrEmpty(TorqueAssembly.GasketArticleRef))
                return;

            //Check if the Gasket is present in DB
            TorqueAssembly.GasketInDatabase = await TestIfArticleExistsInDatabase(TorqueAssembly.GasketArticleRef, TorqueAssemblyInfo.NMAssetType.Gasket).ConfigureAwait(false);

            if (!TorqueAssembly.GasketInDatabase)
                return;

            //Update the torque value based on the article ref
            var articleRefTorque = await _torqueService.GetReferenceTorqueAsync(TorqueAssembly.GasketArticleRef).ConfigureAwait(false);

            // When no reference torque is stored, TorqueValue keeps whatever was typed or set
            // before.
            if (articleRefTorque.HasValue)
            {
                Device.BeginInvokeOnMainThread(() => TorqueValue = articleRefTorque.ToString());
            }

            //Update gasketType
            TorqueAssembly.GasketType = await _torqueService.GetGasketTypeAsync(TorqueAssembly.GasketArticleRef).ConfigureAwait(false);
        }

        /// <summary>
        /// Fills bolts and torque from the WAGA record for the selected side; until a side is
        /// chosen, or when the assembly is not two-sided, it returns without change.
        /// </summary>
        public async Task UpdateWAGAInfo()
        {
            if (!TorqueAssembly.TwoSided)
                return;

            if (string.IsNullOrEmpty(TorqueAssembly.Side))
                return;

            //Check if the ArticleRef is present in DB
            TorqueAssembly.FlangeInDatabase = await TestIfArticleExistsInDatabase(TorqueAssembly.FlangeArticleRef);

            // FlangeInDatabase was set just above with no type filter, so any stored type counts
            // for a two-sided flange.
            var wagaProduct = await _torqueService.GetWAGAProductInfoAsync(TorqueAssembly.FlangeArticleRef).ConfigureAwait(false);
            if (wagaProduct == null)
                return;

            // A Side matching neither label changes nothing; SideClickedHandler only stores one of
            // the two.
            if (TorqueAssembly.Side == Side1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NbBolts = wagaProduct.BoltNumber1.ToString();
                    TorqueValue = wagaProduct.Torque1.ToString();
                });
            }
            else if (TorqueAssembly.Side == Side2)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NbBolts = wagaProduct.BoltNumber2.ToString();
                    TorqueValue = wagaProduct.Torque2.ToString();
                });
            }
        }

        //Handlers
        async Task SideClickedHandler(string side)
        {
            // Only "1" and "2" are accepted; any other value returns before touching the assembly
            // or refreshing.
            if (side == "1") TorqueAssembly.Side = Side1;
            else if (side == "2") TorqueAssembly.Side = Side2;
            else return;

            await UpdateWAGAInfo();
        }

        /// <summary>
        /// Leaves without saving; the last saved copy is the one from navigation or a scan.
        /// </summary>
        private Task CancelCommandHandler()
        {
            return NavigationService.GoBackAsync();
        }

        private async Task ScanCommandHandler()
        {
            // Persists current edits under the same key used on a new navigation before the scan
            // screen opens.
            await UiService.SavePropertyAsync("NMTorqueAssembly", TorqueAssembly);
            await NavigationService.NavigateAsync<ScanEANViewModel>();
        }

        /// <summary>
        /// Checks in order: both fields present, torque parses as double, bolts parse as int, bolt
        /// number accepted by the measurement service; the first failure shows an alert and stops.
        /// </summary>
        private async Task NextCommandhandler()
        { 
            if (string.IsNullOrEmpty(NbBolts) || string.IsNullOrEmpty(TorqueValue))
            {
                // Example: both fields empty gives the manual torque label, then the number of
                // bolts label, each followed by a space, then the empty text.
                string missingingFields = "";
                if (string.IsNullOrEmpty(TorqueValue))
                    missingingFields += AppResources.manualTorque + " ";

                if (string.IsNullOrEmpty(NbBolts))
                    missingingFields += AppResources.numberofbolts + " ";

                await UiService.OkAlert(AppResources.caution, missingingFields + AppResources.empty);

                return;
            }

            //Check if values are valid
            if (!double.TryParse(TorqueValue, out _))
            {
                // double.TryParse uses the current culture, so the decimal separator accepted
                // follows the device settings.
                await UiService.OkAlert(AppResources.caution, AppResources.manualTorque + " " + AppResources.invalid);
                return;
            }

            if (!int.TryParse(NbBolts, out _))
            {
                await UiService.OkAlert(AppResources.caution, AppResources.numberofbolts + " " + AppResources.invalid);
                return;
            }

            //Get torque limits
            TorqueLimits = _measurementService.FetchTorqueLimits(double.Parse(TorqueValue));
        
            //Get Bolt Number
            int boltNumber = int.Parse(NbBolts);
            // The range rule lives in the measurement service; a value that parses as an int can
            // still be refused here.
            if (!_measurementService.ValidateBoltNumber(boltNumber))
            {
                await UiService.OkAlert(AppResources.caution, AppResources.numberofbolts + " " + AppResources.invalid);
                return;
            }

            //Get Bolt measurement according to the number of bolt
            TorqueMeasurements = _measurementService.FetchMeasurements(NbBolts, null, TorqueLimits);
            
            // Limits, measurements and assembly are saved under three keys before leaving the
            // page.
            await UiService.SavePropertyAsync("TorqueTarget", TorqueLimits);
            await UiService.SavePropertyAsync("NMMeasurements", TorqueMeasurements);
            await UiService.SavePropertyAsync("NMTorqueAssembly", TorqueAssembly);
        
            // Show message to user before going to next page
            await UiService.OkAlert(AppResources.torque_regulation_title, AppResources.torque_regulation_info);

            //Go to Screen 3 with the Bolt 1 to start the torqueing
            var parameters = new NavigationParameters
            {
                { "SelectedBolt", TorqueMeasurements[0].Name }
            };
            // The bolt screen opens on the first measurement's name as "SelectedBolt", so
            // torqueing starts from that entry.
            await NavigationService.NavigateAsync<NMBoltViewModel>(parameters);
        }
    }
}
