/*
 * Maps an EntryState value to one of four colors so an entry's look can follow its state. It
 * derives from BindableObject so that each color is a BindableProperty and can be set or bound in
 * XAML. Each setter returns early when the new color equals the current one. Convert picks the
 * color that matches the state, and any state it does not list falls back to NormalState.
 */
using System;
using System.Globalization;
using TraceApp.UserControl;
using Xamarin.Forms;

namespace TraceApp.Converter.ColorConverters
{
    public class EntryStateColorConverter : BindableObject, IValueConverter
    {
        /// <summary>
        /// All four colors default to Color.Default until set in XAML.
        /// </summary>
        public static readonly BindableProperty NormalStateProperty = BindableProperty.Create(nameof(NormalState), typeof(Color), typeof(EntryStateColorConverter), Color.Default);
        public static readonly BindableProperty FocusedStateProperty = BindableProperty.Create(nameof(FocusedState), typeof(Color), typeof(EntryStateColorConverter), Color.Default);
        public static readonly BindableProperty ErrorStateProperty = BindableProperty.Create(nameof(ErrorState), typeof(Color), typeof(EntryStateColorConverter), Color.Default);
        public static readonly BindableProperty DisabledStateProperty = BindableProperty.Create(nameof(DisabledState), typeof(Color), typeof(EntryStateColorConverter), Color.Default);

        public Color NormalState
        {
            get { return (Color)GetValue(NormalStateProperty); }
            set
            {
                if (NormalState == value)
                {
                    return;
                }

                SetValue(NormalStateProperty, value);
                OnPropertyChanged(nameof(NormalState));
            }
        }

        public Color FocusedState
        {
            get { return (Color)GetValue(FocusedStateProperty); }
            set
            {
                if (FocusedState == value)
                {
                    return;
                }

                SetValue(FocusedStateProperty, value);
                OnPropertyChanged(nameof(FocusedState));
            }
        }

        public Color ErrorState
        {
            get { return (Color)GetValue(ErrorStateProperty); }
            set
            {
                if (ErrorState == value)
                {
                    return;
                }

                SetValue(ErrorStateProperty, value);
                OnPropertyChanged(nameof(ErrorState));
            }
        }

        public Color DisabledState
        {
            get { return (Color)GetValue(DisabledStateProperty); }
            set
            {
                if (DisabledState == value)
                {
                    return;
                }

                SetValue(DisabledStateProperty, value);
                OnPropertyChanged(nameof(DisabledState));
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be an EntryState, since a null value throws on this cast.
            var state = (EntryState)value;
            switch (state)
            {
                case EntryState.Focused:
                    return FocusedState;
                case EntryState.Error:
                    return ErrorState;
                case EntryState.Disabled:
                    return DisabledState;
                // Normal and any unlisted state both return NormalState.
                case EntryState.Normal:
                default:
                    return NormalState;
            }
        }

        /// <summary>
        /// Only the state-to-color direction is supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
