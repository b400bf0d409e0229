/*
 * Provides a composite input control built on a Grid that acts as a plain text entry, an entry
 * with a drop-down list, a list-only picker or a date-picker trigger, depending on EntryMode. Most
 * settings are bindable properties whose CLR wrappers skip equal values and raise a change
 * notification. Text and SelectedItem stay in step in both directions. Picking an item writes its
 * string into Text, and typing text that no longer matches the selected item clears SelectedItem.
 * Two flags stop these updates from feeding back into each other. SetState turns the enabled,
 * error and focus conditions into CurrentState, and the tail button either raises
 * OnDatePickerClicked or opens a list popup whose item clicks come back through
 * ComboBoxItemClicked.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using TraceApp.Converter.ColorConverters;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GfEntry : Grid
    {
        /// <summary>
        /// Raised only from OnTextChanged, which runs when Text is assigned through its CLR setter
        /// and the old and new strings differ.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Visual state that SetState derives from IsEnabled, Error and the inner Entry's focus;
        /// the setter skips equal values so a repeated SetState call raises no notification.
        /// </summary>
        public EntryState CurrentState
        {
            get => _currentState;
            set
            {
                if (_currentState == value)
                {
                    return;
                }

                _currentState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the value picked in the internal picker; Picker_OnSelectedIndexChanged copies it
        /// into SelectedItem.
        /// </summary>
        public object InternalPickerSelecteditem
        {
            get => _internalPickerSelecteditem;
            set
            {
                if (Equals(_internalPickerSelecteditem, value))
                {
                    return;
                }

                _internalPickerSelecteditem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true by ComboBoxModeChanged for the two list modes; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool ShowComboBox
        {
            get => _showComboBox;
            set
            {
                if (_showComboBox == value)
                {
                    return;
                }

                _showComboBox = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ShowClearButton depends on this value, so its notification is raised too, keeping
        /// bindings on the derived property current.
        /// </summary>
        public bool CanClearButton
        {
            get => _canClearButton;
            set
            {
                if (_canClearButton == value)
                {
                    return;
                }

                _canClearButton = value;
                OnPropertyChanged(nameof(ShowClearButton));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when there is text and clearing is allowed, for example Text "abc" with
        /// CanClearButton true gives true, while Text "" or null gives false whatever
        /// CanClearButton is.
        /// </summary>
        public bool ShowClearButton =>!string.IsNullOrEmpty(this.Text ) && CanClearButton;

        public static readonly BindableProperty DateFormatProperty = BindableProperty.Create(
            nameof(DateFormat),
            typeof(string),
            typeof(GfEntry),
            null,
            BindingMode.OneWay);

        /// <summary>
        /// The change callback runs for every value change, whether it comes from a binding or the
        /// CLR setter, and pushes the item's string into Text unless _ignoreSelectionChanged is
        /// set.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem),
            typeof(object),
            typeof(GfEntry),
            null,
            propertyChanged: delegate (BindableObject bindable, object o, object newValue)
            {
                ((GfEntry)bindable).SelectedItemChanged();
            }
        );

        /// <summary>
        /// The callback raises a notification under the name "EntryModeProperty", not "EntryMode",
        /// so only listeners that watch that exact name receive it.
        /// </summary>
        public static readonly BindableProperty EntryModeProperty = BindableProperty.Create(
            nameof(EntryMode),
            typeof(EntryMode),
            typeof(GfEntry),
            EntryMode.None,
            BindingMode.OneWay,
            null,
            propertyChanged: delegate (BindableObject bindable, object o, object newValue) { ((GfEntry)bindable).OnPropertyChanged(nameof(EntryModeProperty)); });

        public static readonly BindableProperty TailImageSourceProperty = BindableProperty.Create(
            nameof(TailImageSource),
            typeof(string),
            typeof(GfEntry),
            null,
            BindingMode.OneWay);

        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(
            nameof(ReturnType),
            typeof(ReturnType),
            typeof(GfEntry),
             ReturnType.Default);

        public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(
            nameof(ReturnCommand),
            typeof(ICommand),
            typeof(GfEntry),
            null
        );

        public static readonly BindableProperty ReturnCommandParameterProperty = BindableProperty.Create(
            nameof(ReturnCommandParameter),
            typeof(object),
            typeof(GfEntry),
            null
        );

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            nameof(Placeholder),
            typeof(string),
            typeof(GfEntry),
            null,
            BindingMode.OneWay,
            null,
            propertyChanged: delegate (BindableObject bindable, object o, object newValue) { });

        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(
            nameof(PlaceholderColor),
            typeof(Color),
            typeof(GfEntry),
            Color.FromHex("#939EAC"),
            BindingMode.OneWay);

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(
            nameof(IsPassword),
            typeof(bool),
            typeof(GfEntry),
            false,
            BindingMode.OneWay);

        public static readonly BindableProperty HintProperty = BindableProperty.Create(
            nameof(Hint),
            typeof(string),
            typeof(GfEntry),
            null);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IList),
            typeof(GfEntry),
            null,
            BindingMode.OneWay);

        public static readonly BindableProperty ErrorProperty = BindableProperty.Create(
            nameof(Error),
            typeof(string),
            typeof(GfEntry),
            null,
            BindingMode.OneWay);

        /// <summary>
        /// Two-way, so edits flowing back out of the control reach the bound source; values written
        /// by a binding go straight to SetValue and skip the Text setter, so they raise neither
        /// TextChanged nor the ShowClearButton notification.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(GfEntry),
            null,
            BindingMode.TwoWay);


        /// <summary>
        /// Like the other CLR wrappers below, returns early on an equal value and otherwise stores
        /// it and raises a notification named after the property.
        /// </summary>
        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set
            {
                if (PlaceholderColor == value)
                {
                    return;
                }

                SetValue(PlaceholderColorProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(
                nameof(HorizontalTextAlignment),
                typeof(TextAlignment),
                typeof(GfEntry),
                TextAlignment.Start,
                BindingMode.OneWay,
                null
            );

        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set
            {
                if (HorizontalTextAlignment == value)
                {
                    return;
                }

                SetValue(HorizontalTextAlignmentProperty, value);
                OnPropertyChanged();
            }
        }


        public static readonly BindableProperty VerticalTextAlignmentProperty =
            BindableProperty.Create(
                nameof(VerticalTextAlignment),
                typeof(TextAlignment),
                typeof(GfEntry),
                TextAlignment.Start,
                BindingMode.OneWay,
                null
            );

        public TextAlignment VerticalTextAlignment
        {
            get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
            set
            {
                if (VerticalTextAlignment == value)
                {
                    return;
                }

                SetValue(VerticalTextAlignmentProperty, value);
                OnPropertyChanged();
            }
        }


        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor),
            typeof(Color),
            typeof(GfEntry),
            Color.FromHex("#000000"),
            BindingMode.OneWay);

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set
            {
                if (TextColor == value)
                {
                    return;
                }

                SetValue(TextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty IsTextPredictionEnabledProperty =
            BindableProperty.Create(
                nameof(IsTextPredictionEnabled),
                typeof(bool),
                typeof(GfEntry),
                true
            );

        /// <summary>
        /// A default of -1 is kept here; this class only stores and forwards the value and applies
        /// no meaning of its own to it.
        /// </summary>
        public static readonly BindableProperty CursorPositionProperty =
            BindableProperty.Create(
                nameof(CursorPosition),
                typeof(int),
                typeof(GfEntry),
                -1
            );

        public static readonly BindableProperty SelectionLengthProperty =
            BindableProperty.Create(
                nameof(SelectionLength),
                typeof(int),
                typeof(GfEntry),
                -1
            );

        /// <summary>
        /// Registers VisibilityCallBack, so changing this value can turn CanClearButton on when the
        /// control is in EntryWithComboBox mode.
        /// </summary>
        public static readonly BindableProperty ClearButtonVisibilityProperty =
            BindableProperty.Create(
                nameof(ClearButtonVisibility),
                typeof(CustomClearButtonVisibility),
                typeof(GfEntry),
                CustomClearButtonVisibility.Always,
                BindingMode.OneWay,
                null,
                propertyChanged: VisibilityCallBack);

        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(
            nameof(Keyboard),
            typeof(Keyboard),
            typeof(GfEntry),
            null,
            BindingMode.OneWay);

        public static readonly BindableProperty IsSpellCheckEnabledProperty =
            BindableProperty.Create(
                nameof(IsSpellCheckEnabled),
                typeof(bool),
                typeof(GfEntry),
                false,
                BindingMode.OneWay);

        /// <summary>
        /// Defaults to 0; this class only stores the value and does not check text length against
        /// it.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(
                nameof(MaxLength),
                typeof(int),
                typeof(GfEntry),
                0);

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(
                nameof(IsReadOnly),
                typeof(bool),
                typeof(GfEntry),
                false);

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set
            {
                if (MaxLength == value)
                    return;
                SetValue(MaxLengthProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set
            {
                if (IsReadOnly == value)
                    return;
                SetValue(IsReadOnlyProperty, value);
                // Passes the name explicitly, which is the same name CallerMemberName would supply
                // in the other setters.
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public bool IsSpellCheckEnabled
        {
            get => (bool)GetValue(IsSpellCheckEnabledProperty);
            set
            {
                if (IsSpellCheckEnabled == value)
                {
                    return;
                }

                SetValue(IsSpellCheckEnabledProperty, value);
                OnPropertyChanged();
            }
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set
            {
                // Keyboard and the other reference-typed wrappers compare with Equals, which also
                // handles null on either side.
                if (Equals(Keyboard, value))
                {
                    return;
                }

                SetValue(KeyboardProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty TextTransformProperty = BindableProperty.Create(
            nameof(TextTransform),
            typeof(TextTransform),
            typeof(GfEntry),
            TextTransform.None,
            BindingMode.OneWay);

        public TextTransform TextTransform
        {
            get => (TextTransform)GetValue(TextTransformProperty);
            set
            {
                if (TextTransform == value)
                {
                    return;
                }

                SetValue(TextTransformProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only a real change raises the event, so assigning the same string again, as
        /// OnComboBoxItemClicked can do, raises nothing.
        /// </summary>
        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            if (oldValue != newValue)
                TextChanged?.Invoke(this, new TextChangedEventArgs(oldValue, newValue));
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set
            {
                if (IsPassword == value)
                {
                    return;
                }

                SetValue(IsPasswordProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsTextPredictionEnabled
        {
            get => (bool)GetValue(IsTextPredictionEnabledProperty);
            set
            {
                if (IsTextPredictionEnabled == value)
                {
                    return;
                }

                SetValue(IsTextPredictionEnabledProperty, value);
                OnPropertyChanged();
            }
        }

        public ReturnType ReturnType
        {
            get => (ReturnType)GetValue(ReturnTypeProperty);
            set
            {
                if (ReturnType == value)
                {
                    return;
                }

                SetValue(ReturnTypeProperty, value);
                OnPropertyChanged();
            }
        }

        public int CursorPosition
        {
            get => (int)GetValue(CursorPositionProperty);
            set
            {
                if (CursorPosition == value)
                {
                    return;
                }

                SetValue(CursorPositionProperty, value);
                OnPropertyChanged();
            }
        }

        public int SelectionLength
        {
            get => (int)GetValue(SelectionLengthProperty);
            set
            {
                if (SelectionLength == value)
                {
                    return;
                }

                SetValue(SelectionLengthProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand ReturnCommand
        {
            get => (ICommand)GetValue(ReturnCommandProperty);
            set
            {
                if (Equals(ReturnCommand, value))
                {
                    return;
                }

                SetValue(ReturnCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public object ReturnCommandParameter
        {
            get => GetValue(ReturnCommandParameterProperty);
            set
            {
                if (Equals(ReturnCommandParameter, value))
                {
                    return;
                }

                SetValue(ReturnCommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        public CustomClearButtonVisibility ClearButtonVisibility
        {
            get => (CustomClearButtonVisibility)GetValue(ClearButtonVisibilityProperty);
            set
            {
                if (ClearButtonVisibility == value)
                {
                    return;
                }

                SetValue(ClearButtonVisibilityProperty, value);
                OnPropertyChanged();
            }
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set
            {
                if (Equals(ItemsSource, value))
                {
                    return;
                }

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public object SelectedItem
        {
            get => (object)GetValue(SelectedItemProperty);
            set
            {
                if (Equals(SelectedItem, value))
                {
                    return;
                }

                SetValue(SelectedItemProperty, value);
                OnPropertyChanged();
            }
        }

        public EntryMode EntryMode
        {
            get => (EntryMode)GetValue(EntryModeProperty);
            set
            {
                if (EntryMode == value)
                {
                    return;
                }

                SetValue(EntryModeProperty, value);
                OnPropertyChanged();
            }
        }

        public string TailImageSource
        {
            get => (string)GetValue(TailImageSourceProperty);
            set
            {
                // Ordinal comparison treats null and empty as different, so switching between them
                // still counts as a change.
                if (string.Equals(TailImageSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TailImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public string DateFormat
        {
            get => (string)GetValue(DateFormatProperty);
            set
            {
                if (string.Equals(DateFormat, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(DateFormatProperty, value);
                OnPropertyChanged();
            }
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set
            {
                if (string.Equals(Placeholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(PlaceholderProperty, value);
                OnPropertyChanged();
            }
        }

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set
            {
                if (string.Equals(Hint, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(HintProperty, value);
                // A null property name tells INotifyPropertyChanged listeners that every property
                // may have changed, so all bindings on this control re-read their values whenever
                // Hint changes.
                OnPropertyChanged(null);
                OnPropertyChanged();
            }
        }

        public string Error
        {
            get => (string)GetValue(ErrorProperty);
            set
            {
                if (string.Equals(Error, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(ErrorProperty, value);
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                // The old value is captured before SetValue so OnTextChanged can compare it with
                // the value actually stored afterwards.
                string oldValue = Text;
                // SetValue is skipped for an equal string, but the notifications below still run
                // on every assignment, including a repeated one.
                if (value != Text)
                {
                    SetValue(TextProperty, value);   
                }
                // ShowClearButton is derived from Text and is not a bindable property, so its
                // change has to be raised by hand.
                OnPropertyChanged(nameof(ShowClearButton));
                // Reading Text back rather than using value reports what the bindable property
                // actually holds after the write.
                string newValue = Text;   
                OnTextChanged(oldValue, newValue);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised by ClearCommand; this class does not empty Text itself, so handlers decide what
        /// clearing means.
        /// </summary>
        public event EventHandler OnClearClicked;
        /// <summary>
        /// Raised by the tail button only in DatePicker mode, leaving the picker itself to the
        /// handler.
        /// </summary>
        public event EventHandler OnDatePickerClicked;

        /// <summary>
        /// True only while OnComboBoxItemClicked runs, so Entry_OnTextChanged ignores the text
        /// changes caused by choosing an item.
        /// </summary>
        private bool _skipTextChanged;

        /// <summary>
        /// Command for the tail button; the constructor binds it to OnCboClicked, and
        /// ComboBoxModeChanged also attaches it to the container's touch effect.
        /// </summary>
        public ICommand RightButtonClicked
        {
            get => _rightButtonClicked;
            set
            {
                if (Equals(_rightButtonClicked, value))
                {
                    return;
                }

                _rightButtonClicked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Passed to the popup as its item command, so a tapped list item comes back into
        /// OnComboBoxItemClicked with the item as the parameter.
        /// </summary>
        public ICommand ComboBoxItemClicked
        {
            get => _comboBoxItemClicked;
            set
            {
                if (Equals(_comboBoxItemClicked, value))
                {
                    return;
                }

                _comboBoxItemClicked = value;
                OnPropertyChanged();
            }
        }

        #region Fields.

        private EntryState _currentState;
        private bool _showComboBox;
        private bool _canClearButton;
        private object _internalPickerSelecteditem;
        /// <summary>
        /// Set around the SelectedItem reset in Entry_OnTextChanged so SelectedItemChanged does not
        /// overwrite the text the user just typed.
        /// </summary>
        private bool _ignoreSelectionChanged;

        #endregion

        private ICommand _rightButtonClicked;
        private ICommand _comboBoxItemClicked;
        private ICommand _gridTapCommand;

        /// <summary>
        /// Bound to GridTaped, which moves focus into the inner Entry.
        /// </summary>
        public ICommand GridTapCommand
        {
            get => _gridTapCommand;
            set
            {
                if (Equals(_gridTapCommand, value))
                {
                    return;
                }

                _gridTapCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _clearCommand;

        /// <summary>
        /// Bound to ClearClicked, which only raises OnClearClicked.
        /// </summary>
        public ICommand ClearCommand
        {
            get => _clearCommand;
            set
            {
                if (Equals(_clearCommand, value))
                {
                    return;
                }

                _clearCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Three commands are created before InitializeComponent and RightButtonClicked after it;
        /// ComboBoxModeChanged reads RightButtonClicked, so it has to run after construction or the
        /// touch effect would get a null command.
        /// </summary>
        public GfEntry()
        {
            GridTapCommand = new Command(GridTaped);
            ComboBoxItemClicked = new Command(OnComboBoxItemClicked);
            ClearCommand = new Command(ClearClicked);
            InitializeComponent();
            // Runs after InitializeComponent; if the field already holds Normal the setter returns
            // without a notification.
            CurrentState = EntryState.Normal;
            RightButtonClicked = new Command(OnCboClicked);
        }

        private void ClearClicked(object obj)
        {
            OnClearClicked?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Sends the tap down one of two paths: DatePicker mode only raises an event, and every
        /// other mode opens the list popup.
        /// </summary>
        private void OnCboClicked(object obj)
        {
            if (EntryMode == EntryMode.DatePicker)
            {
                OnDatePickerClicked?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // The popup gets the current ItemsSource list and this control's item command, so
                // later changes to ItemsSource do not affect a popup that is already open.
                var popup = new PopupListSelection
                {
                    ItemsSource = ItemsSource,
                    ItemClicked = ComboBoxItemClicked
                };

                // The returned task is not awaited, so this method returns before the popup has
                // finished opening.
                Application.Current.NavigationProxy.PushPopupAsync(popup);
            }
        }


        /// <summary>
        /// Every notification passes through here, and an IsEnabled change re-runs SetState so the
        /// Disabled state follows enablement without a separate handler.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsEnabled))
            {
                SetState();
            }
        }

        /// <summary>
        /// In ComboBoxOnly mode focus is dropped at once, so the entry cannot be typed into and
        /// selection happens only through the list; SetState then records the resulting focus
        /// state.
        /// </summary>
        private void VisualElement_OnFocused(object sender, FocusEventArgs e)
        {
            if (e.IsFocused && EntryMode == EntryMode.ComboBoxOnly)
            {
                Entry.Unfocus();
            }
            SetState();
        }

        /// <summary>
        /// The checks go from highest to lowest priority: Disabled beats Error, Error beats
        /// Focused, and Normal is the fallback. For example, a disabled entry that has an error
        /// message shows Disabled, and an enabled, focused entry with an error shows Error.
        /// </summary>
        private void SetState()
        {
            // Focus is read before the early returns, but it only matters once the enabled and
            // error checks have passed.
            var isfoaced = Entry.IsFocused;
            if (!IsEnabled)
            {
                CurrentState = EntryState.Disabled;
                return;
            }

            // Any non-empty Error string counts as an error; null and "" both fall through to the
            // focus check.
            if (!string.IsNullOrEmpty(Error))
            {
                CurrentState = EntryState.Error;
                return;
            }

            if (isfoaced)
            {
                CurrentState = EntryState.Focused;
                return;
            }

            CurrentState = EntryState.Normal;
        }


        /// <summary>
        /// Has the signature of a bindable property change callback and forwards to
        /// ComboBoxModeChanged on the instance.
        /// </summary>
        public static void ComboBoxModeCallBack(BindableObject bindable, object oldValue, object newValue) =>
            ((GfEntry)bindable).ComboBoxModeChanged();

        static void VisibilityCallBack(BindableObject bindable, object oldvalue, object newvalue) =>
            ((GfEntry)bindable).VisibilityChanged();
        /// <summary>
        /// Only the EntryWithComboBox mode with Always visibility has an effect, and then it turns
        /// CanClearButton on; no branch turns it off again.
        /// </summary>
        private void VisibilityChanged()
        {
            switch (this.EntryMode)
            {
                case EntryMode.ComboBoxOnly:
                    break;
                case EntryMode.EntryWithComboBox:
                    if (this.ClearButtonVisibility == CustomClearButtonVisibility.Always)
                    {
                        this.CanClearButton = true;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ComboBoxOnly meets both conditions, EntryWithComboBox only the first and DatePicker only
        /// the second; the settings are only ever switched on here, never reverted.
        /// </summary>
        private void ComboBoxModeChanged()
        {
            if (EntryMode is EntryMode.ComboBoxOnly or EntryMode.EntryWithComboBox)
            {
                // In list modes the tail image is cleared and the combo-box indicator is shown
                // instead.
                TailImageSource = null;
                ShowComboBox = true;
            }

            if (EntryMode is EntryMode.DatePicker or EntryMode.ComboBoxOnly)
            {
                // Makes the text field ignore touches and points the container's touch effect at
                // the tail button command, so a tap anywhere opens the list or raises the
                // date-picker event.
                Entry.InputTransparent = true;
                TouchEffect.SetNativeAnimation(EntryContainer, true);
                TouchEffect.SetCommand(EntryContainer, RightButtonClicked);
            }
        }


        /// <summary>
        /// Sets Text to the item's ToString result, or to null when the selection is cleared,
        /// unless Entry_OnTextChanged is clearing the selection itself.
        /// </summary>
        private void SelectedItemChanged()
        {
            if (!_ignoreSelectionChanged)
                Text = SelectedItem?.ToString();
        }

        private void Picker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Assigning SelectedItem fires SelectedItemChanged, so a picker choice also updates
            // Text.
            SelectedItem = InternalPickerSelecteditem;
        }


        private void GridTaped(object sender)
        {
            Entry.Focus();
        }

        /// <summary>
        /// Assigning SelectedItem already sets Text through SelectedItemChanged, so the second
        /// assignment stores the same string; the Text setter skips SetValue and OnTextChanged
        /// raises no event. The finally block clears the flag even if one of these steps throws.
        /// </summary>
        private void OnComboBoxItemClicked(object obj)
        {
            try
            {
                _skipTextChanged = true;
                this.SelectedItem = obj;
                this.Text = obj?.ToString();
            }
            finally
            {
                _skipTextChanged = false;
            }
        }

        /// <summary>
        /// Skipped while an item is being applied; otherwise typing that no longer matches the
        /// selected item's string drops the selection. For example, with "Paris" selected, typing
        /// "Pari" sets SelectedItem to null and leaves Text as "Pari".
        /// </summary>
        private void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_skipTextChanged)
                return;
            if (SelectedItem?.ToString() != Text)
            {
                // Without this flag, clearing SelectedItem would run SelectedItemChanged and set
                // Text to null, wiping out what was just typed.
                _ignoreSelectionChanged = true;
                SelectedItem = null;
                _ignoreSelectionChanged = false;
            }
        }
    }
}
