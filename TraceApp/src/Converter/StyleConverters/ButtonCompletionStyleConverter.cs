/*
 * Picks one of two styles set in XAML, so a module button looks done or not done.
 */
using System;
using System.Globalization;

namespace TraceApp.Converter.StyleConverters
{
    using Style = Xamarin.Forms.Style;

    /// <summary>
    /// CompletedStyled for a completed module, UncompletedStyled otherwise.
    /// </summary>
    public class ButtonCompletionStyleConverter : OneWayConverter
    {
        public Style CompletedStyled { get; set; }

        public Style UncompletedStyled { get; set; }

        /// <summary>
        /// Anything but true, including null or a non-bool, gets UncompletedStyled; a style left
        /// unset gives null.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? CompletedStyled : UncompletedStyled;
    }
}
