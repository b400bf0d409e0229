using System;
using System.Globalization;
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
}
