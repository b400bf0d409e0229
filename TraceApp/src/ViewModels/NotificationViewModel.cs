/*
 * Backs a screen that attaches a notification to the currently scanned item. The user picks a
 * frequency, start and end dates, a comment and an optional email, can take a photo, and can
 * submit, delete or sync the notification. FillNotificationDataUI is the central loader. It reads
 * the user and scan id from UI properties, fetches the stored notification for that scan, and
 * copies it onto the bindable properties, or builds an unsaved blank one when none exists.
 * OnNavigatingTo fills the frequency list on a new navigation, loads the data and attaches the
 * handler that shows or hides the date fields. The validate, picture, delete and sync commands all
 * edit CurrentNotification or use _scanId, so they expect FillNotificationDataUI to have run
 * first.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Extensions;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// Inherits UiService, NavigationService, LoggerService, ProductService, IsLoading,
    /// _scanService and _picturesModelService from ViewModelWithProduct, and uses them alongside
    /// its own services.
    /// </summary>
    public class NotificationViewModel : ViewModelWithProduct
    {
        /// <summary>
        /// These six services are stored only here, and the constructor rejects null for each of
        /// them; the remaining constructor services go to the base class.
        /// </summary>
        protected readonly INotificationService _notificationService;
        protected readonly IPictureService _pictureService;
        protected readonly IUploadService _uploadService;
        protected readonly IUserService _userService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;
        protected readonly IMessageService _messageService;

        private Command _syncCommand;
        public Command SyncCommand
        {
            get => _syncCommand;
            private set
            {
                // Assigning an equal value stores nothing and raises no change event, so bindings
                // refresh only on a real change; every property setter below follows this pattern.
                if (EqualityComparer<Command>.Default.Equals(_syncCommand, value))
                    return;

                _syncCommand = value;
                OnPropertyChanged("SyncCommand");
            }
        }

        private Command _deleteCommand;
        public Command DeleteCommand
        {
            get => _deleteCommand;
            private set
            {
                if (EqualityComparer<Command>.Default.Equals(_deleteCommand, value))
                    return;

                _deleteCommand = value;
                OnPropertyChanged("DeleteCommand");
            }
        }

        private Command _validateCommand;
        public Command ValidateCommand
        {
            get => _validateCommand;
            private set
            {
                if (EqualityComparer<Command>.Default.Equals(_validateCommand, value))
                    return;

                _validateCommand = value;
                OnPropertyChanged("ValidateCommand");
            }
        }

        private Command _takePictureCommand;
        public Command TakePictureCommand
        {
            get => _takePictureCommand;
            private set
            {
                if (EqualityComparer<Command>.Default.Equals(_takePictureCommand, value))
                    return;

                _takePictureCommand = value;
                OnPropertyChanged("TakePictureCommand");
            }
        }

        /// <summary>
        /// Public field behind the read-only PictureClickedCommand; the constructor assigns it
        /// once.
        /// </summary>
        public ICommand pictureClickedCommand;

        public ICommand PictureClickedCommand { get => pictureClickedCommand; }
        
        /// <summary>
        /// The notification for the current scan that every command edits. FillNotificationDataUI
        /// and DeleteCommandHandler replace it with a new instance rather than resetting its
        /// fields.
        /// </summary>
        private Notification _currentNotification;

        public Notification  CurrentNotification
        {
            get => _currentNotification;
            set {
                if (EqualityComparer<Notification>.Default.Equals(_currentNotification, value))
                    return;

                _currentNotification = value;
                OnPropertyChanged("CurrentNotification");
            }
        }

        /// <summary>
        /// Bound to the start picker and starts at construction time. FillNotificationDataUI
        /// overwrites it when the stored notification has a start date.
        /// </summary>
        private DateTime? _startDate = DateTime.Now;
        public DateTime? StartDate
        {
            get => _startDate;
            set {
                if (EqualityComparer<DateTime?>.Default.Equals(_startDate, value))
                    return;

                _startDate = value;
                OnPropertyChanged("StartDate");
            }
        }

        /// <summary>
        /// Starts one day after construction time: a view model created on the 10th at 14:00 holds
        /// the 11th at 14:00.
        /// </summary>
        private DateTime _minimumDate = DateTime.Now.AddDays(1);
        public DateTime MinimumDate
        {
            get => _minimumDate;
            set
            {
                if (EqualityComparer<DateTime>.Default.Equals(_minimumDate, value))
                    return;

                _minimumDate = value;
                OnPropertyChanged("MinimumDate");
            }
        }

        private DateTime? _endDate = DateTime.Now;
        public DateTime? EndDate
        {
            get => _endDate;
            set {
                if (EqualityComparer<DateTime?>.Default.Equals(_endDate, value))
                    return;

                _endDate = value;
                OnPropertyChanged("EndDate");
            }
        }

        /// <summary>
        /// Wraps the comment text; the constructor adds a rule that accepts it only when it is not
        /// blank.
        /// </summary>
        private ValidateModel<string> _comment;
        public ValidateModel<string> Comment
        {
            get => _comment;
            set {
                if (EqualityComparer<ValidateModel<string>>.Default.Equals(_comment, value))
                    return;

                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// Wraps the email text with a rule that needs non-blank text matching the email pattern.
        /// ValidateCommandHandler treats an empty email as optional and applies the rule only when
        /// text is present.
        /// </summary>
        private ValidateModel<string> _email;
        public ValidateModel<string> Email
        {
            get => _email;
            set
            {
                if (EqualityComparer<ValidateModel<string>>.Default.Equals(_email, value))
                    return;

                _email = value;
                OnPropertyChanged("Email");
            }
        }

        /// <summary>
        /// A change raises PropertyChanged, which the handler attached in OnNavigatingTo uses to
        /// show or hide the date fields.
        /// </summary>
        private NotificationFrequencySource _selectedFrequency;
        public NotificationFrequencySource SelectedFrequency
        {
            get => _selectedFrequency; 
            set {
                if (EqualityComparer<NotificationFrequencySource>.Default.Equals(_selectedFrequency, value))
                    return;

                _selectedFrequency = value;
                OnPropertyChanged("SelectedFrequency");
            }
        }
        
        /// <summary>
        /// Set when a stored notification is loaded or a validate succeeds; cleared by delete and
        /// by a new navigation.
        /// </summary>
        private bool _submitted;
        public bool Submitted
        {
            get => _submitted;
            set
            {
                if (_submitted == value)
                    return;

                _submitted = value;
                OnPropertyChanged("Submitted");
            }
        }

        /// <summary>
        /// HasStartDate and HasEndDate control whether the date fields are shown, while the *Enable
        /// flags control whether they can be edited. Validate and load lock the fields by clearing
        /// the Enable flags.
        /// </summary>
        private bool _hasEndDate;
        public bool HasEndDate
        {
            get => _hasEndDate;
            set {
                if (_hasEndDate == value)
                    return;

                _hasEndDate = value;
                OnPropertyChanged("HasEndDate");
            }
        }

        private bool _hasStartDate;
        public bool HasStartDate
        {
            get => _hasStartDate;
            set {
                if (_hasStartDate == value)
                    return;

                _hasStartDate = value;
                OnPropertyChanged("HasStartDate");
            }
        }

        private bool _hasEndDateEnable;
        public bool HasEndDateEnable
        {
            get => _hasEndDateEnable;
            set {
                if (_hasEndDateEnable == value)
                    return;

                _hasEndDateEnable = value;
                OnPropertyChanged("HasEndDateEnable");
            }
        }

        private bool _hasStartDateEnable;
        public bool HasStartDateEnable
        {
            get => _hasStartDateEnable;
            set {
                if (_hasStartDateEnable == value)
                    return;

                _hasStartDateEnable = value;
                OnPropertyChanged("HasStartDateEnable");
            }
        }

        /// <summary>
        /// Marks that a frequency has been committed, either by a successful validate or by loading
        /// any stored notification.
        /// </summary>
        private bool _hasFreq;
        public bool HasFreq
        {
            get => _hasFreq;
            set {
                if (_hasFreq == value)
                    return;

                _hasFreq = value;
                OnPropertyChanged("HasFreq");
            }
        }

        /// <summary>
        /// Holds either the stored picture file for the scan or the bundled no_image placeholder.
        /// </summary>
        private ImageSource _notificationImg;
        public ImageSource NotificationImg
        {
            get => _notificationImg;
            set {
                if (EqualityComparer<ImageSource>.Default.Equals(_notificationImg, value))
                    return;

                _notificationImg = value;
                OnPropertyChanged("NotificationImg");
            }
        }

        /// <summary>
        /// Copied from CurrentNotification.Date, which the picture and validate paths set in UTC.
        /// </summary>
        private DateTime _pictureDate;
        public DateTime PictureDate
        {
            get => _pictureDate;
            set
            {
                if (EqualityComparer<DateTime>.Default.Equals(_pictureDate, value))
                    return;

                _pictureDate = value;
                OnPropertyChanged("PictureDate");
            }
        }

        private string _pictureAuthor;
        public string PictureAuthor
        {
            get => _pictureAuthor;
            set {
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // assigning null to an already null author raises nothing.
                if (string.Equals(_pictureAuthor, value))
                    return;

                _pictureAuthor = value;
                OnPropertyChanged("PictureAuthor");
            }
        }

        /// <summary>
        /// Read from the ScanProperty UI property by FillNotificationDataUI. TakePicture, delete
        /// and the blank notification all rely on it, so it stays unset until that method has run.
        /// </summary>
        private string _scanId;

        /// <summary>
        /// The three field colors come from the app resources: dark_blue while a value is
        /// uncommitted and green once it is committed or loaded.
        /// </summary>
        private Color _validateColorFrequency;
        public Color ValidateColorFrequency
        {
            get => _validateColorFrequency;
            set
            {
                if (_validateColorFrequency == value)
                    return;
                _validateColorFrequency = value;
                OnPropertyChanged("ValidateColorFrequency");
            }
        }

        private Color _validateColorStart;
        public Color ValidateColorStart
        {
            get => _validateColorStart;
            set
            {
                if (_validateColorStart == value)
                    return;
                _validateColorStart = value;
                OnPropertyChanged("ValidateColorStart");
            }
        }

        private Color _validateColorEnd;
        public Color ValidateColorEnd
        {
            get => _validateColorEnd;
            set
            {
                if (_validateColorEnd == value)
                    return;
                _validateColorEnd = value;
                OnPropertyChanged("ValidateColorEnd");
            }
        }

        /// <summary>
        /// Evaluates to the string "DisplayName", the property name a picker can use to label each
        /// frequency entry.
        /// </summary>
        public string FrequencySourceDisplayMember => nameof(NotificationFrequencySource.DisplayName);

        /// <summary>
        /// Filled in OnNavigatingTo in the order that EnumToList yields the enum values.
        /// FillNotificationDataUI and delete index it directly, assuming None, Once, Daily, Weekly
        /// and Monthly sit at positions 0 to 4.
        /// </summary>
        private ObservableCollection<NotificationFrequencySource> _frequencies;
        public ObservableCollection<NotificationFrequencySource> Frequencies
        {
            get => _frequencies;
            set
            {
                if (EqualityComparer<ObservableCollection<NotificationFrequencySource>>.Default.Equals(_frequencies, value))
                    return;

                _frequencies = value;
                OnPropertyChanged("Frequencies");
            }
        }

        /// <summary>
        /// Only the six services kept by this class are null-checked here; the base constructor
        /// receives the rest.
        /// </summary>
        public NotificationViewModel(
            IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,

            IWeldingService weldingService,
            IProductService productService,
            IPictureService pictureService,
            ISettingService settingService,
            IScanService scanService,

            IUploadService uploadService,
            IPicturesService picturesModelService,
            IProductImageService productImageService,
            INotificationService notificationService,
            IDecoderFactory decoderFactory,
            IUserService userService,
            ICommonService commonService,
            IDeviceIdentifierService deviceIdentifierService,
            IMessageService messageService
            ) :
            base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesModelService, productImageService)
        {
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _pictureService = pictureService ?? throw new ArgumentNullException(nameof(pictureService));
            _uploadService = uploadService ?? throw new ArgumentNullException(nameof(uploadService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));
            
            Comment = new ValidateModel<string>();
            // A comment counts as valid only when it contains a non-whitespace character.
            Comment.AddRule(x => !string.IsNullOrWhiteSpace(x));

            Email = new ValidateModel<string>();
            // The && short-circuits, so EmailIsValid never receives null or blank text, where Trim
            // would fail.
            Email.AddRule(x => !string.IsNullOrWhiteSpace(x) && EmailIsValid(x));

            // Created empty here; entries are added only on a New navigation.
            Frequencies = new ObservableCollection<NotificationFrequencySource>();

            // Command takes a synchronous Action, so each async handler starts from a lambda and
            // the command returns before the handler finishes.
            ValidateCommand = new Command(async () => await ValidateCommandHandler());
            SyncCommand = new Command(async () => await SyncCommandHandler());
            DeleteCommand = new Command(async () => await DeleteCommandHandler());
            // TakePicture is async void and fits Command's Action directly, so it needs no
            // wrapping lambda.
            TakePictureCommand = new Command(TakePicture);
            pictureClickedCommand = new Command(async () => await PictureClicked());
        }

        /// <summary>
        /// The local part is one or more segments of word characters or the listed symbols, joined
        /// by single dots. After the @ comes either dot-ended labels followed by a final label of 2
        /// to 4 letters, or four dot-separated groups of 1 to 3 digits. A final label of five
        /// letters, or two dots in a row, fails to match.
        /// </summary>
        private static Regex CreateValidEmailRegex()
        {
            return new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The address is trimmed before matching, so surrounding spaces do not cause a rejection;
        /// a new Regex is built on each call.
        /// </summary>
        internal static bool EmailIsValid(string emailAddress)
        {
            return CreateValidEmailRegex().IsMatch(emailAddress.Trim());
        }

        private async void TakePicture()
        {
            // The file is named after the ScanProperty id, so each scan has one notification
            // picture name and a retake reuses it.
            var scanProperty = UiService.GetProperty<ScanProperty>("ScanProperty");

            var fileName = $"{scanProperty.Id}_notification.jpg";

            try
            {
                // Only a true result updates and saves the notification; a false result changes
                // nothing and shows no alert.
                if (await _pictureService.TakePicture("Pictures", fileName, 70, 1920))
                {
                    var user = UiService.GetProperty<User>("UserProperty");
                    var deviceId = _deviceIdentifierService.GetDeviceId();

                    // Stamps the notification as a new, unsent and unsynced one with a picture,
                    // taken by the current user and device at the current UTC time.
                    CurrentNotification.UserId = user.UserId;
                    CurrentNotification.DeviceId = deviceId;
                    CurrentNotification.Date = DateTime.UtcNow;
                    CurrentNotification.Sent = false;
                    CurrentNotification.Synced = false;
                    CurrentNotification.HasPicture = true;

                    PictureDate = CurrentNotification.Date;
                    PictureAuthor = AppResources.welding_by_label + " " + user.Name;;

                    // Re-reads the file through the pictures service by _scanId rather than using
                    // fileName. A null result shows the bundled placeholder instead.
                    var file = await _picturesModelService.GetNotificationPictureFile(_scanId);
                    if (file != null)
                    {
                        NotificationImg = ImageSource.FromFile(file.Path);
                    }
                    else
                    {
                        NotificationImg = ImageSource.FromResource("TraceApp.Assets.no_image.png");
                    }

                    // The stamped notification is saved right away, even if the user never presses
                    // validate.
                    await _notificationService.AddOrUpdateNotification(CurrentNotification).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                // Any failure in the capture, the property reads, the file lookup or the save
                // lands here and is reported as a camera error.
                await UiService.OkAlert("Error", AppResources.error_camera);
            }
        }

        private async Task PictureClicked()
        {
            // Opens the picture page; nothing in this class passes it parameters.
            await NavigationService.NavigateAsync<PictureNotificationViewModel>();
        }

        private async Task DeleteCommandHandler()
        {
            // Built before the deletions, so its ScanId (_scanId) selects what DeleteNotification
            // removes. It matches the blank notification created by FillNotificationDataUI, except
            // that the frequency is fixed to None.
            CurrentNotification = new Notification()
            {
                Frequency = NotificationFrequency.None,
                ScanId = _scanId,
                UserId = UiService.GetProperty<User>("UserProperty").UserId,
                Status = NotificationStatus.NOTIF_CREATED,
                StartDate = null,
                EndDate = null,
                Synced = false,
                HasPicture = false,
                Sent = true
            };

            // Clearing the author leaves NotificationImg and PictureDate as they were.
            PictureAuthor = null;

            var file = await _picturesModelService.GetNotificationPictureFile(_scanId);

            // Whatever GetNotificationPictureFile returned is passed on, including null when no
            // picture exists.
            await _pictureService.DeleteFile(file);
            await _notificationService.DeleteNotification(CurrentNotification.ScanId).ConfigureAwait(false);

            // Puts all three field colors back to the uncommitted dark_blue.
            ValidateColorFrequency = (Color)Application.Current.Resources["dark_blue"];
            ValidateColorStart = (Color)Application.Current.Resources["dark_blue"];
            ValidateColorEnd = (Color)Application.Current.Resources["dark_blue"];

            // Index 0 is the None entry. If another entry was selected, this fires the frequency
            // handler, which hides both date fields, as the flags below also do.
            SelectedFrequency = Frequencies[0];
            Comment.Model = string.Empty;
            Email.Model = string.Empty;
            Submitted = false;
            HasFreq = false;
            HasStartDate = false;
            HasEndDate = false;
            HasStartDateEnable = true;
            HasEndDateEnable = true;
            // Raised after the text is cleared, so the bound fields reflect rules that both reject
            // blank text.
            Comment.RaiseValidation();
            Email.RaiseValidation();
        }

        /// <summary>
        /// Copies the form into CurrentNotification and saves it, with one branch per frequency:
        /// None needs nothing, Once needs a future start time, and the recurring frequencies need
        /// start and end dates. An alert-and-return leaves partial edits such as Frequency and
        /// Comment in memory without saving them.
        /// </summary>
        private async Task ValidateCommandHandler()
        {
            // Assigned before any checks, so even an early return leaves the new frequency on the
            // in-memory notification.
            CurrentNotification.Frequency = SelectedFrequency.Source;

            // Raised before the branches below read IsValidate.
            Comment.RaiseValidation();
            Email.RaiseValidation();

            switch (SelectedFrequency.Source)
            {
                case NotificationFrequency.None:
                    {
                        // An invalid, blank comment is simply not copied and never blocks the
                        // save.
                        if (Comment.IsValidate)
                            CurrentNotification.Comment = Comment.Model;

                        // Email is optional: empty text skips the check, while non-empty invalid
                        // text shows an alert and stops before saving.
                        if (!string.IsNullOrEmpty(Email.Model))
                        {
                            if (Email.IsValidate)
                            {
                                CurrentNotification.Email = Email.Model;
                            }
                            else
                            {
                                _messageService.LongAlert(AppResources.error_data);
                                return;
                            }
                        }

                        // Date records the save time in UTC. This branch sets no status, so the
                        // notification keeps the status it already had.
                        CurrentNotification.Date = DateTime.UtcNow;
                        await _notificationService.AddOrUpdateNotification(CurrentNotification).ConfigureAwait(false);

                        /* update ui */
                        Submitted = true;
                    }
                    break;
                case NotificationFrequency.Once:
                    {
                        if (Comment.IsValidate)
                            CurrentNotification.Comment = Comment.Model;

                        // StartDate is nullable, and null never equals DateTime.MinValue, so a
                        // null start takes the else branch, stores null and leaves the status
                        // unchanged.
                        if (StartDate == DateTime.MinValue)
                        {
                            if (SelectedFrequency.Source != NotificationFrequency.None)
                            {
                                CurrentNotification.StartDate = DateTime.Now;
                                if (StartDate > DateTime.Now)
                                {
                                    CurrentNotification.Status = NotificationStatus.NOTIF_REGISTERED;
                                }
                            }
                        }
                        else
                        {
                            CurrentNotification.StartDate = StartDate;

                            // The comparison includes the time of day. A start of today at 00:00
                            // is already past and stays NOTIF_CREATED, while tomorrow at 00:00
                            // becomes NOTIF_REGISTERED.
                            if (StartDate > DateTime.Now)
                            {
                                CurrentNotification.Status = NotificationStatus.NOTIF_REGISTERED;
                            }
                        }

                        if (!string.IsNullOrEmpty(Email.Model))
                        {
                            if (Email.IsValidate)
                            {
                                CurrentNotification.Email = Email.Model;
                            }
                            else
                            {
                                _messageService.LongAlert(AppResources.error_data);
                                return;
                            }
                        }

                        // A status still at NOTIF_CREATED means no future start was accepted, so
                        // the user gets an alert and nothing is saved.
                        if (CurrentNotification.Status == NotificationStatus.NOTIF_CREATED)
                        {
                            _messageService.LongAlert(AppResources.error_data);
                            return;
                        }

                        // From here the form counts as committed: frequency and start turn green,
                        // the end date is cleared and hidden, and both date fields are locked.
                        ValidateColorFrequency = (Color)Application.Current.Resources["green"];
                        ValidateColorStart = (Color)Application.Current.Resources["green"];

                        CurrentNotification.EndDate = null;

                        HasFreq = true;
                        HasStartDate = true;
                        HasEndDate = false;
                        HasStartDateEnable = false;
                        HasEndDateEnable = false;

                        CurrentNotification.Date = DateTime.UtcNow;

                        Comment.RaiseValidation();
                        Email.RaiseValidation();

                        // NOTIF_CREATED has already returned above, so the else branch handles any
                        // other non-registered status. It reverts only the start color, after the
                        // fields were locked.
                        if (CurrentNotification.Status == NotificationStatus.NOTIF_REGISTERED)
                        {
                            await _notificationService.AddOrUpdateNotification(CurrentNotification).ConfigureAwait(false);
                        }
                        else
                        {
                            _messageService.LongAlert(AppResources.error_data);

                            ValidateColorStart = (Color)Application.Current.Resources["dark_blue"];
                            return;
                        }

                        /* update ui */
                        Submitted = true;

                    }
                    break;
                // Covers Daily, Weekly, Monthly and any other non-None, non-Once value.
                default:
                    {
                        if (Comment.IsValidate)
                            CurrentNotification.Comment = Comment.Model;

                        if (StartDate == DateTime.MinValue)
                        {
                            if (SelectedFrequency.Source != NotificationFrequency.None)
                            {
                                CurrentNotification.StartDate = DateTime.Now.Date;
                                CurrentNotification.Status = NotificationStatus.NOTIF_REGISTERED;
                            }
                        }
                        else
                        {
                            CurrentNotification.StartDate = StartDate;
                            // Compares against today's date at midnight, so any start on the
                            // current day registers; today at 00:00 passes here although the Once
                            // branch would reject it. An earlier start leaves the status as it
                            // was, and nothing below blocks the save for it.
                            if (CurrentNotification.StartDate >= DateTime.Now.Date)
                            {
                                CurrentNotification.Status = NotificationStatus.NOTIF_REGISTERED;
                            }
                        }

                        // A null EndDate differs from MinValue, and a lifted < with null is false,
                        // so a null end date is stored as null. An end before the start, such as a
                        // start on the 12th and an end on the 10th, shows an alert and returns.
                        if (EndDate != DateTime.MinValue)
                        {
                            if (EndDate < StartDate)
                            {
                                _messageService.LongAlert(AppResources.error_data);
                                return;
                            }

                            CurrentNotification.EndDate = EndDate;
                        }
                        else
                        {
                            _messageService.LongAlert(AppResources.error_data);
                            return;
                        }

                        if (!string.IsNullOrEmpty(Email.Model))
                        {
                            if (Email.IsValidate)
                            {
                                CurrentNotification.Email = Email.Model;
                            }
                            else
                            {
                                _messageService.LongAlert(AppResources.error_data);
                                return;
                            }
                        }

                        CurrentNotification.Date = DateTime.UtcNow;
                        // Saved before the UI is locked, so a failing save leaves the fields
                        // editable and Submitted unchanged.
                        await _notificationService.AddOrUpdateNotification(CurrentNotification).ConfigureAwait(false);

                        /* update ui */
                        Submitted = true;

                        // Locks both date fields and shows them with green colors as the committed
                        // state.
                        HasFreq = true;
                        HasStartDate = true;
                        HasStartDateEnable = false;
                        HasEndDateEnable = false;
                        HasEndDate = true;

                        ValidateColorFrequency = (Color)Application.Current.Resources["green"];
                        ValidateColorStart = (Color)Application.Current.Resources["green"];
                        ValidateColorEnd = (Color)Application.Current.Resources["green"];

                        Comment.RaiseValidation();
                        Email.RaiseValidation();

                        // Reloads the saved notification from the service so the bound values
                        // match what was stored. The call is not awaited because
                        // FillNotificationDataUI is async void.
                        FillNotificationDataUI();

                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves the real scan id, pushes tracking data, fetches and stores the server's
        /// notification, and uploads its picture, while IsLoading marks the work as in progress.
        /// </summary>
        private async Task SyncCommandHandler()
        {
            try
            {
                IsLoading = true;
                // The inner catches report a failure but still fall through to
                // FillNotificationDataUI and IsLoading = false. The outer catches see only
                // exceptions from those lines, from IsLoading or from the inner alerts.
                try
                {
                    var scan = UiService.GetProperty<ScanProperty>("ScanProperty");

                    // Called even with a null id; the returned id is applied only when the current
                    // id is non-empty.
                    var newScanId = await ProductService.GetRealScanIdForVQRAsync(scan?.Id);

                    if (!string.IsNullOrEmpty(scan?.Id))
                    {
                        // The new id is written to the scan, to the persisted ScanProperty and to
                        // the notification before tracking data is sent, so the later calls all
                        // use it.
                        scan.Id = newScanId;

                        await UiService.SavePropertyAsync("ScanProperty", scan, false);

                        CurrentNotification.ScanId = newScanId;

                        await _scanService.SendTrackingDataByScanIdAsync(scan.Id);
                    }

                    // Both the request and the save key on the scan id after any replacement.
                    var notificationRequest = new NotificationRequest()
                    {
                        Ids = scan.Id,
                        Notification = CurrentNotification,
                    };

                    await _notificationService.GetAndSaveNotificationAsync(notificationRequest, scan.Id);

                    // Fetches a container token first, then passes it to the upload of the
                    // notification's picture.
                    await _uploadService.UploadNotificationPicture(CurrentNotification, await _uploadService.GetContainerUrlToken().ConfigureAwait(false)).ConfigureAwait(false);
                }
                catch (NoNetWorkException ex)
                {
                    // Network failures get the no_network alert; every other exception gets the
                    // server-unreachable alert.
                    ManageException(ex);

                    await UiService.OkAlert(AppResources.caution, AppResources.no_network);
                }
                catch (Exception ex)
                {
                    ManageException(ex);

                    await UiService.OkAlert(AppResources.caution, AppResources.errorServerUnreachable);
                }

                FillNotificationDataUI();

                IsLoading = false;
            }
            catch (NoNetWorkException ex)
            {
                ManageException(ex);

                await UiService.OkAlert(AppResources.caution, AppResources.no_network);
            }
            catch (Exception ex)
            {
                ManageException(ex);

                await UiService.OkAlert(AppResources.caution, AppResources.errorServerUnreachable);
            }
        }

        /// <summary>
        /// Logs the exception and clears IsLoading, so the busy state does not remain set after a
        /// failure.
        /// </summary>
        private void ManageException(Exception ex)
        {
            LoggerService.TraceException(ex);
            IsLoading = false;
        }

        /// <summary>
        /// Reacts only to SelectedFrequency changes and ignores a null selection. None hides both
        /// date fields, Once shows only the start, and every other frequency shows both; the Enable
        /// flags are left untouched.
        /// </summary>
        private void FrequencyViewModel_PropertyChangedAsync(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedFrequency))
            {
                if (SelectedFrequency != null)
                {
                    switch (SelectedFrequency.Source)
                    {
                        case NotificationFrequency.None:
                            {
                                HasEndDate = false;
                                HasStartDate = false;
                            }
                            break;
                        case NotificationFrequency.Once:
                            {
                                HasStartDate = true;
                                HasEndDate = false;
                            }
                            break;
                        default:
                            {
                                HasStartDate = true;
                                HasEndDate = true;
                            }
                            break;
                    }
                }
            }
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            // The base handling runs first, before the handler is detached and the form is
            // rebuilt.
            await base.OnNavigatingTo(parameters);

            /* clean up */
            PropertyChanged -= FrequencyViewModel_PropertyChangedAsync;

            // Only a New navigation builds the list and resets the form; any other mode, including
            // null parameters, keeps the current state and only re-attaches the handler.
            switch (parameters?.NavigationMode)
            {
                case NavigationMode.New:
                    {
                        // Adds one entry per enum value with its localized label, in the order
                        // EnumToList returns; values missing from the switch are skipped.
                        foreach (NotificationFrequency freq in AttributeHelper.EnumToList<NotificationFrequency>())
                        {
                            switch (freq)
                            {
                                case NotificationFrequency.None:
                                    Frequencies.Add(new NotificationFrequencySource(freq, AppResources.freq_none));
                                    break;
                                case NotificationFrequency.Once:
                                    Frequencies.Add(new NotificationFrequencySource(freq, AppResources.freq_once));
                                    break;
                                case NotificationFrequency.Daily:
                                    Frequencies.Add(new NotificationFrequencySource(freq, AppResources.freq_daily));
                                    break;
                                case NotificationFrequency.Weekly:
                                    Frequencies.Add(new NotificationFrequencySource(freq, AppResources.freq_weekly));
                                    break;
                                case NotificationFrequency.Monthly:
                                    Frequencies.Add(new NotificationFrequencySource(freq, AppResources.freq_monthly));
                                    break;

                            }
                        }

                        // Resets the form to the uncommitted state before any stored data is
                        // loaded over it.
                        Submitted = false;
                        HasFreq = false;
                        HasStartDateEnable = true;
                        HasEndDateEnable = true;

                        ValidateColorFrequency = (Color)Application.Current.Resources["dark_blue"];
                        ValidateColorStart = (Color)Application.Current.Resources["dark_blue"];
                        ValidateColorEnd = (Color)Application.Current.Resources["dark_blue"];

                        // Selected before the frequency handler is re-attached, so it does not
                        // toggle the date fields. FillNotificationDataUI relies on this selection
                        // when it builds a blank notification.
                        SelectedFrequency = Frequencies[0];

                        FillNotificationDataUI();
                    }
                    break;
            }

            // Paired with the removal before the switch, so however often this runs the handler
            // stays subscribed once.
            PropertyChanged += FrequencyViewModel_PropertyChangedAsync;
        }

        /// <summary>
        /// Loads the notification for the current scan and copies it onto the bindable properties,
        /// or builds a blank one. Being async void, it lets callers continue before
        /// CurrentNotification and _scanId are updated.
        /// </summary>
        public async void FillNotificationDataUI()
        {
            var user = UiService.GetProperty<User>("UserProperty");

            // Sets the shared _scanId that the commands use afterwards.
            _scanId = UiService.GetProperty<ScanProperty>("ScanProperty").Id;

            // A null result means nothing is stored for this scan and leads to the else branch.
            CurrentNotification = await _notificationService.GetNotification(_scanId);

            if (!EqualityComparer<Notification>.Default.Equals(CurrentNotification, null))
            {
                Submitted = true;
                
                // The picture, date and author are shown only when both the user and the stored
                // file are found. If either is missing, the placeholder is shown and date and
                // author keep their old values.
                if (CurrentNotification.UserId.HasValue)
                {
                    var user2 = await _userService.GetUserAsync(CurrentNotification.UserId.Value);
                    var file = await _picturesModelService.GetNotificationPictureFile(_scanId);

                    if (file != null && user2 != null)
                    {
                        PictureDate = CurrentNotification.Date;
                        PictureAuthor = $"{AppResources.welding_by_label} {user2.Name}";
                        NotificationImg = ImageSource.FromFile(file.Path);
                    }
                    else
                    {
                        NotificationImg = ImageSource.FromResource("TraceApp.Assets.no_image.png");
                    }

                    user2 = null;

                }

                // Each stored value is copied only when present, so fields with no stored value
                // keep their current contents.
                if (!EqualityComparer<string>.Default.Equals(CurrentNotification.Comment, null))
                {
                    Comment.Model = CurrentNotification.Comment;
                    Comment.RaiseValidation();
                }

                // A stored start date also locks the start field and marks it green; the end date
                // below does the same for its own field.
                if (!EqualityComparer<DateTime?>.Default.Equals(CurrentNotification.StartDate, null))
                {
                    HasStartDate = true;
                    HasStartDateEnable = false;
                    StartDate = CurrentNotification.StartDate.Value;
                    ValidateColorStart = (Color)Application.Current.Resources["green"];
                }

                if (!EqualityComparer<DateTime?>.Default.Equals(CurrentNotification.EndDate, null))
                {
                    EndDate = CurrentNotification.EndDate.Value;
                    HasEndDate = true;
                    HasEndDateEnable = false;
                    ValidateColorEnd = (Color)Application.Current.Resources["green"];
                }

                if (!EqualityComparer<string>.Default.Equals(CurrentNotification.Email, null))
                {
                    Email.Model = CurrentNotification.Email;
                    Email.RaiseValidation();
                }

                // Maps the stored frequency to a list index. Only None leaves the frequency color
                // unchanged, and a value outside these five cases leaves the selection as it was.
                switch (CurrentNotification.Frequency)
                {
                    case NotificationFrequency.None:
                        {
                            SelectedFrequency = Frequencies[0];
                        }
                        break;
                    case NotificationFrequency.Once:
                        {
                            SelectedFrequency = Frequencies[1];
                            ValidateColorFrequency = (Color)Application.Current.Resources["green"];
                            // Hides the end field even if an end date was loaded above.
                            HasEndDate = false;
                        }
                        break;
                    case NotificationFrequency.Daily:
                        {
                            SelectedFrequency = Frequencies[2];
                            ValidateColorFrequency = (Color)Application.Current.Resources["green"];
                        }
                        break;
                    case NotificationFrequency.Weekly:
                        {
                            SelectedFrequency = Frequencies[3];
                            ValidateColorFrequency = (Color)Application.Current.Resources["green"];
                        }
                        break;
                    case NotificationFrequency.Monthly:
                        {
                            SelectedFrequency = Frequencies[4];
                            ValidateColorFrequency = (Color)Application.Current.Resources["green"];
                        }
                        break;
                }

                // Set for any stored notification, None included.
                HasFreq = true;

            }
            else
            {
                // Built from the current SelectedFrequency, so that must already be set. It is
                // only held in memory until a validate or a picture saves it.
                CurrentNotification = new Notification()
                {
                    Frequency = SelectedFrequency.Source,
                    ScanId = _scanId,
                    UserId = user.UserId,
                    Status = NotificationStatus.NOTIF_CREATED,
                    StartDate = null,
                    EndDate = null,
                    Synced = false,
                    HasPicture = false,
                    Sent = true,
                };
            }
        }
    }
}
