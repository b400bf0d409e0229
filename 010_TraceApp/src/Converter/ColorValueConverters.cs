using System;
using System.Globalization;
using TraceApp.Converter.ColorConverters;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Converter
{
    /// <summary>
    /// Green for a valid value, red for an invalid one.
    /// </summary>
    public class ValidationColorConverter : ThemeBoolColorConverter
    {
        public ValidationColorConverter() : base("validated_color", "error_color")
        {
        }
    }

    /// <summary>
    /// The background of a selected worksharing asset.
    /// </summary>
    public class WorkSharingBGColorConverter : SeletableListViewBackgroundConverter
    {
    }

    /// <summary>
    /// Red text for an expired certificate.
    /// </summary>
    public class CertificateExpiredToColorConverter : ThemeBoolColorConverter
    {
        public CertificateExpiredToColorConverter() : base("error_color", "black_white")
        {
        }
    }

    /// <summary>
    /// Orange text for a certificate that expires soon.
    /// </summary>
    public class CertificateExpiringSoonToColorConverter : ThemeBoolColorConverter
    {
        public CertificateExpiringSoonToColorConverter() : base("dark_orange", "black_white")
        {
        }
    }

    /// <summary>
    /// Red for a missing text, the normal text color otherwise.
    /// </summary>
    public class StringEmptyToColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? ThemeColor.Get("error_color", Color.Red) : ThemeColor.Get("black_white", Color.Default);
        }
    }

    /// <summary>
    /// The color of the product header's status.
    /// </summary>
    public class ProductStatusConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ProductStatus status && status != ProductStatus.None ? ThemeColor.Get("gf_official_color", Color.Default) : Color.Default;
        }
    }

    /// <summary>
    /// A torque value: green inside the valid band, red outside it, the normal color before it is
    /// measured.
    /// </summary>
    public class NMTorqueValueToColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TorqueMeasurement measurement) || measurement.Value <= 0 || measurement.TorqueRequiredInfo == null
                || !measurement.TorqueRequiredInfo.TryGetValue(TorqueMeasurement.LimitLevel.VALID_LEVEL, out var valid))
            {
                return ThemeColor.Get("black_white", Color.Default);
            }

            return measurement.Value >= valid.MinValue && measurement.Value <= valid.MaxValue
                ? ThemeColor.Get("validated_color", Color.Green)
                : ThemeColor.Get("error_color", Color.Red);
        }
    }

    /// <summary>
    /// The same colors for a torque value shown in a list cell.
    /// </summary>
    public class NMTorqueValueViewCellToColorConverter : NMTorqueValueToColorConverter
    {
    }
}
