/*
 * Picks one of two styles from a bool for a binding. Styles set from XAML are kept. Any style left
 * null is filled from the application resources before each conversion.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TraceApp.Converter.StyleConverters
{
    using Style = Xamarin.Forms.Style;

    public class ShadowEnabledStyle : IValueConverter
    {
        public Style EnabledStyle { get; set; }

        public Style DisabledStyle { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Init();

            // A null or non-bool value makes the unboxing cast throw.
            return (bool)value ? EnabledStyle : DisabledStyle;
        }

        /// <summary>
        /// The lookups run only while a property is null, so the "Neo" and "DisabledShadow" keys
        /// must exist in Application.Current.Resources by the first conversion.
        /// </summary>
        private void Init()
        {
            if (EnabledStyle == null)
                EnabledStyle = (Style)Xamarin.Forms.Application.Current.Resources["Neo"];
            
            if (DisabledStyle == null)
                DisabledStyle = (Style)Xamarin.Forms.Application.Current.Resources["DisabledShadow"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
