/*
 * Collects a job name, a drawing name and a sketch number, then packages the scanned products into
 * ABD data and hands it to an external app through the ABD app link service. On a new navigation
 * it fills JobList with unfinished jobs sorted by name. The user either types a job name or picks
 * one from a popup list, and a single PropertyChanged handler, attached both to the view model and
 * to the three validated fields, keeps SelectedJob, JobName and SiteName in step. Next validates
 * the three fields, groups scanned products by scan id, resolves one catalogue product per group,
 * builds and converts the DTO, then navigates. Any failure along that chain shows a generic alert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.DTO;
using TraceApp.Model.Models;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;
using BRIRETO.TT.ABD.Common.DTO.Data;
using ProductBase = TraceApp.Model.ProductBase;
using GFProduct = TraceApp.Model.GFProduct;
using OtherProduct = TraceApp.Model.OtherProduct;

namespace TraceApp.ViewModels
{
    public class NewABDViewModel : ViewModelWithFooter
    {
        protected readonly IConstructionSiteService _constructionSiteService;
        protected readonly IGenericDataService _genericDataService;
        protected readonly IABDService _abdService;
        protected readonly IABDAppLinkService _abdAppLinkService;
        protected readonly IScanService _scanService;

        #region Properties

        private bool isPopupOpen;
        private ValidateModel<string> jobName;
        private string siteName;
        private ValidateModel<string> drawingName;
        private ValidateModel<string> sketchNumber;
        private ValidateModel<string> sketchItemNumber;

        /// <summary>
        /// Filled only during a new navigation; name lookups in the handler and the popup search
        /// this list, so a typed name matches only a job that was loaded here.
        /// </summary>
        private ObservableCollection<JobModel> jobList;
        private JobModel selectedJob;

        private Command openPoPupListCommand;
        private Command backToABDListCommand;
        private Command nextCommand;

        public bool IsPopupOpen
        {
            get => isPopupOpen; set
            {
                if (isPopupOpen == value)
                    return;

                isPopupOpen = value;
                OnPropertyChanged();
            }
        }

        public ValidateModel<string> JobName
        {
            get { return jobName; }
            set
            {
                if (object.Equals(jobName, value))
                    return; jobName = value;
                OnPropertyChanged();
            }
        }

        public string SiteName
        {
            get { return siteName; }
            set
            {
                if (string.Equals(siteName, value, System.StringComparison.Ordinal))
                    return;

                siteName = value;
                OnPropertyChanged();
            }
        }

        public ValidateModel<string> DrawingName
        {
            get { return drawingName; }
            set
            {
                if (object.Equals(drawingName, value))
                    return; drawingName = value;
                OnPropertyChanged();
            }
        }

        public ValidateModel<string> SketchNumber
        {
            get { return sketchNumber; }
            set
            {
                if (object.Equals(sketchNumber, value))
                    return; sketchNumber = value;
                OnPropertyChanged();
            }
        }

        public ValidateModel<string> SketchItemNumber
        {
            get { return sketchItemNumber; }
            set
            {
                if (object.Equals(sketchItemNumber, value))
                    return; sketchItemNumber = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<JobModel> JobList
        {
            get { return jobList; }
            private set
            {
                if (object.Equals(jobList, value))
                    return; jobList = value;
                OnPropertyChanged();
            }
        }

        public JobModel SelectedJob
        {
            get => selectedJob; set
            {
                if (object.Equals(selectedJob, value))
                    return;

                selectedJob = value;
                OnPropertyChanged();
            }
        }

        public Command OpenPoPupListCommand
        {
            get => openPoPupListCommand;
            private set
            {
                if (object.Equals(openPoPupListCommand, value))
                    return; openPoPupListCommand = value;
                OnPropertyChanged();
            }
        }

        public Command BackToABDListCommand
        {
            get => backToABDListCommand;
            private set
            {
                if (object.Equals(backToABDListCommand, value))
                    return; backToABDListCommand = value;
                OnPropertyChanged();
            }
        }

        public Command NextCommand
        {
            get => nextCommand;
            private set
            {
                if (object.Equals(nextCommand, value))
                    return; nextCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor

        public NewABDViewModel(IUiService uiService, INavigationService navigationService, 
            ILoggerService loggerService, IWeldingService weldingService,
            IProductService productService, ICommonService commonService, ISettingService settingService,
            IConstructionSiteService constructionSiteService, IGenericDataService genericDataService,
            IABDService abdService, IABDAppLinkService abdAppLinkService, IScanService scanService
)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            _constructionSiteService = (IConstructionSiteService)constructionSiteService ??
               throw new ArgumentNullException(nameof(constructionSiteService));
            _genericDataService = (IGenericDataService)genericDataService ??
                  throw new ArgumentNullException(nameof(genericDataService));
            _abdService = (IABDService)abdService ??
                  throw new ArgumentNullException(nameof(abdService));
            _abdAppLinkService = (IABDAppLinkService)abdAppLinkService ??
                   throw new ArgumentNullException(nameof(abdAppLinkService));
            _scanService = (IScanService)scanService ??
                   throw new ArgumentNullException(nameof(scanService));

            JobName = new ValidateModel<string>();
            JobName.AddRule(x => !string.IsNullOrWhiteSpace(x));
            // The three validated fields share one handler, so a Model change on any of them, not
            // only JobName, reruns the site-name lookup.
            JobName.PropertyChanged += NewABDViewModel_PropertyChanged;

            DrawingName = new ValidateModel<string>();
            DrawingName.AddRule(x => !string.IsNullOrWhiteSpace(x));
            DrawingName.PropertyChanged += NewABDViewModel_PropertyChanged;

            SketchNumber = new ValidateModel<string>();
            SketchNumber.AddRule(x => !string.IsNullOrWhiteSpace(x));
            SketchNumber.PropertyChanged += NewABDViewModel_PropertyChanged;

            // CanOpenPopup is the command's can-execute check, which ties the popup to the
            // validity of JobName.
            OpenPoPupListCommand = new Command(OpenPoPupListCommandHandler, CanOpenPopup);
            BackToABDListCommand = new Command(() => BackToABDListCommandHandler());
            NextCommand = new Command(async () => await NextCommandHandler());

            JobList = new ObservableCollection<JobModel>();
        }

        #endregion

        #region Methods

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            // Unsubscribing first means the += at the end leaves a single subscription on the view
            // model's own PropertyChanged even when this method runs repeatedly; removing a
            // handler that was never added does nothing.
            PropertyChanged -= NewABDViewModel_PropertyChanged;

            if (parameters?.NavigationMode == NavigationMode.New) // New job scan !!
            {
                var jobList = await _constructionSiteService.GetAllJobsAsync();

                // The != true test keeps every job whose IsDone is not true, so on a nullable flag
                // an unset value also counts as unfinished.
                foreach (var jobItem in jobList.Where(x => x.IsDone != true).OrderBy(x => x.Name))
                {
                    if (jobItem == null)
                        continue;

                    JobList.Add(jobItem);
                }
            }

            PropertyChanged += NewABDViewModel_PropertyChanged;
        }
        private void NewABDViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Picking a job closes the popup and copies its name and site; writing JobName.Model
            // then raises Model, which reruns the lookup in the branch below.
            if (e.PropertyName == "SelectedJob")
            {
                if (SelectedJob != null)
                {
                    IsPopupOpen = false;
                    FillFromJobNumber(SelectedJob);
                }
            }
            else if (e.PropertyName == "Model")
            {
                if (string.IsNullOrWhiteSpace(JobName.Model))
                {
                    SiteName = string.Empty;
                    return;
                }

                var exist = JobList.FirstOrDefault(x => x.Name == JobName.Model);
                if (exist != null)
                {
                    SiteName = exist.SiteName;
                }
                else
                {
                    SiteName = AppResources.irrelevant;
                }
            }
        }


        private bool  CanOpenPopup() => !JobName.IsValidate;

        private void OpenPoPupListCommandHandler()
        {
            // SelectedJob is set before the popup opens because a non-null SelectedJob runs the
            // handler, which sets IsPopupOpen to false; opening afterwards keeps the popup open
            // with the matching job preselected, or with none when no name matches.
            SelectedJob = JobList.FirstOrDefault(x => x.Name == JobName.Model);
            IsPopupOpen = true;
        }

        private async Task NextCommandHandler()
        {
            // All three fields are validated so each shows its state, and any invalid one stops
            // the hand-off.
            JobName.RaiseValidation();
            DrawingName.RaiseValidation();
            SketchNumber.RaiseValidation();

            if (JobName.IsValidate && DrawingName.IsValidate && SketchNumber.IsValidate)
            {
                // Fetching, resolving and converting all run inside the try, so an exception at
                // any of these steps lands in the catch below.
                try
                {
                    IsLoading = true;
                    var productResult = await _scanService.GetProductListAsync(0, 200);
                    var assetProducts = await GetABDAssetProducts(productResult);
                    ABDInputDataDTO abdInputDataDTO = CreateABDInputDataDto(assetProducts);
                    Data abdData = await _abdService.ConvertDTOToABDFormat(abdInputDataDTO);
                    // Loading is switched off before the link call, so the indicator is already
                    // off while the external app opens or the missing-app alert shows.
                    IsLoading = false;

                    // A false result means the hand-off did not happen, and the user is told the
                    // ABD app is missing.
                    if (! await _abdAppLinkService.NavigateAsync(abdData))
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.abdapp_is_missing);
                    }
                }
                catch (System.Exception)
                {
                    // Resetting IsLoading here keeps the loading state from staying on after a
                    // failure; the exception itself is only turned into a generic error alert.
                    IsLoading = false;
                    await UiService.OkAlert(AppResources.caution, AppResources.error);
                }
            }
            else
            {
                // Reached when at least one field fails its rule; the validation raised above has
                // already marked which one.
                await UiService.OkAlert(AppResources.caution, AppResources.newABDMissingFields);
            }
        }

        private async Task<List<ABDAssetProduct>> GetABDAssetProducts(IEnumerable<ProductScan> productResult)
        {
            // Grouping by ScanId gathers all product scans of one scan. For example, scans A and B
            // with ScanId s1 and C with s2 give two groups, and the s1 entry carries both A and B.
            IEnumerable<IGrouping<string, ProductScan>> products = productResult.GroupBy(x => x.ScanId);

            List<ABDAssetProduct> assetProducts = new List<ABDAssetProduct>();

            foreach (var productGroup in products)
            {
                var productScansAsset = productGroup.ToList();

                if (productScansAsset.Any())
                {
                    // Only the group's first scan is used, so the product for the whole group
                    // comes from that scan's ArtRef; a group whose product resolves to null is
                    // left out of the result.
                    var productAssociated = await GetProductAssociatedToProductScan(productScansAsset.First());
                    if (productAssociated != null)
                    {
                        assetProducts.Add(new ABDAssetProduct
                        {
                            Product = productAssociated,
                            ProductScans = productScansAsset
                        });
                    }
                }
            }

            return assetProducts;
        }
        private ABDInputDataDTO CreateABDInputDataDto(List<ABDAssetProduct> assetProducts)
        {
            // The connected user comes from the UI service's UserProperty. SiteName is whatever
            // the handler last set, which is the irrelevant text when the job name was not found
            // in JobList.
            var connectedUser = UiService.GetProperty<User>("UserProperty");
            var abdInputDataDTO = new ABDInputDataDTO
            {
                DrawingName = DrawingName.Model,
                SketchNumber = SketchNumber.Model,
                JobName = JobName.Model,
                ConstructionSiteName = SiteName,
                User = connectedUser,
                AssetProducts = assetProducts
            };

            return abdInputDataDTO;
        }

        private Task BackToABDListCommandHandler() => NavigationService.NavigateAsync<ABDViewModel>(null, null, true);

        /// <summary>
        /// Copies the picked job into the form; a null job leaves both fields unchanged.
        /// </summary>
        private void FillFromJobNumber(JobModel jobName)
        {
            if (jobName != null)
            {
                JobName.Model = jobName.Name;
                SiteName = jobName.SiteName;
            }
        }

        /// <summary>
        /// A GF product looked up by article reference alone is tried first, then the
        /// ManageProductType chain; the language from CurrentLang is passed to every lookup.
        /// </summary>
        private async Task<ProductBase> GetProductAssociatedToProductScan(ProductScan productScan)
        {
            Lang lang = UiService.GetProperty<Lang>("CurrentLang");
            var existGFProduct = await ProductService.GetGFProductByArticleRefAsync(productScan.ArtRef, lang);
            if (existGFProduct != null)
            {
                return existGFProduct;
            }
            else
            {
                var productBase = await ManageProductType(productScan.ArtRef, lang);
                if (productBase != null)
                {
                    return productBase;
                }
            }

            return null;
        }
        /// <summary>
        /// Resolves the scans one after another, awaiting each lookup before the next, and keeps
        /// only non-null results in input order.
        /// </summary>
        private async Task<List<ProductBase>> GetProductAssociatedToProductScan(IEnumerable<ProductScan> listProductId)
        {
            var productList = new List<ProductBase>();

            foreach (var productScan in listProductId)
            {
                var productAssociated = await GetProductAssociatedToProductScan(productScan);
                if (productAssociated != null)
                {
                    productList.Add(productAssociated);
                }
            }

            return productList;
        }

        /// <summary>
        /// Tries GFProduct, then ProductRef, then OtherProduct by article reference or EAN, and
        /// stops at the first hit, so each later lookup runs only when the earlier one returned
        /// null. When all three miss, a placeholder OtherProduct is returned with the searched
        /// value as ArticleRef and the irrelevant text in the other fields, so this method never
        /// returns null.
        /// </summary>
        private async Task<ProductBase> ManageProductType(string value, Lang lang)
        {
            GFProduct gfProduct = null;
            ProductRef productRef = null;
            OtherProduct otherProduct = null;

            gfProduct = await ProductService.GetProductByArticleRefOrEANAsync<GFProduct>(value, null, lang);

            if (gfProduct == null)
            {
                productRef = await ProductService.GetProductByArticleRefOrEANAsync<ProductRef>(value, null, lang);

                if (productRef == null)
                {
                    otherProduct = await ProductService.GetProductByArticleRefOrEANAsync<OtherProduct>(value, null, lang);
                    if (otherProduct == null)
                    {
                        otherProduct = new OtherProduct()
                        {
                            ArticleRef = value,
                            Manufacturer = AppResources.irrelevant,
                            EAN = AppResources.irrelevant,
                            Description = AppResources.irrelevant,
                            ImageName = "",
                        };
                        return otherProduct;
                    }
                    else
                    {
                        return otherProduct;
                    }
                }
                else
                {
                    return productRef;
                }
            }
            else
            {
                return gfProduct;
            }

        }
    }
    #endregion
}
