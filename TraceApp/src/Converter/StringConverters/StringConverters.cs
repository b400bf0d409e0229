using System;
using System.Globalization;
using BRIRETO.TT.ABD.Common.DTO.Data;
using TraceApp.Resx;
using Xamarin.Forms;

namespace TraceApp.Converter.StringConverters
{
    /// <summary>
    /// "Completed" or "Not completed".
    /// </summary>
    public class CompletedStringConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? AppResources.completed : AppResources.uncompleted;
    }

    /// <summary>
    /// ImageTrue or ImageFalse from a bool.
    /// </summary>
    public class GenericBoolImageConverter : OneWayConverter
    {
        public string ImageTrue { get; set; }

        public string ImageFalse { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? ImageTrue : ImageFalse;
    }

    /// <summary>
    /// The icon of a toggle (e.g. the flash light): ImageSourceToggleOn when on.
    /// </summary>
    public class ImageSourceToggleConverter : OneWayConverter
    {
        public string ImageSourceToggleOn { get; set; }

        public string ImageSourceToggleOff { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? ImageSourceToggleOn : ImageSourceToggleOff;
    }

    /// <summary>
    /// The icon of a surveyed point of a drawing (reference point, point of interest or asset),
    /// taken from ResourceDictionary.
    /// </summary>
    public class AbdAssetTypeConverter : OneWayConverter
    {
        public ResourceDictionary ResourceDictionary { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = value is ReferencePoint ? "ReferencePoint" : value is AssetPoint || value is Asset ? "Assets" : "InterestPoint";
            return ResourceDictionary != null && ResourceDictionary.TryGetValue(key, out var image) ? image : null;
        }
    }
}
