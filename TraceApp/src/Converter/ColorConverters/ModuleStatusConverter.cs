/*
 * Maps a ModuleStatus to one of five objects set on the converter, so the same class can produce
 * colors, text or any other value for a binding. The properties are plain ones, not bindable, so
 * they are set once in XAML. A property left unset makes Convert return null for that status.
 */
using System;
using System.Globalization;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Converter.ColorConverters
{
    public class ModuleStatusConverter : Xamarin.Forms.IValueConverter
    {

        public object NoneValue { get; set; }
        public object InProgressValue { get; set; }
        public object FailedValue { get; set; }
        public object ApprovedValue { get; set; }
        public object CompletedValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a ModuleStatus, since a null value throws on this cast.
            var state = (ModuleStatus)value;
            switch (state)
            {
                case ModuleStatus.InProgress:
                    return InProgressValue;
                case ModuleStatus.Completed:
                    return CompletedValue;
                case ModuleStatus.Approved:
                    return ApprovedValue;
                case ModuleStatus.Failed:
                    return FailedValue;
                // None and any unlisted status both return NoneValue.
                case ModuleStatus.None:
                default:
                    return NoneValue;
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
