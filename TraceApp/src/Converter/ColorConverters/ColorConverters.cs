using System;
using System.Globalization;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Converter.ColorConverters
{
    /// <summary>
    /// TrueColor or FalseColor from a bool.
    /// </summary>
    public class GenericBoolToColorConverter : OneWayConverter
    {
        public Color TrueColor { get; set; } = Color.Default;

        public Color FalseColor { get; set; } = Color.Default;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? TrueColor : FalseColor;
    }

    /// <summary>
    /// A color of the theme for true, another for false.
    /// </summary>
    public abstract class ThemeBoolColorConverter : OneWayConverter
    {
        private readonly string _trueKey;
        private readonly string _falseKey;

        protected ThemeBoolColorConverter(string trueKey, string falseKey)
        {
            _trueKey = trueKey;
            _falseKey = falseKey;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? ThemeColor.Get(_trueKey, Color.Default) : ThemeColor.Get(_falseKey, Color.Default);
        }
    }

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
    /// The border of an entry: normal when valid, red when not.
    /// </summary>
    public class ValidationEntryBorderColorConverter : ThemeBoolColorConverter
    {
        public ValidationEntryBorderColorConverter() : base("border_color", "error_color")
        {
        }
    }

    /// <summary>
    /// The background of a selected list row.
    /// </summary>
    public class SeletableListViewBackgroundConverter : ThemeBoolColorConverter
    {
        public SeletableListViewBackgroundConverter() : base("list_view_selected_background", "list_view_background")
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
    /// An entry's placeholder: DefaultColor while valid, red otherwise.
    /// </summary>
    public class MaterialDesignEntryPlaceHolderColorConverter : OneWayConverter
    {
        public Color DefaultColor { get; set; } = Color.Default;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool valid && !valid ? ThemeColor.Get("error_color", Color.Red) : DefaultColor;
        }
    }

    /// <summary>
    /// A button's background: EnabledColor when enabled, the disabled color otherwise.
    /// </summary>
    public class ImageTextButtonBackgroundConverter : OneWayConverter
    {
        public Color EnabledColor { get; set; } = Color.Default;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool enabled && !enabled ? ThemeColor.Get("divider_color_lighter", Color.LightGray) : EnabledColor;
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
