/*
 * Edits one NDT reference text tied to the current scan and stores it through the generic data
 * service under the NDTRef type. On a new navigation the view model reads the scan id from the UI
 * service, loads any stored value and decides which of the Validate and Delete buttons is shown.
 * Validate saves the text when it passes the non-blank rule and alerts otherwise. Delete asks for
 * confirmation, clears the text and stores null for the same scan. Both handlers reuse the scan id
 * captured during navigation, so they depend on OnNavigatingTo having run with a new navigation
 * first.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.Resx;
using TraceApp.Factory;

namespace TraceApp.ViewModels
{
    public class NDTViewModel : ViewModelWithProduct
    {
        /// <summary>
        /// Scan id read from the UI service's ScanProperty on a new navigation; it keys every read
        /// and write of the NDT reference and stays null until that navigation happens.
        /// </summary>
        private string _scanId;
        protected readonly IGenericDataService _genericDataService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;
        protected readonly IMessageService _messageService;

        #region Properties

        private Command validateCommand;
        private Command deleteCommand;
        private ValidateModel<string> ndtRef;
        private bool isValidVisible;
        private bool isDeleteVisible;

        public Command ValidateCommand
        {
            get { return validateCommand; }
            private set
            {
                if (object.Equals(validateCommand, value))
                    return; validateCommand = value;
                OnPropertyChanged();
            }
        }

        public Command DeleteCommand
        {
            get { return deleteCommand; }
            private set
            {
                if (object.Equals(deleteCommand, value))
                    return; deleteCommand = value;
                OnPropertyChanged();
            }
        }

        public ValidateModel<string> NdtRef
        {
            get { return ndtRef; }
            set
            {
                if (object.Equals(NdtRef, value))
                    return; ndtRef = value;
                OnPropertyChanged();
            }
        }

        public bool IsValidVisible
        {
            get { return isValidVisible; }
            set
            {
                if (isValidVisible == value)
                    return;
                else
                {
                    isValidVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsDeleteVisible
        {
            get { return isDeleteVisible; }
            set
            {
                if (isDeleteVisible == value)
                    return;
                else
                {
                    isDeleteVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion
        #region Constructor
        
        public NDTViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
        IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService,
        IScanService scanService, IDecoderFactory decoderFactory, IPicturesService picturesModelService,
            IProductImageService productImageService, IGenericDataService genericDataService,
             IDeviceIdentifierService deviceIdentifierService, IMessageService messageService) : base(uiService, navigationService, loggerService, weldingService,
            productService, commonService, settingService, scanService, decoderFactory, picturesModelService, productImageService)
        {
            // Each injected dependency is checked here, so a missing registration fails at
            // construction with an ArgumentNullException naming the parameter rather than later
            // inside a handler.
            _genericDataService = (IGenericDataService)genericDataService ??
              throw new ArgumentNullException(nameof(genericDataService));
            _deviceIdentifierService = (IDeviceIdentifierService)deviceIdentifierService ??
                throw new ArgumentNullException(nameof(deviceIdentifierService));
            _messageService = (IMessageService)messageService ??
               throw new ArgumentNullException(nameof(messageService));

            NdtRef = new ValidateModel<string>();
            // The only rule added accepts text that is not null, empty or whitespace; IsValidate
            // on NdtRef is read against it everywhere below.
            NdtRef.AddRule(x => !string.IsNullOrWhiteSpace(x));

            ValidateCommand = new Command(async () => await ValidateCommandHandler());
            DeleteCommand = new Command(async () => await DeleteCommandHandler());
        }

        #endregion

        #region Methods
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            // Loading happens only for NavigationMode.New; returning to the page in any other mode
            // keeps the current text and button state as they are.
            if (parameters?.NavigationMode == NavigationMode.New) // New job scan !!
            {
                _scanId = UiService.GetProperty<ScanProperty>("ScanProperty").Id;

                // The await resumes on the calling context, so the lines after it set bound
                // properties on the UI thread.
                var ndtValue = await _genericDataService.GetGenericDataAsync(_scanId, GenericType.NDTRef);
                // A null or empty stored value leaves NdtRef.Model unchanged instead of
                // overwriting it.
                if (!string.IsNullOrEmpty(ndtValue))
                {
                    NdtRef.Model = ndtValue;
                }
                // Validation is raised before the visibility update so ButtonVisibiltyManagement
                // reads the validity of the value just loaded.
                NdtRef.RaiseValidation();
                ButtonVisibiltyManagement();
            }
        }

        private async Task ValidateCommandHandler()
        {
            var connectedUser = UiService.GetProperty<User>("UserProperty");
            var deviceId = _deviceIdentifierService.GetDeviceId();

            NdtRef.RaiseValidation();
            ButtonVisibiltyManagement();

            // A valid reference is saved for the connected user, this device and the current scan;
            // when invalid nothing is saved and the user only sees the enter_ndt_ref message.
            if (NdtRef.IsValidate) // NDT Value is ok//
            {
                await _genericDataService.AddGenericDataAsync(connectedUser.UserId, deviceId, _scanId, GenericType.NDTRef,
                NdtRef.Model);
            }
            else // Ndt value is empty //
            {
                _messageService.LongAlert(AppResources.enter_ndt_ref);
            }
        }

        private async Task DeleteCommandHandler()
        {
            // Nothing changes unless the user answers yes to the confirmation alert.
            if (await UiService.YesNoAlert(AppResources.caution, AppResources.are_you_sure))
            {
                // Clearing the text and revalidating puts the buttons back in the Validate state,
                // since an empty Model fails the rule.
                NdtRef.Model = string.Empty;
                NdtRef.RaiseValidation();
                ButtonVisibiltyManagement();

                // Valeurs utile pour la sauvegarde des donnée //
                var connectedUser = UiService.GetProperty<User>("UserProperty");
                var deviceId = _deviceIdentifierService.GetDeviceId();

                // Null is stored under the same scan id and NDTRef type, which is how the deletion
                // reaches storage.
                await _genericDataService.AddGenericDataAsync(connectedUser.UserId, deviceId, _scanId, GenericType.NDTRef, null);
            }
        }

        private void ButtonVisibiltyManagement()
        {
            // Worked cases: an empty, invalid Model shows Validate and hides Delete; a valid Model
            // such as "ABC" hides Validate and shows Delete; a whitespace-only Model is not empty
            // yet fails the rule, so both buttons end up hidden.
            IsValidVisible = string.IsNullOrEmpty(NdtRef.Model) && !NdtRef.IsValidate ? true : false;
            IsDeleteVisible = !IsValidVisible && (NdtRef.IsValidate || NdtRef.IsValidate) ? true : false;
        }

        #endregion
    }

}
