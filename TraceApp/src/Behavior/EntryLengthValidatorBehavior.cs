/*
 * Keeps an Entry's text at or under MaxLength by putting back the previous text whenever an edit
 * makes it too long, but only while IsActivated is true or null. OnAttachedTo hooks TextChanged
 * and BindingContextChanged on the entry, and OnDetachingFrom unhooks both. The entry's binding
 * context is copied onto the behavior so that IsActivated can be bound to the same view model as
 * the entry.
 */
using Xamarin.Forms;

namespace TraceApp.Behavior
{
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {

        /// <summary>
        /// A plain property, not a BindableProperty, so it can be set in XAML but not data-bound.
        /// </summary>
        public int MaxLength
        {
            get => _maxLength;
            set
            {
                if (_maxLength == value)
                {
                    return;
                }

                _maxLength = value;
                OnPropertyChanged(nameof(MaxLength));
            }
        }

        /// <summary>
        /// Defaults to true, so the limit applies unless it is switched off.
        /// </summary>
        public static readonly BindableProperty IsActivatedProperty = BindableProperty.Create(
            nameof(IsActivated),
            typeof(bool?),
            typeof(EntryLengthValidatorBehavior),
            true);

        public bool? IsActivated
        {
            get { return (bool?)GetValue(IsActivatedProperty); }
            set
            {
                if (IsActivated == value)
                {
                    return;
                }

                SetValue(IsActivatedProperty, value);
                OnPropertyChanged(nameof(IsActivated));
            }
        }


        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
            bindable.BindingContextChanged += Bindable_BindingContextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
            bindable.BindingContextChanged -= Bindable_BindingContextChanged;
        }

        private void Bindable_BindingContextChanged(object sender, System.EventArgs e)
        {
            // Behaviors do not inherit the binding context of the control they are attached to, so
            // it is copied here for bindings on IsActivated to resolve.
            BindingContext = (sender as Entry)?.BindingContext;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;


            // A null IsActivated counts as active.
            var isActivated = true;

            if (IsActivated != null)
                isActivated = IsActivated.Value;

            if (isActivated)
            {
                // Null text always passes. Example: with MaxLength 5, typing "!" after "hello"
                // gives length 6, so the text is set back to "hello".
                if (entry.Text != null && entry.Text.Length > MaxLength)
                {
                    // The handler is detached while the old text is restored, so that setting Text
                    // does not run this handler again.
                    entry.TextChanged -= OnEntryTextChanged;
                    entry.Text = e.OldTextValue;
                    entry.TextChanged += OnEntryTextChanged;
                }
            }
        }


        /// <summary>
        /// Starts at 0, so until MaxLength is set, any text of one or more characters is reverted
        /// while the behavior is active.
        /// </summary>
        private int _maxLength;
    }
}
