/*
 * Backs the product information screen shown after a scan, which runs either as a new virtual
 * label or as a view of an already stored scan. With a NewVirtualQR navigation parameter it looks
 * the product up by article reference or EAN according to the VQRMode and lets the user fill in
 * what is missing before submitting. Without that parameter it loads the current ScanProperty's
 * stored virtual label and traceability read-only; Edit then unlocks fields and Reset restarts the
 * scan as a new virtual label. _VQRMode is set on both paths and decides which fields Edit
 * reopens, how a returning traceability scan sets Manufacturer and which manufacturer type Submit
 * stores. Submit writes the scan, generic data, virtual label and traceability records under one
 * scan id and then starts the flow towards WorkViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;
using i18n = TraceApp.Resx.AppResources;
using GFProduct = TraceApp.Model.GFProduct;
using OtherProduct = TraceApp.Model.OtherProduct;

namespace TraceApp.ViewModels
{
    public class ProductInfoViewModel : ViewModelWithFooter
    {
        #region Private fields
        /// <summary>
        /// The constructor rejects null for these four services, so handlers use them without
        /// checks.
        /// </summary>
        protected readonly IDecoderFactory _decoderFactory;
        protected readonly IScanService _scanService;
        protected readonly IGenericDataService _genericDataService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;
        /// <summary>
        /// Rules for fields the user must fill in: the only rule accepts any non-null, non-empty
        /// string. EAN and Description get these rules whenever the user is expected to enter them;
        /// the read-only load path builds them without rules.
        /// </summary>
        private readonly IEnumerable<Func<string, bool>> _newVirtualQrRules;
        /// <summary>
        /// Decides which manufacturer type submit stores: BRIRETO and RefGF map to BRIRETO, Other and
        /// UnKnown map to Other.
        /// </summary>
        private VQRMode _VQRMode;
        /// <summary>
        /// Id under which Submit stores every record. It comes from the ScanId parameter or the
        /// loaded ScanProperty, and Submit generates one when it is still null or empty.
        /// </summary>
        private string _scanId;
        /// <summary>
        /// Starts empty and is replaced only by a non-empty FusionCode parameter; Submit sends it
        /// with the new scan and copies it to Fu1 when it is non-empty.
        /// </summary>
        private string _fusionCode;
        /// <summary>
        /// True after an existing scan is loaded and false for a new virtual label; Edit leaves it
        /// unchanged. BackCommandHandler uses it to choose where Back goes.
        /// </summary>
        private bool _isEditableMode;
        /// <summary>
        /// Used only at the end of Submit to move on to the next step.
        /// </summary>
        private IFlowModel _flowModel;
        private string m_Manufacturer;
        private string m_ArtRef;
        private ValidateModel<string> m_Description;
        private ValidateModel<string> m_EAN;
        private TraceabilityModel m_Traceability;
        private bool m_IsTraceabilityVisible;
        private string m_TraceabilityDescription;
        private bool m_IsBatchNumberValidate;
        private string m_ProductInfoTitle;
        private string m_ProductInfoPicto;
        private bool m_TraceabilityDesactivated;
        private bool m_IsSubmitBackVisible;
        private bool m_IsResetEditVisible;
        private Command m_GetTraceabilityCommand;
        private Command m_GetEANCommand;
        private Command m_SubmitCommand;
        private Command m_BackCommand;
        private Command m_ResetCommand;
        private Command m_EditCommand;
        #endregion
        #region Public properties
        /// <summary>
        /// Like the other properties below, the setter raises PropertyChanged only when the value
        /// changes. Strings compare ordinally, so a change in case alone still notifies.
        /// </summary>
        public string Manufacturer
        {
            get => m_Manufacturer;
            set
            {
                if (string.Equals(m_Manufacturer, value, StringComparison.Ordinal))
                {
                    return;
                }

                m_Manufacturer = value;
                OnPropertyChanged(nameof(Manufacturer));
            }
        }

        public string ArtRef
        {
            get => m_ArtRef;
            set
            {
                if (string.Equals(m_ArtRef, value, StringComparison.Ordinal))
                {
                    return;
                }

                m_ArtRef = value;
                OnPropertyChanged(nameof(ArtRef));
            }
        }

        /// <summary>
        /// Replacing the ValidateModel goes through this setter. Writing Description.Model, as
        /// VirtualQrBehavior does, changes the existing instance and does not pass through here.
        /// </summary>
        public ValidateModel<string> Description
        {
            get => m_Description;
            set
            {
                if (Equals(Description, value))
                {
                    return;
                }

                m_Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public ValidateModel<string> EAN
        {
            get => m_EAN;
            set
            {
                if (Equals(EAN, value))
                {
                    return;
                }

                m_EAN = value;
                OnPropertyChanged(nameof(EAN));
            }
        }


        /// <summary>
        /// Several paths change members of the current instance in place and then call
        /// OnPropertyChanged(nameof(Traceability)) by hand, because this setter reacts only to a
        /// new instance.
        /// </summary>
        public TraceabilityModel Traceability
        {
            get => m_Traceability;
            set
            {
                if (Equals(m_Traceability, value))
                {
                    return;
                }

                m_Traceability = value;
                OnPropertyChanged(nameof(Traceability));
            }
        }

        /// <summary>
        /// Also steers Submit: when true, TR1, TR2 and the batch come from the traceability code;
        /// when false, the Description text is stored instead.
        /// </summary>
        public bool IsTraceabilityVisible
        {
            get => m_IsTraceabilityVisible;
            set
            {
                if (m_IsTraceabilityVisible == value)
                {
                    return;
                }

                m_IsTraceabilityVisible = value;
                OnPropertyChanged(nameof(IsTraceabilityVisible));
            }
        }

        public string TraceabilityDescription
        {
            get => m_TraceabilityDescription;
            set
            {
                if (string.Equals(m_TraceabilityDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                m_TraceabilityDescription = value;
                OnPropertyChanged(nameof(TraceabilityDescription));
            }
        }

        /// <summary>
        /// Recomputed by ValidateBatchNumber from whether Traceability has a batch number. The load
        /// path forces it to true and the GF virtual-label path starts it at false.
        /// </summary>
        public bool IsBatchNumberValidate
        {
            get => m_IsBatchNumberValidate;
            set
            {
                if (m_IsBatchNumberValidate == value)
                {
                    return;
                }

                m_IsBatchNumberValidate = value;
                OnPropertyChanged(nameof(IsBatchNumberValidate));
            }
        }

        public string ProductInfoTitle
        {
            get => m_ProductInfoTitle;
            set
            {
                if (string.Equals(m_ProductInfoTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                m_ProductInfoTitle = value;
                OnPropertyChanged(nameof(ProductInfoTitle));
            }
        }

        public string ProductInfoPicto
        {
            get => m_ProductInfoPicto;
            set
            {
                if (string.Equals(m_ProductInfoPicto, value, StringComparison.Ordinal))
                {
                    return;
                }

                m_ProductInfoPicto = value;
                OnPropertyChanged(nameof(ProductInfoPicto));
            }
        }

        /// <summary>
        /// While true, GetTraceabilityCommand cannot execute. The load path sets it and Edit clears
        /// it.
        /// </summary>
        public bool TraceabilityDesactivated
        {
            get => m_TraceabilityDesactivated;
            set
            {
                if (m_TraceabilityDesactivated == value)
                {
                    return;
                }

                m_TraceabilityDesactivated = value;
                OnPropertyChanged(nameof(TraceabilityDesactivated));
            }
        }

        /// <summary>
        /// Submit/Back and Reset/Edit are shown alternately: a new virtual label or edit mode shows
        /// Submit/Back, and a loaded virtual label shows Reset/Edit. A loaded scan with no virtual
        /// label shows neither pair.
        /// </summary>
        public bool IsSubmitBackVisible
        {
            get => m_IsSubmitBackVisible;
            set
            {
                if (m_IsSubmitBackVisible == value)
                {
                    return;
                }

                m_IsSubmitBackVisible = value;
                OnPropertyChanged(nameof(IsSubmitBackVisible));
            }
        }

        public bool IsResetEditVisible
        {
            get => m_IsResetEditVisible;
            set
            {
                if (m_IsResetEditVisible == value)
                {
                    return;
                }

                m_IsResetEditVisible = value;
                OnPropertyChanged(nameof(IsResetEditVisible));
            }
        }

        /// <summary>
        /// GetTraceabilityCommand and GetEANCommand run the same handler. Only their CanExecute
        /// predicates differ, and the handler also passes the results of both predicates on to the
        /// scan screen.
        /// </summary>
        public Command GetTraceabilityCommand
        {
            get => m_GetTraceabilityCommand;

            private set
            {
                if (Equals(GetTraceabilityCommand, value))
                {
                    return;
                }

                m_GetTraceabilityCommand = value;
                OnPropertyChanged(nameof(GetTraceabilityCommand));
            }
        }

        public Command GetEANCommand
        {
            get => m_GetEANCommand;

            private set
            {
                if (Equals(GetEANCommand, value))
                {
                    return;
                }

                m_GetEANCommand = value;
                OnPropertyChanged(nameof(GetEANCommand));
            }
        }

        public Command SubmitCommand
        {
            get => m_SubmitCommand;

            private set
            {
                if (Equals(SubmitCommand, value))
                {
                    return;
                }

                m_SubmitCommand = value;
                OnPropertyChanged(nameof(SubmitCommand));
            }
        }

        public Command BackCommand
        {
            get => m_BackCommand;

            private set
            {
                if (Equals(BackCommand, value))
                {
                    return;
                }

                m_BackCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public Command ResetCommand
        {
            get => m_ResetCommand;

            private set
            {
                if (Equals(ResetCommand, value))
                {
                    return;
                }

                m_ResetCommand = value;
                OnPropertyChanged(nameof(ResetCommand));
            }
        }

        public Command EditCommand
        {
            get => m_EditCommand;

            private set
            {
                if (Equals(EditCommand, value))
                {
                    return;
                }

                m_EditCommand = value;
                OnPropertyChanged(nameof(EditCommand));
            }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Creates the commands and a Traceability whose fields are all empty strings, so code
        /// running before any decode can read those fields without null checks.
        /// </summary>
        public ProductInfoViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, IDecoderFactory decoderFactory, IScanService scanService, IFlowModel flowModel, IGenericDataService genericDataService, IDeviceIdentifierService deviceIdentifierService) :
            base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            this._flowModel = flowModel;

            _decoderFactory = decoderFactory ?? throw new ArgumentNullException(nameof(decoderFactory));
            _scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
            _genericDataService = genericDataService ?? throw new ArgumentNullException(nameof(genericDataService));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));

            // Command takes a void delegate, so each async handler is awaited inside an async
            // lambda.
            BackCommand = new Command(async () => await BackCommandHandler());
            SubmitCommand = new Command(async () => await SubmitCommandHandler());
            ResetCommand = new Command(async () => await ResetCommandHandler());
            EditCommand = new Command(EditCommandHandler);
            // Command evaluates CanExecute again only on ChangeCanExecute; the code calls it after
            // changing EAN or TraceabilityDesactivated.
            GetTraceabilityCommand = new Command(async () => await GetTraceabilityEANCommandHandler(), CanGetTraceability);
            GetEANCommand = new Command(async () => await GetTraceabilityEANCommandHandler(), CanGetEAN);

            _fusionCode = string.Empty;

            Traceability = new TraceabilityModel()
            {
                TraceabilityCode = string.Empty,
                BatchNumber = string.Empty,
                Component = string.Empty,
                Dimension = string.Empty,
                Manufacturer = string.Empty,
                Material = string.Empty,
                SDR = string.Empty,
            };

            _newVirtualQrRules = new List<Func<string, bool>>
            {
                (x) => !string.IsNullOrEmpty(x),
            };
        }
        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Dispatches on navigation mode. Back merges values coming back from the screen that was
        /// left. New decodes an optional traceability code, takes FusionCode and ScanId, then runs
        /// either the new-virtual-label path or the load path. Null parameters give a null mode,
        /// which matches no case, so nothing happens.
        /// </summary>
        public async override Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            switch (parameters?.NavigationMode)
            {
                case NavigationMode.Back:
                    await NavigationBackBehavior(parameters);
                    break;

                case NavigationMode.New:
                    // Language used for the product lookups in the virtual-label path.
                    var lang = UiService.GetProperty<Lang>("CurrentLang");

                    if (parameters.ContainsKey("Tracability"))
                    {
                        var scanResultTracability = (ScanCallBackModel)parameters["Tracability"];
                        // Decoding needs both Value and Type to be non-empty; otherwise the empty
                        // Traceability from the constructor stays.
                        if (!string.IsNullOrEmpty(scanResultTracability.Value) && !string.IsNullOrEmpty(scanResultTracability.Type))
                        {
                            Traceability = await _decoderFactory.CreateForType(scanResultTracability.Type, 1).DecodeWholeAsync(scanResultTracability.Value);
                        }
                    }

                    // Save FusionCode
                    if (parameters.ContainsKey("FusionCode"))
                    {
                        var fu = (string)parameters["FusionCode"];
                        if (!string.IsNullOrEmpty(fu))
                        {
                            _fusionCode = fu;
                        }
                    }

                    if (parameters.ContainsKey("ScanId"))
                    {
                        // Unlike FusionCode, ScanId is taken even when it is null or empty; Submit
                        // then generates one.
                        _scanId = (string)parameters["ScanId"];
                    }

                    // The decode above runs before either path, so both paths see a decoded
                    // Traceability and keep its code instead of looking one up.
                    if (parameters.ContainsKey("NewVirtualQR"))
                    {
                        await VirtualQrBehavior(parameters, lang).ConfigureAwait(false);
                    }
                    else
                    {
                        await EditProductInfoBehavior();
                    }

                    break;
            }
        }

        /// <summary>
        /// Builds a fresh virtual label. Description and EAN start empty with the required rules,
        /// the VQRMode in the info chooses how the product is looked up and which fields are
        /// filled, and the screen ends in non-editable mode with Submit/Back shown.
        /// </summary>
        private async Task VirtualQrBehavior(NavigationParameters parameters, Lang lang)
        {
            var virtualQrInfo = (VirtualQrInfo)parameters["NewVirtualQR"];

            Description = new ValidateModel<string>(string.Empty, _newVirtualQrRules);
            EAN = new ValidateModel<string>(string.Empty, _newVirtualQrRules);

            // A traceability code decoded during navigation makes the block visible whatever the
            // mode.
            if (Traceability != null && !string.IsNullOrEmpty(Traceability.TraceabilityCode))
            {
                IsTraceabilityVisible = true;
            }

            if (virtualQrInfo != null)
            {
                switch (virtualQrInfo.VQRMode)
                {
                    case VQRMode.GF:
                        // Set before the lookup because the new Traceability built below copies it
                        // as its manufacturer.
                        Manufacturer = i18n.tv_virtualLabel_productGf;

                        var gfProduct = await ProductService.GetProductByArticleRefOrEANAsync<GFProduct>(virtualQrInfo.ArtRef, virtualQrInfo.EAN, lang);
                        if (gfProduct != null)
                        {
                            EAN.Model = gfProduct.EAN ?? string.Empty;
                            ArtRef = gfProduct.ArticleRef ?? string.Empty;
                            Description.Model = gfProduct.Name ?? string.Empty;

                            if (Traceability != null)
                            {
                                // Traceability is replaced with one built from the product only
                                // when no code was decoded; a decoded model is kept. For example,
                                // with no scan and a product whose SDR is set, a new model
                                // carrying that SDR is used and the block becomes visible.
                                Traceability = string.IsNullOrEmpty(Traceability.TraceabilityCode) ? new TraceabilityModel
                                {
                                    Manufacturer = Manufacturer,
                                    Dimension = gfProduct.Dimension,
                                    SDR = gfProduct.SDR,
                                    Component = gfProduct.Name,
                                    Material = gfProduct.Material,
                                } : Traceability;

                                if (!string.IsNullOrEmpty(Traceability.SDR) || !string.IsNullOrEmpty(Traceability.Dimension) || !string.IsNullOrEmpty(Traceability.Material))
                                {
                                    IsTraceabilityVisible = true;
                                }
                            }

                            // For a BRIRETO product the batch number starts as not validated; no
                            // batch has been entered yet.
                            IsBatchNumberValidate = false;
                        }

                        break;

                    case VQRMode.RefGF:
                        // RefGF looks the product up as a ProductRef. Description is cleared, so
                        // the non-empty rule reports it as invalid at the RaiseValidation near the
                        // end of this method.
                        var refGfProduct = await ProductService.GetProductByArticleRefOrEANAsync<ProductRef>(virtualQrInfo.ArtRef, virtualQrInfo.EAN, lang);
                        if (refGfProduct != null)
                        {
                            EAN.Model = refGfProduct.EAN ?? string.Empty;
                            ArtRef = refGfProduct.ArticleRef ?? string.Empty;
                            Manufacturer = i18n.tv_virtualLabel_productGf;
                            Description.Model = string.Empty;
                        }

                        break;

                    case VQRMode.Other:
                        // Other takes manufacturer and description straight from the product
                        // record.
                        var otherProduct = await ProductService.GetProductByArticleRefOrEANAsync<OtherProduct>(virtualQrInfo.ArtRef, virtualQrInfo.EAN, lang);
                        if (otherProduct != null)
                        {
                            EAN.Model = otherProduct.EAN ?? string.Empty;
                            ArtRef = otherProduct.ArticleRef ?? string.Empty;
                            Manufacturer = otherProduct.Manufacturer ?? string.Empty;
                            Description.Model = otherProduct.Description ?? string.Empty;

                            Description.RaiseValidation();
                        }

                        break;

                    case VQRMode.UnKnown:
                        // In UnKnown mode the manufacturer is chosen in this order: the decoded
                        // traceability manufacturer, then the product's manufacturer, then the
                        // generic label for other products.
                        var otherUnknowProduct = await ProductService.GetProductByArticleRefOrEANAsync<OtherProduct>(virtualQrInfo.ArtRef, virtualQrInfo.EAN, lang);
                        if (otherUnknowProduct != null)
                        {
                            Manufacturer = string.IsNullOrEmpty(Traceability.Manufacturer)
                            ? string.IsNullOrEmpty(otherUnknowProduct.Manufacturer) ? i18n.tv_virtualLabel_productOther : otherUnknowProduct.Manufacturer
                            : Traceability.Manufacturer;

                            EAN.Model = otherUnknowProduct.EAN ?? string.Empty;
                            ArtRef = otherUnknowProduct.ArticleRef ?? string.Empty;
                            Description.Model = otherUnknowProduct.Description ?? string.Empty;
                        }
                        else
                        {
                            // With no product found, EAN and ArtRef are taken from the navigation
                            // info itself and the description is left for the user to fill in.
                            Manufacturer = string.IsNullOrEmpty(Traceability.Manufacturer) ? i18n.tv_virtualLabel_productOther : Traceability.Manufacturer;
                            EAN.Model = virtualQrInfo.EAN ?? string.Empty;
                            ArtRef = virtualQrInfo.ArtRef ?? string.Empty;
                            Description.Model = string.Empty;
                        }

                        break;
                }
            }

            // A null info leaves the fields empty and falls back to UnKnown.
            _VQRMode = virtualQrInfo?.VQRMode ?? VQRMode.UnKnown;
            // EAN may now hold a value, so CanGetEAN is asked again.
            GetEANCommand.ChangeCanExecute();
            IsSubmitBackVisible = true;

            ProductInfoPicto = "TraceApp.Assets.sign_virtual_qr.png";

            // Validating here makes required fields that are still empty show as invalid at once.
            Description.RaiseValidation();
            EAN.RaiseValidation();

            _isEditableMode = false;
            DisableAllCommand = true;
        }

        /// <summary>
        /// Loads the stored scan read-only. Stored traceability is used only when none was decoded
        /// during navigation. A scan with no virtual label goes through the GF product lookup;
        /// otherwise the label's stored Type chooses the lookup. The method ends with the
        /// traceability scan disabled and _isEditableMode set.
        /// </summary>
        private async Task EditProductInfoBehavior()
        {
            var lang = UiService.GetProperty<Lang>("CurrentLang");

            // Get virtual QR code from DB if it exists
            var virtualQr = await ProductService.GetVirualQrCode(ScanProperty.Id);

            var trace = await ProductService.GetTraceability(ScanProperty.Id);
            if (trace != null)
            {
                // Same rule as VirtualQrBehavior: a code decoded during navigation wins over the
                // stored record.
                Traceability = string.IsNullOrEmpty(Traceability.TraceabilityCode) ? new TraceabilityModel()
                {
                    TraceabilityCode = trace.TraceabilityCode,
                    BatchNumber = trace.BatchNumber,
                    Component = trace.Component,
                    Dimension = trace.Dimension,
                    Manufacturer = trace.Manufacturer,
                    Material = trace.Material,
                    SDR = trace.SDR,
                } : Traceability;
            }

            // Taking the id from the current scan means a submit after Edit writes under the same
            // id.
            ArtRef = ScanProperty.Art;
            _scanId = ScanProperty.Id;

            // A scan with no stored virtual label is treated as a real BRIRETO product label, which
            // cannot be edited or reset.
            if (virtualQr == null)
            {
                // Get GFProduct
                await ManageGfProduct(ScanProperty, lang, () => Task.Run(() => { EAN = new ValidateModel<string>(string.Empty); _VQRMode = VQRMode.GF; }));

                ProductInfoTitle = i18n.tv_virtualInstructions_notEditable;
                ProductInfoPicto = "TraceApp.Assets.sign_gf_qr.png";
                IsResetEditVisible = false;
            }
            else
            {
                // A decoded code is kept; otherwise the code stored with the virtual label is
                // used.
                Traceability.TraceabilityCode = !string.IsNullOrEmpty(Traceability.TraceabilityCode) ? Traceability.TraceabilityCode : virtualQr.Traceability;

                switch (virtualQr.Type)
                {
                    case ManufacturerType.GF:
                        // Runs only when no GF product matches. It falls back to the reference
                        // product table and switches the mode to RefGF.
                        Func<Task> actionWhenProductNull = async () =>
                        {
                            var refGfProduct = await ProductService.GetProductByArticleRefOrEANAsync<ProductRef>(ScanProperty.Art, ScanProperty.EAN, lang);
                            // If no reference product is found either, the EAN stored with the
                            // virtual label is shown, as for other manufacturers below.
                            EAN = new ValidateModel<string>(refGfProduct?.EAN ?? virtualQr.Ean);
                            _VQRMode = VQRMode.RefGF;
                        };

                        await ManageGfProduct(ScanProperty, lang, actionWhenProductNull);

                        break;
                    case ManufacturerType.Other:
                        // Decodes the code again with the decoder that matches its format. When
                        // the format is not recognised, ExtractTraceability hides the block and
                        // returns an empty model.
                        Traceability = await ExtractTraceability();
                        var otherProduct = await ProductService.GetProductByArticleRefOrEANAsync<OtherProduct>(ScanProperty.Art, ScanProperty.EAN, lang);
                        if (otherProduct != null)
                        {
                            EAN = new ValidateModel<string>(otherProduct.EAN);
                            Manufacturer = otherProduct.Manufacturer;
                            _VQRMode = VQRMode.Other;
                        }
                        else
                        {
                            // When a stored trace exists with an empty manufacturer, the generic
                            // label for other products is shown. Otherwise the manufacturer of the
                            // Traceability just extracted is used.
                            Manufacturer = trace != null ? string.IsNullOrEmpty(trace.Manufacturer) ? i18n.tv_virtualLabel_productOther : Traceability.Manufacturer : Traceability.Manufacturer;
                            EAN = new ValidateModel<string>(virtualQr?.Ean);
                            _VQRMode = VQRMode.UnKnown;
                        }

                        break;
                }

                // Description from the virtual label is used only if the traceability block is
                // hidden and nothing has set Description yet, for example a GF product with no
                // name and no physical data.
                if (!IsTraceabilityVisible && Description == null)
                {
                    Description = new ValidateModel<string>(virtualQr.Description);
                    Description.RaiseValidation();
                }

                ProductInfoTitle = i18n.tv_virtualInstructions_read;
                ProductInfoPicto = "TraceApp.Assets.sign_virtual_qr.png";

                IsResetEditVisible = true;
            }

            // A loaded scan counts as having a validated batch and cannot scan traceability again
            // until Edit.
            IsBatchNumberValidate = true;
            IsSubmitBackVisible = false;
            TraceabilityDesactivated = true;
            EAN?.RaiseValidation();
            // Raised by hand because several branches above change Traceability in place.
            OnPropertyChanged(nameof(Traceability));
            // TraceabilityDesactivated has just changed, so the command's CanExecute is asked
            // again.
            GetTraceabilityCommand.ChangeCanExecute();

            _isEditableMode = true;
        }

        /// <summary>
        /// Fills the fields from the BRIRETO product. The traceability block is shown only when the
        /// product has a dimension, material or SDR. When no product is found, the given fallback
        /// runs.
        /// </summary>
        private async Task ManageGfProduct(ScanProperty scan, Lang lang, Func<Task> actionWhenProductNull)
        {
            Manufacturer = i18n.tv_virtualLabel_productGf;
            var gfProduct = await ProductService.GetProductByArticleRefOrEANAsync<GFProduct>(scan.Art, scan.EAN, lang);
            if (gfProduct != null)
            {
                // A product with no dimension, material or SDR shows its name as Description
                // instead; a blank name leaves Description null.
                if (string.IsNullOrEmpty(gfProduct.Dimension) && string.IsNullOrEmpty(gfProduct.Material) && string.IsNullOrEmpty(gfProduct.SDR))
                {
                    Description = string.IsNullOrEmpty(gfProduct.Name) ? null : new ValidateModel<string>(gfProduct.Name);
                    Description?.RaiseValidation();
                    IsTraceabilityVisible = false;
                }
                else
                {
                    // Fills the current Traceability instance in place, keeping any code and batch
                    // already on it.
                    Traceability.Component = gfProduct.Name;
                    Traceability.Dimension = gfProduct.Dimension;
                    Traceability.Material = gfProduct.Material;
                    Traceability.SDR = gfProduct.SDR;
                    Traceability.Manufacturer = Manufacturer;
#pragma warning disable 4014
                    TraceabilityDescription = i18n.traceabilityDescription;
#pragma warning restore 4014
                    IsTraceabilityVisible = true;
                }

                EAN = new ValidateModel<string>(gfProduct.EAN);
                _VQRMode = VQRMode.GF;
            }
            else
            {
                await actionWhenProductNull();
            }

            // Set again because the fallback may have changed Manufacturer; this way a BRIRETO scan
            // always ends with the BRIRETO label.
            Manufacturer = i18n.tv_virtualLabel_productGf;
        }

        /// <summary>
        /// Chooses a decoder from the code's format through CommonService. An
        /// InvalidOperationException from choosing the type or creating the decoder counts as an
        /// unrecognised code and yields an all-empty model with the block hidden. The decode task
        /// is returned without being awaited, so anything it throws surfaces at the caller's await,
        /// outside this catch.
        /// </summary>
        private Task<TraceabilityModel> ExtractTraceability()
        {
            try
            {
                var flowType = CommonService.GetDecoderType(Traceability.TraceabilityCode);
                var decoder = _decoderFactory.CreateForType(flowType, 1);
                {
                    // Visibility and description are set before the decode completes.
                    IsTraceabilityVisible = true;
#pragma warning disable 4014
                    TraceabilityDescription = i18n.traceabilityDescription;
#pragma warning restore 4014
                    return decoder.DecodeWholeAsync(Traceability.TraceabilityCode);
                }
            }
            catch (InvalidOperationException)
            {
                IsTraceabilityVisible = false;
#pragma warning disable 4014
                TraceabilityDescription = string.Empty;
#pragma warning restore 4014
                return Task.FromResult(new TraceabilityModel()
                {
                    TraceabilityCode = string.Empty,
                    BatchNumber = string.Empty,
                    Component = string.Empty,
                    Dimension = string.Empty,
                    Manufacturer = string.Empty,
                    Material = string.Empty,
                    SDR = string.Empty,
                });
            }
        }

        /// <summary>
        /// Merges values returned from the scan screen: an optional traceability scan result and an
        /// optional EAN.
        /// </summary>
        private async Task NavigationBackBehavior(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("Tracability"))
            {
                var scanResultTracability = (ScanCallBackModel)parameters["Tracability"];
                // Only Type is checked on this path; the decoded model replaces Traceability
                // entirely.
                if (!string.IsNullOrEmpty(scanResultTracability.Type))
                {
                    var tracability = await _decoderFactory.CreateForType(scanResultTracability.Type, 1).DecodeWholeAsync(scanResultTracability.Value);

                    // In BRIRETO mode the product's manufacturer label is kept. In other modes the
                    // manufacturer comes from the decoded code.
                    if (_VQRMode == VQRMode.GF)
                    {
                        Traceability = tracability;
                        OnPropertyChanged(nameof(Traceability));
                    }
                    else
                    {
                        Traceability = tracability;
                        Manufacturer = Traceability.Manufacturer;
                    }

#pragma warning disable 4014
                    TraceabilityDescription = i18n.traceabilityDescription;
#pragma warning restore 4014
                    IsTraceabilityVisible = true;
                    Traceability.TraceabilityCode = tracability.TraceabilityCode;
                }
                else
                {
                    // Without a code, the BRIRETO block stays visible for the product data; other
                    // modes hide it.
                    IsTraceabilityVisible = _VQRMode == VQRMode.GF;

                    if (Traceability != null)
                    {
                        Traceability.TraceabilityCode = string.Empty;
                        Traceability.BatchNumber = string.Empty;
                        OnPropertyChanged(nameof(Traceability));
                    }

#pragma warning disable 4014
                    TraceabilityDescription = string.Empty;
#pragma warning restore 4014
                }

                // Batch validity follows the new or cleared Traceability.
                ValidateBatchNumber();
            }

            if (parameters.ContainsKey("EAN"))
            {
                // A returned EAN is taken only when the current one is missing or not valid, so a
                // valid looked-up EAN is not overwritten. The new value gets the required rules.
                if (EAN == null || !EAN.IsValidate)
                {
                    EAN = new ValidateModel<string>((string)parameters["EAN"], _newVirtualQrRules);
                }
            }
        }

        /// <summary>
        /// For a loaded scan, including after Edit, Back navigates to this screen type again with
        /// no parameters (passing null, null, false) instead of popping; for a new virtual label it
        /// goes back.
        /// </summary>
        private Task BackCommandHandler()
        {
            if (_isEditableMode)
            {
                return NavigationService.NavigateAsync<ProductInfoViewModel>(null, null, false);
            }

            return NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Builds the description or traceability parts and maps _VQRMode to a manufacturer type.
        /// It then writes four records under _scanId at the same time, copies the last job name,
        /// stores the selected job, saves the new ScanProperty and hands over to the flow.
        /// </summary>
        private async Task SubmitCommandHandler()
        {
            string desc = null;
            string tr1 = string.Empty;
            string tr2 = string.Empty;
            string batch = string.Empty;

            var user = UiService.GetProperty<User>("UserProperty");
            var deviceId = _deviceIdentifierService.GetDeviceId();
            // The generated id is VQR followed by 14 digits of the UTC time, from year to second.
            if (string.IsNullOrEmpty(_scanId))
            {
                _scanId = $"VQR{DateTime.UtcNow.ToString("yyyyMMddHHmmss")}";
            }

            // With the block hidden, only the description is stored and TR1, TR2 and the batch
            // stay empty. With the block visible but no code, all three stay empty and desc stays
            // null.
            if (!IsTraceabilityVisible)
            {
                desc = Description?.Model;
            }
            else if (!string.IsNullOrEmpty(Traceability?.TraceabilityCode))
            {
                // Codes starting with ~0 are not split; the batch is taken from the decoded model.
                if (Traceability.TraceabilityCode.StartsWith("~0"))
                {
                    batch = Traceability.BatchNumber;
                }
                else
                {
                    // The first 15 characters are split 9 + 6. For example, a 25-character code
                    // gives TR1 from characters 0–8, the batch from 9–14 and TR2 from 15–24; a
                    // code of 15 to 24 characters leaves TR2 empty.
                    tr1 = Traceability.TraceabilityCode.Substring(0, 9);
                    batch = Traceability.TraceabilityCode.Substring(9, 6);

                    // TR2 starts at index 15 and takes 10 characters, so it needs at least 25.
                    if (Traceability.TraceabilityCode.Length >= 25)
                    {
                        tr2 = Traceability.TraceabilityCode.Substring(15, 10);
                    }
                }
            }

            // Query-style string carrying the scan id, article and the parts above; the fusion and
            // TR3/TR4 fields are left empty.
            string genericJson = $"HTTP://QR-UT.COM?{_scanId}&ART={ArtRef}&TR1={tr1}&TR2={tr2}&BAT={batch}&FU1=&TR3=&TR4=&FU2=";

            ManufacturerType manufacturer;
            switch (_VQRMode)
            {
                case VQRMode.GF:
                case VQRMode.RefGF:
                    manufacturer = ManufacturerType.GF;
                    break;

                case VQRMode.Other:
                case VQRMode.UnKnown:
                    manufacturer = ManufacturerType.Other;
                    break;

                // Any other enum value throws before anything is written.
                default:
                    throw new InvalidOperationException("Unknonw VQRType");
            }

            // The four writes run at the same time with no order between them and share user,
            // device and _scanId. EAN.Model and Traceability are read directly, so both must be
            // set by this point.
            await Task.WhenAll(
                _scanService.AddNewScanAsync(user.UserId, deviceId, _scanId, ArtRef, _fusionCode, string.Empty, string.Empty),
                _genericDataService.AddGenericDataAsync(user.UserId, deviceId, _scanId, GenericType.WP, genericJson),
                ProductService.AddVirtualQRAsync(user.UserId, deviceId, _scanId, manufacturer, ArtRef, EAN.Model, Traceability.TraceabilityCode, desc),
                ProductService.AddTraceabilityAsync(user.UserId, deviceId, _scanId, Traceability));

            // Reads the JobName stored for the current ScanProperty and keeps it as LastJobName
            // before ScanProperty is replaced below.
            if (ScanProperty != null)
            {
                var lastJobName = await _genericDataService.GetGenericDataAsync(ScanProperty.Id, GenericType.JobName);
                await UiService.SavePropertyAsync("LastJobName", lastJobName);
            }

            await FillAssetWithDefaultJob(user, deviceId);

            // The new ScanProperty replaces the stored one, so the screens that follow work on the
            // scan just written.
            var scanProperty = new ScanProperty { Id = _scanId, Art = ArtRef };
            if (!string.IsNullOrEmpty(_fusionCode))
            {
                scanProperty.Fu1 = _fusionCode;
            }

            await UiService.SavePropertyAsync("ScanProperty", scanProperty, false);

            await _flowModel.BeginFlowOrNavigateTo(typeof(WorkViewModel));
        }

        private Task GetTraceabilityEANCommandHandler()
        {
            // Passes the current results of both predicates so the scan screen knows which values
            // to ask for.
            var parameters = new NavigationParameters();
            parameters.Add("WithEan", CanGetEAN());
            parameters.Add("WithTraceability", CanGetTraceability());
            return NavigationService.NavigateAsync<ScanEANAndTraceabilityViewModel>(parameters);
        }

        /// <summary>
        /// Switches to editing: the traceability scan is enabled again. In UnKnown mode EAN, and in
        /// UnKnown or RefGF mode Description, are rebuilt with the required rules while keeping
        /// their current text. GF and Other keep their looked-up values without rules.
        /// </summary>
        private void EditCommandHandler()
        {
            TraceabilityDesactivated = false;
            if (_VQRMode == VQRMode.UnKnown)
            {
                EAN = new ValidateModel<string>(EAN?.Model, _newVirtualQrRules);
            }

            if ((_VQRMode == VQRMode.UnKnown) || (_VQRMode == VQRMode.RefGF))
            {
                Description = new ValidateModel<string>(Description?.Model, _newVirtualQrRules);
            }

            // Recomputes batch validity, which the load path had forced to true.
            ValidateBatchNumber();

            IsResetEditVisible = false;
            IsSubmitBackVisible = true;
            DisableAllCommand = true;

            ProductInfoTitle = i18n.tv_virtualInstructions_edition;
        }

        /// <summary>
        /// After confirmation, opens ScanUnavailableViewModel with a NewVirtualQR info built from
        /// the current ArtRef, EAN and mode, plus the same ScanId. These are the same keys
        /// OnNavigatingTo and VirtualQrBehavior read.
        /// </summary>
        private async Task ResetCommandHandler()
        {
            var resetConfirmation = await UiService.YesNoAlert(i18n.caution, i18n.are_you_sure);
            if (resetConfirmation)
            {
                var param = new NavigationParameters()
                {
                    { "NewVirtualQR", new VirtualQrInfo { ArtRef = ArtRef, EAN = EAN?.Model, VQRMode = _VQRMode } },
                    { "ScanId", _scanId },
                };

                await NavigationService.NavigateAsync<ScanUnavailableViewModel>(param);
            }
        }

        private bool CanGetTraceability() => !TraceabilityDesactivated;

        /// <summary>
        /// EAN can be fetched only while it is missing or not valid.
        /// </summary>
        private bool CanGetEAN() => EAN == null || !EAN.IsValidate;

        /// <summary>
        /// Needs a non-null Traceability. An empty or null batch number counts as not validated.
        /// </summary>
        private void ValidateBatchNumber()
        {
            IsBatchNumberValidate = !string.IsNullOrEmpty(Traceability.BatchNumber);
        }

        /// <summary>
        /// Without a selected job nothing is written. Otherwise the job id is stored as RuleText
        /// and its name as JobName, one after the other.
        /// </summary>
        private async Task FillAssetWithDefaultJob(User user, string deviceId)
        {
            var SelectedJob = UiService.GetProperty<JobModel>("SelectedJob");
            if (SelectedJob != null)
            {
                await _genericDataService.AddGenericDataAsync(user.UserId, deviceId, _scanId, GenericType.RuleText, SelectedJob.Id.ToString());
                await _genericDataService.AddGenericDataAsync(user.UserId, deviceId, _scanId, GenericType.JobName, SelectedJob.Name);
            }
        }
        #endregion
    }
}
