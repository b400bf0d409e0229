/*
 * Manages the list of products linked to the current scan: it loads the scan's saved links,
 * decodes each stored code into a display row, and lets the user fill, save and delete rows. Two
 * collections run side by side: ProductList holds the rows the view binds to, and
 * _linkedProductList maps each row's Key Guid to the LinkedProduct record that is persisted. A new
 * pending row is appended only when every row passes validation; returning from a scan page fills
 * the last row and stores the scanned code as its record's Ref. Deleting shifts later ranks down,
 * blanks the deleted record, saves every saved record and then rebuilds the pending row.
 * OnNavigatingTo must run first, because it reads the user and device id that saving and deleting
 * stamp onto records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;
using static TraceApp.Factory.TraceabilityExtractor;
using GFProduct = TraceApp.Model.GFProduct;
using OtherProduct = TraceApp.Model.OtherProduct;

namespace TraceApp.ViewModels
{
    public class LinkProductViewModel : ViewModelWithProduct
    {
        protected readonly ILinkedProductService _linkedProductService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;
        /// <summary>
        /// Rules handed to every row's ValidateModel; the single rule passes only when the row's
        /// Description is not blank, so an empty pending row fails it.
        /// </summary>
        private IEnumerable<Func<LinkedProductItem, bool>> _commonRules;
        /// <summary>
        /// Keys are the Guids stored in LinkedProductItem.Key, created in this class rather than
        /// taken from the database; a record with a ScanId counts as saved, and one with a blank
        /// Ref belongs to the pending row.
        /// </summary>
        private IDictionary<Guid, LinkedProduct> _linkedProductList;
        /// <summary>
        /// _user and _deviceId are only read in OnNavigatingTo and are stamped on records by the
        /// validate and delete handlers, so those handlers depend on navigation having run.
        /// </summary>
        private User _user;
        private string _deviceId;

        #region Properties

        private bool _isValidateVisible;

        /// <summary>
        /// Mirrors the latest result of CanValidate, so the view can hide the validate control
        /// whenever the command could not run.
        /// </summary>
        public bool IsValidateVisible
        {
            get { return _isValidateVisible; }
            set
            {
                if (_isValidateVisible == value) return;
                _isValidateVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isAllDisable;

        /// <summary>
        /// Set by AddANewLinkedProductIfNeeded once four rows are validated; CanValidate then
        /// returns false, so no further row can be saved.
        /// </summary>
        public bool IsAllDisable
        {
            get { return _isAllDisable; }
            set
            {
                if (_isAllDisable == value) return;
                _isAllDisable = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<ValidateModel<LinkedProductItem>> _productList;

        public ObservableCollection<ValidateModel<LinkedProductItem>> ProductList
        {
            get { return _productList; }
            private set
            {
                if (Equals(ProductList, value)) return;
                _productList = value;
                OnPropertyChanged();
            }
        }

        private Command<ValidateModel<LinkedProductItem>> _deleteLinkProductCommand;

        public Command<ValidateModel<LinkedProductItem>> DeleteLinkProductCommand
        {
            get { return _deleteLinkProductCommand; }
            private set
            {
                if (Equals(DeleteLinkProductCommand, value)) return;
                _deleteLinkProductCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _goToScanLinkedCommand;
        public Command GoToScanLinkedCommand
        {
            get { return _goToScanLinkedCommand; }
            private set
            {
                if (Equals(_goToScanLinkedCommand, value)) return;
                _goToScanLinkedCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _validateCommand;
        public Command ValidateCommand
        {
            get { return _validateCommand; }
            private set
            {
                if (Equals(_validateCommand, value)) return;
                _validateCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor

        public LinkProductViewModel(IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService,
            IScanService scanService,
            ILinkedProductService linkedProductService,
            IPicturesService picturesService,
            IProductImageService productImageService,
            IDecoderFactory decoderFactory,
            IDeviceIdentifierService deviceIdentifierService)
            : base(uiService,
                navigationService,
                loggerService,
                weldingService,
                productService,
                commonService,
                settingService,
                scanService,
                decoderFactory,
                picturesService,
                productImageService)
        {
            _linkedProductService = linkedProductService ?? throw new ArgumentNullException(nameof(linkedProductService));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));
            ProductList = new ObservableCollection<ValidateModel<LinkedProductItem>>();
            DeleteLinkProductCommand = new Command<ValidateModel<LinkedProductItem>>(async linkedProduct => await DeleteLinkProductCommandHandler(linkedProduct));
            GoToScanLinkedCommand = new Command(async () => await GoToScanLinkedCommandHandler());
            // CanValidate serves as the can-execute check and also updates IsValidateVisible, so
            // every re-query of the command refreshes both.
            ValidateCommand = new Command(async () => await ValidateCommandHandler(), CanValidate);
            _commonRules = new List<Func<LinkedProductItem, bool>>
            {
                Model =>
                {
                    return !string.IsNullOrWhiteSpace(Model.Description);
                }
            };
            // The pending record has a blank Ref, and
            // DeleteLinkProductCommandHandler finds and removes it by that.
            _linkedProductList = new Dictionary<Guid, LinkedProduct>();
        }

        #endregion

        #region Overrides

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            // A null parameters gives a null mode, which matches no branch, so only the loading
            // and validate state at the end are reset.
            var mode = parameters?.NavigationMode;
            _user = UiService.GetProperty<User>(nameof(UserProperty));
            _deviceId = _deviceIdentifierService.GetDeviceId();


            // A fresh visit rebuilds the rows from the database in Rank order, creating a new Guid
            // per record so a row and its record can be found from each other.
            if (mode == NavigationMode.New)
            {
                var linkedProductListFromDb = await _linkedProductService.GetLinkProductFromScanIdAsync(ScanProperty.Id);
                foreach (var linkedProduct in linkedProductListFromDb.OrderBy(x => x.Rank))
                {

                    LinkedProductItem linkedProductItem = null;
                    var key = Guid.NewGuid();
                    _linkedProductList.Add(key, linkedProduct);

                    // The decoder chosen for the stored code is tried first; an
                    // InvalidOperationException falls back to the product lookups in DecodeOther,
                    // while any other error is logged and only DecodeOther's description is kept.
                    try
                    {
                        var decoderType = CommonService.GetDecoderType(linkedProduct.Ref);
                        linkedProductItem = await DescodeAsync(decoderType, linkedProduct.Ref);
                    }
                    catch (InvalidOperationException)
                    {
                        linkedProductItem = await DecodeOther(linkedProduct.Ref);
                    }
                    catch (Exception exception)
                    {
                        LoggerService.TraceException(exception);
                        linkedProductItem = new LinkedProductItem();
                        var otherModel = await DecodeOther(linkedProduct.Ref);
                        linkedProductItem.Description = otherModel.Description;
                    }
                    finally
                    {
                        // Runs on every path, so each record gets a row whatever decoding
                        // produced: length and key come from the record, and validation is raised
                        // before the title is set.
                        linkedProductItem.Length = linkedProduct.Length;
                        linkedProductItem.Key = key;
                        var model = new ValidateModel<LinkedProductItem>(linkedProductItem, _commonRules);
                        ProductList.Add(model);
                        model.RaiseValidation();
                        linkedProductItem.TitleLength = Title(model.IsValidate);
                    }
                        
                    linkedProductItem = null;
                }
                // Appends a pending row when every loaded row is valid and no more than four are.
                AddANewLinkedProductIfNeeded();
            }
            else if (mode == NavigationMode.Back && parameters.ContainsKey("ScanCode"))
            {
                // Back from a plain scan: the code goes through DecodeOther and fills the last
                // row, opening its traceability panel when the decode succeeded, and the code is
                // kept as the record's Ref.
                IsLoading = true;
                ScanCallBackModel model = (ScanCallBackModel)parameters["ScanCode"];
                var linkedProductItem = await DecodeOther(model.Value);
                var lastItem = ProductList.Last();
                if (linkedProductItem != null)
                {
                    lastItem.Model.Description = linkedProductItem.Description;
                    lastItem.Model.Traceability = linkedProductItem.Traceability;
                    lastItem.Model.TraceabilityValid = linkedProductItem.TraceabilityValid;
                    ItemSelected(lastItem.Model);
                    SaveQrCode(model.Value, lastItem);
                }
            }
            else if (mode == NavigationMode.Back && parameters.ContainsKey("Tracability"))
            {
                // Back from a traceability scan: the caller supplies the decoder type, and the
                // last row is overwritten only while it is not yet valid.
                IsLoading = true;
                ScanCallBackModel model = (ScanCallBackModel)parameters["Tracability"];
                var linkedProductItem = await DescodeAsync(model.Type, model.Value);
                var lastItem = ProductList.Last();
                if (!lastItem.IsValidate)
                {
                    lastItem.Model.Description = linkedProductItem.Description;
                    lastItem.Model.Traceability = linkedProductItem.Traceability;
                    lastItem.Model.TraceabilityValid = linkedProductItem.TraceabilityValid;
                    ItemSelected(lastItem.Model);
                    SaveQrCode(model.Value, lastItem);
                }
            }
            else if (mode == NavigationMode.Back && parameters.ContainsKey("NewVirtualQR"))
            {
                // Back from creating a virtual code: the EAN provides the description, but
                // traceability is marked invalid and the panel is not opened.
                IsLoading = true;
                VirtualQrInfo model = (VirtualQrInfo)parameters["NewVirtualQR"];
                var linkedProductItem = await DecodeOther(model.EAN);
                var lastItem = ProductList.Last();
                if (linkedProductItem != null && !lastItem.IsValidate)
                {
                    lastItem.Model.Description = linkedProductItem.Description;
                    lastItem.Model.TraceabilityValid = false;
                    SaveQrCode(model.EAN, lastItem);
                }
            }
            // Whichever branch ran, loading ends and the validate command's state and visibility
            // are refreshed for the current last row.
            IsLoading = false;
            CanValidate();
            ValidateCommand.ChangeCanExecute();
        }

        #endregion

        #region Command Handler

        private async Task DeleteLinkProductCommandHandler(ValidateModel<LinkedProductItem> linkedProduct)
        {
            if (!await UiService.YesNoAlert(AppResources.caution, AppResources.are_you_sure))
                return;

            int indexOfLinkedProduct = ProductList.IndexOf(linkedProduct);
            // Saved records are those with a ScanId; with saved rows listed first in rank order,
            // this count is also the index just past the last saved row.
            int countOfValidatedLinkedProduct = _linkedProductList.Count(x => !string.IsNullOrWhiteSpace(x.Value.ScanId));

            // Each row from the deleted one up to the last saved one loses one rank; for example,
            // with saved ranks 1, 2, 3 and the middle row deleted, the third becomes 2, and the
            // deleted row's own decrement is overwritten just below.
            for (var index = indexOfLinkedProduct; index < countOfValidatedLinkedProduct; index++)
            {
                Guid? key = ProductList.ElementAtOrDefault(index)?.Model?.Key;
                if (key.HasValue)
                {
                    var value = key.Value;
                    _linkedProductList[value].Rank -= 1;
                    _linkedProductList[value].Synced = false;
                }
            }

            var supressKey = linkedProduct.Model.Key;

            // The deleted record is kept, blanked and moved to the last saved rank (3 in that
            // example), and it is included in the update below because it still carries its
            // ScanId.
            _linkedProductList[supressKey].Ref = null;
            _linkedProductList[supressKey].Length = null;
            _linkedProductList[supressKey].Rank = countOfValidatedLinkedProduct;
            _linkedProductList[supressKey].UserId = _user.UserId;
            _linkedProductList[supressKey].DeviceId = _deviceId;
            _linkedProductList[supressKey].Date = DateTime.UtcNow;
            _linkedProductList[supressKey].Synced = false;

            // Only records with a ScanId are sent; the pending record has none yet and is skipped.
            await _linkedProductService.UpdateProductAsync(_linkedProductList.Where(x => !string.IsNullOrWhiteSpace(x.Value.ScanId)).Select(x => x.Value));

            ProductList.Remove(linkedProduct);
            _linkedProductList.Remove(supressKey);

            // A remaining record with a blank Ref is the pending row's, which still holds the Rank
            // it got from the longer list, so it and the last row are dropped and
            // AddANewLinkedProductIfNeeded recreates them with Rank equal to the new row count.
            if (_linkedProductList.Any(x => string.IsNullOrWhiteSpace(x.Value.Ref)))
            {
                _linkedProductList.Remove(_linkedProductList.First(x => string.IsNullOrWhiteSpace(x.Value.Ref)));
                if (ProductList.Any())
                {
                    ProductList.Remove(ProductList.Last());
                }
            }
            AddANewLinkedProductIfNeeded();
        }

        private Task GoToScanLinkedCommandHandler()
        {
            return NavigationService.NavigateAsync<ScanLinkedViewModel>(null, null, true);
        }

        /// <summary>
        /// Saves the last row: its record takes the row's length, the current scan id, user, device
        /// and UTC time, and setting ScanId is what makes the delete handler count it as saved from
        /// then on.
        /// </summary>
        private async Task ValidateCommandHandler()
        {
            var validate = ProductList.Last();
            validate.Model.TitleLength = Title(true);
            var key = validate.Model.Key;
            var linkedProductItem = _linkedProductList[key];
            validate.RaiseValidation();
            linkedProductItem.Length = validate.Model.Length;
            linkedProductItem.ScanId = ScanProperty.Id;
            linkedProductItem.UserId = _user.UserId;
            linkedProductItem.DeviceId = _deviceId;
            linkedProductItem.Date = DateTime.UtcNow;
            await _linkedProductService.AddProductListAsync(linkedProductItem);
            // With this row saved, a fresh pending row may follow, subject to the limits in
            // AddANewLinkedProductIfNeeded.
            AddANewLinkedProductIfNeeded();

            // Collapses every traceability panel after the save.
            foreach (var linkedProductclose in ProductList)
            {
                if (linkedProductclose.Model != null)
                {
                    linkedProductclose.Model.TraceabilityVisible = false;
                }
            }
            ValidateCommand.ChangeCanExecute();
        }

        #endregion

        #region Methods

        private void AddANewLinkedProductIfNeeded()
        {
            // The count is taken before any row is added; for example, three valid rows yield a
            // fourth pending row with Rank 4, since Rank is the row count after the add.
            var count = ProductList.Count(x => x.IsValidate);

            // At exactly four valid rows a fifth row is still appended, but IsAllDisable becomes
            // true, so CanValidate rejects saving it.
            if (count <= 4 && ProductList.All(x => x.IsValidate))
            {
                var linkedProductItem = new LinkedProductItem()
                {
                    TitleLength = Title(false),
                    Key = Guid.NewGuid(),
                    Traceability = new TraceabilityModel()
                };

                ProductList.Add(new ValidateModel<LinkedProductItem>(linkedProductItem, _commonRules));
                // Re-raises validation on the first row after the collection changes.
                ProductList.First().RaiseValidation();

                _linkedProductList.Add(linkedProductItem.Key, new LinkedProduct()
                {
                    Rank = ProductList.Count
                }
                );
            }
            // Uses the count from before the new row, so it turns true at four valid rows.
            IsAllDisable = count >= 4;
        }

        /// <summary>
        /// Decodes with the decoder created for the given type and argument 1; the description is
        /// manufacturer and component on two lines, and traceability is marked valid. Decoder
        /// exceptions reach the caller, where OnNavigatingTo turns an InvalidOperationException
        /// into a DecodeOther fallback.
        /// </summary>
        private async Task<LinkedProductItem> DescodeAsync(string type, string text)
        {
            var traceabilityModel = await _decoderFactory.CreateForType(type, 1).DecodeAsync(text);
            return new LinkedProductItem
            {
                Description = traceabilityModel.Manufacturer + Environment.NewLine + traceabilityModel.Component,
                Traceability = traceabilityModel,
                TraceabilityValid = true
            };
        }

        /// <summary>
        /// Codes that ExtractScanInfo reports as OtherScan are looked up in the product tables; any
        /// other code is treated as a GF article whose traceability code is rebuilt with its check
        /// digit and decoded. Null comes back only for an empty OtherScan code, after an
        /// invalid-scan alert is queued on the main thread without waiting for it.
        /// </summary>
        private async Task<LinkedProductItem> DecodeOther(string text)
        {
            var scanInfo = CommonService.ExtractScanInfo(text);
            var lang = UiService.GetProperty<Lang>("CurrentLang");
            if (scanInfo.ScanResult == ScanResult.OtherScan)
            {

                // Codes of 13 or 11 characters take the longest chain: GF products by EAN, then a
                // fetch of the missing GF product and a second lookup, then product references,
                // then other products, and finally the raw text as the description.
                if (text.Length == 13 || text.Length == 11)
                {
                    var productFromDb = await ProductService.GetProductByArticleRefOrEANAsync<GFProduct>(null, text, lang);
                    if (productFromDb == null)
                    {
                        // The fetch's result is not used directly; the next call reads the product
                        // back from the table.
                        await ProductService.GetMissingGFProductAsync(null, text, DateTime.UtcNow);
                        var productAfterAPI = await ProductService.GetProductByArticleRefOrEANAsync<GFProduct>(null, text, lang);

                        if (productAfterAPI == null)
                        {
                            var refProductFromDb = await ProductService.GetProductByArticleRefOrEANAsync<ProductRef>(null, text, lang);
                            if (refProductFromDb == null)
                            {
                                var otherProductFromDb = await ProductService.GetProductByArticleRefOrEANAsync<OtherProduct>(null, text, lang);
                                if (otherProductFromDb == null)
                                {
                                    return new LinkedProductItem
                                    {
                                        Description = text
                                    };
                                }
                                return new LinkedProductItem
                                {
                                    Description = otherProductFromDb.Manufacturer + Environment.NewLine + otherProductFromDb.Description + " - " + otherProductFromDb.ArticleRef
                                };
                            }
                            return new LinkedProductItem
                            {
                                Description = refProductFromDb.Manufacturer + Environment.NewLine + refProductFromDb.ArticleRef
                            };
                        }
                        return new LinkedProductItem
                        {
                            Description = productAfterAPI.Manufacturer + " - " + productAfterAPI.ArticleRef + Environment.NewLine + productAfterAPI.Name
                        };
                    }
                    return new LinkedProductItem
                    {
                        Description = productFromDb.Manufacturer + " - " + productFromDb.ArticleRef + Environment.NewLine + productFromDb.Name
                    };
                }
                else if (text.Length > 0)
                {
                    // Other non-empty lengths skip the GF and reference tables and fall back to
                    // the raw text when no other product matches.
                    var otherProductFromDb = await ProductService.GetProductByArticleRefOrEANAsync<OtherProduct>(null, text, lang);
                    if (otherProductFromDb == null)
                    {
                        return new LinkedProductItem
                        {
                            Description = text
                        };
                    }
                    return new LinkedProductItem
                    {
                        Description = otherProductFromDb.Manufacturer + Environment.NewLine + otherProductFromDb.Description + " - " + otherProductFromDb.ArticleRef
                    };
                }
                else
                {
                    UiService.BeginInvokeOnMainThread(async () => await UiService.OkAlert(AppResources.caution, AppResources.invalid_scan));
                }
            }
            else
            {
                // The product may be null; the description then ends with an empty name, for
                // example "GF - 12345" followed by a blank second line for article 12345.
                var product = await ProductService.GetGFProductByArticleRefAsync(scanInfo.NewScanProperty.Art, lang);
                var linkedProductItem = new LinkedProductItem();
                try
                {
                    // A null code skips decoding and leaves the item's traceability fields as
                    // constructed; an InvalidOperationException while building or decoding it only
                    // shows an alert, and the description is still returned.
                    var qrCode = TraceabilityCodeWithCheckDigit(scanInfo.NewScanProperty);
                    if (qrCode != null)
                    {
                        var type = CommonService.GetDecoderType(qrCode);
                        var traceabilityModel = await _decoderFactory.CreateForType(type, 1).DecodeAsync(qrCode);
                        linkedProductItem.Traceability = traceabilityModel;
                        linkedProductItem.TraceabilityValid = true;
                    }
                }
                catch (InvalidOperationException)
                {
                    UiService.BeginInvokeOnMainThread(async () => await UiService.OkAlert(AppResources.caution, AppResources.traceability_decode_invalid));
                }

                linkedProductItem.Description = "GF - " + scanInfo.NewScanProperty.Art + Environment.NewLine + product?.Name;
                return linkedProductItem;

            }
            return null;
        }

        /// <summary>
        /// Requires a non-blank description on the last row and IsAllDisable false, meaning fewer
        /// than four validated rows; the result is also copied to IsValidateVisible.
        /// </summary>
        private bool CanValidate()
        {
            bool canValidate = !string.IsNullOrWhiteSpace(ProductList.LastOrDefault()?.Model?.Description) && !IsAllDisable;
            IsValidateVisible = canValidate;
            return canValidate;
        }

        /// <summary>
        /// The isValidate argument does not change the result: every row gets the localized length
        /// label followed by " :".
        /// </summary>
        private string Title(bool isValidate)
        {
            return $"{AppResources.Length} :";
        }

        private void SaveQrCode(string qrCode, ValidateModel<LinkedProductItem> lastItem)
        {
            // Giving the record a non-blank Ref stops the delete handler from treating it as the
            // pending record.
            _linkedProductList[lastItem.Model.Key].Ref = qrCode;
        }

        /// <summary>
        /// Toggles a row's traceability panel: an open panel is closed; otherwise every panel is
        /// closed and this one opens only when its traceability decoded successfully, so this path
        /// leaves at most one panel open.
        /// </summary>
        public void ItemSelected(LinkedProductItem item)
        {
            if (item is null)
                return;

            if (item.TraceabilityVisible)
            {
                item.TraceabilityVisible = false;
                return;
            }

            foreach (var online in ProductList)
            {
                online.Model.TraceabilityVisible = false;
            }
            if (item.TraceabilityValid)
                item.TraceabilityVisible = true;
        }
        #endregion
    }
}
