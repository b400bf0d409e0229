/*
 * Maps a WorkButtonStatus to one of three objects set as plain properties in XAML, so a work
 * button's color or other value follows its status. A property left unset makes Convert return
 * null for that status.
 */
using System;
using System.Globalization;
using TraceApp.ViewBindingAggregators;
using Xamarin.Forms;

namespace TraceApp.Converter.ColorConverters
{
    public class WorkButtonStatusConverter : Xamarin.Forms.IValueConverter
    {
        public object NoneStatusValue { get; set; }
        public object CompletedStatusValue { get; set; }
        public object SpecialStatusValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a WorkButtonStatus, since a null value throws on this cast.
            var workButtonStatus = (WorkButtonStatus)value;
            switch (workButtonStatus)
            {
                case WorkButtonStatus.Completed:
                    return CompletedStatusValue;
                case WorkButtonStatus.SpecialStatus:
                    return SpecialStatusValue;
                // None and any unlisted status both return NoneStatusValue.
                case WorkButtonStatus.None:
                default:
                    return NoneStatusValue;
            }
            
        }

        /// <summary>
        /// One-way only, so writing back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
