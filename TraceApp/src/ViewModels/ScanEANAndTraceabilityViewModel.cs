/*
 * Scanner screen that gathers an EAN, a traceability code or both, as the caller asks through
 * navigation parameters, and returns them to the previous page. OnNavigatingTo reads the two
 * flags, limits the accepted barcode formats and builds one completion rule per requested value.
 * Each scan result then stores a value and shows a toast or an alert, then checks the rules. Once
 * every rule holds, DoneCommandHandler navigates back, and DoneCommand lets the user finish early
 * with whatever has been collected.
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
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;
using ZXing;

namespace TraceApp.ViewModels
{
    public class ScanEANAndTraceabilityViewModel : ScannerViewModelBase
    {
        protected readonly IDecoderFactory _decoderFactory;
        protected readonly IMessageService _messageService;

        private string _ean;
        private ScanCallBackModel _traceability;
        /// <summary>
        /// One check per requested value, rebuilt on each navigation; CheckData needs all of them
        /// true before the screen closes itself.
        /// </summary>
        private List<Func<bool>> _commonRules;
        private bool _shouldGetEan;
        private bool _shouldGetTraceability;

        public Command DoneCommand { get; private set; }

        public ScanEANAndTraceabilityViewModel(IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            IDecoderFactory decoderFactory,
            IMessageService messageService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            _decoderFactory = decoderFactory ?? throw new ArgumentNullException(nameof(decoderFactory));
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));

            _ean = string.Empty;
            _traceability = new ScanCallBackModel(string.Empty, string.Empty);

            DoneCommand = new Command(async () => await DoneCommandHandler());
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            // Defaults when the caller omits a key are no EAN but traceability requested, so a
            // bare navigation accepts only Code 128 and Data Matrix and adds a single rule.
            _shouldGetEan = parameters.ContainsKey("WithEan") ? parameters.GetValue<bool>("WithEan") : false;
            _shouldGetTraceability = parameters.ContainsKey("WithTraceability") ? parameters.GetValue<bool>("WithTraceability") : true;

            var possibleCodes = new List<BarcodeFormat>();
            _commonRules = new List<Func<bool>>();

            if (_shouldGetEan)
            {
                possibleCodes.Add(BarcodeFormat.EAN_13);
                possibleCodes.Add(BarcodeFormat.CODE_39);

                // The lambdas read the fields when they are called, so they see values stored by
                // later scans.
                _commonRules.Add(() => !string.IsNullOrEmpty(_ean));
            }

            if (_shouldGetTraceability)
            {
                possibleCodes.Add(BarcodeFormat.CODE_128);
                possibleCodes.Add(BarcodeFormat.DATA_MATRIX);

                _commonRules.Add(() => !string.IsNullOrEmpty(_traceability.Value));
            }

            // With both flags false the format list stays empty and no rule is added.
            Optional.PossibleFormats = possibleCodes;
        }

        protected override Task ScanResultCommandHandler(Result result)
        {
            // Analysis is paused while a result is handled; each branch turns it back on, either
            // directly or after its alert is dismissed.
            IsAnalyzing = false;

            switch(result.BarcodeFormat)
            {
                case BarcodeFormat.CODE_128:
                case BarcodeFormat.DATA_MATRIX:
                    try
                    {
                        // The traceability value is stored only once it decodes, so a code that
                        // fails keeps the earlier value.
                        var type = CommonService.GetDecoderType(result.Text);
                        // The decode result is not kept; only whether it throws matters. Result
                        // blocks this handler until the asynchronous decode finishes.
                        _ = _decoderFactory.CreateForType(type, 1).DecodeWholeAsync(result.Text).Result;
                        _traceability = new ScanCallBackModel(type, result.Text);

                        ShowToast(AppResources.TRACEABILITY, AppResources.ok);
                        IsAnalyzing = true;
                    }
                    catch(InvalidOperationException)
                    {
                        IsAnalyzing = false;
                        UiService.BeginInvokeOnMainThread(async () =>
                        {
                            await UiService.OkAlert(AppResources.caution, AppResources.traceability_invalid);
                            IsAnalyzing = true;
                        });
                    }
                    catch (Exception e)
                    {
                        LoggerService.TraceException(e);
                        IsAnalyzing = false;
                        UiService.BeginInvokeOnMainThread(async () =>
                        {
                            await UiService.OkAlert(AppResources.caution, AppResources.traceability_invalid);
                            IsAnalyzing = true;
                        });
                    }
                    break;
                case BarcodeFormat.CODE_39:
                case BarcodeFormat.EAN_13:
                    // Stored without any check, replacing any earlier EAN.
                    _ean = result.Text;
                    ShowToast(AppResources.tv_virtualLabel_ean, AppResources.ok);
                    IsAnalyzing = true;
                    break;
                default:
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.bar_invalid);
                        IsAnalyzing = true;
                    });
                    break;
            }

            // Checked after every branch, failed ones included. Example: with both flags set, an
            // EAN scanned first leaves the traceability rule false; a later valid Code 128 makes
            // both rules true and triggers DoneCommandHandler.
            if(CheckData())
            {
                UiService.BeginInvokeOnMainThread(async () => await DoneCommandHandler());
            }

            return Task.FromResult(0);
        }

        private bool CheckData()
        {
            // With no rules (both flags false) the check is true, so the first scan of any kind
            // closes the screen.
            if (_commonRules.Any())
            {
                return _commonRules.TrueForAll(x => x());
            }

            return true;
        }

        private Task DoneCommandHandler()
        {
            var parameters = new NavigationParameters();

            // Keys depend only on the flags, so a requested value that was never scanned is still
            // sent, as an empty EAN or a ScanCallBackModel with empty fields; analysis and
            // scanning are switched off before going back.
            if(_shouldGetTraceability)
            {
                parameters.Add("Tracability", _traceability);
            }

            if(_shouldGetEan)
            {
                parameters.Add("EAN", _ean);
            }

            IsAnalyzing = false;
            IsScanning = false;
            return NavigationService.GoBackAsync(parameters);
        }

        private void ShowToast(string type, string message)
        {
            // The label and the status are joined by a space and shown as a short message on the
            // main thread.
            var msg = $"{type} {message}";

            UiService.BeginInvokeOnMainThread(() =>
            {
                _messageService.ShortAlert(msg);
            });
        }
    }
}
