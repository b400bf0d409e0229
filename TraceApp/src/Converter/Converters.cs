using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRIRETO.TT.ABD.Common.DTO.Common;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using Xamarin.Forms;

namespace TraceApp.Converter
{
    /// <summary>
    /// Base of the one-way converters below: a value coming back from the view leaves the source
    /// alone.
    /// </summary>
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// true gives false and false gives true, both ways.
    /// </summary>
    public class InvertedBoolConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, targetType, parameter, culture);
    }

    /// <summary>
    /// Full opacity when true, DisabledOpacity when false.
    /// </summary>
    public class BooleanToOpacityConverter : OneWayConverter
    {
        public double DisabledOpacity { get; set; } = 0.5;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? 1d : DisabledOpacity;
    }

    /// <summary>
    /// A button's opacity from IsEnabled: full when enabled, OpacityWhenDisabled otherwise.
    /// </summary>
    public class ButtonOpacityEnabled : OneWayConverter
    {
        public double OpacityWhenDisabled { get; set; } = 0.6;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && !b ? OpacityWhenDisabled : 1d;
    }

    /// <summary>
    /// true when the value is a null or empty string.
    /// </summary>
    public class DisplayWhenStringEmptyConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => string.IsNullOrEmpty(value as string);
    }

    /// <summary>
    /// Struck-through text when true.
    /// </summary>
    public class TextStrikeDecorationConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? TextDecorations.Strikethrough : TextDecorations.None;
    }

    /// <summary>
    /// A local date on one line and its time on the next.
    /// </summary>
    public class DateTimeToStringLocalTimeTwoLineConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToLocalTime().ToString("d", culture) + Environment.NewLine + date.ToLocalTime().ToString("t", culture) : string.Empty;
        }
    }

    /// <summary>
    /// The map position of a surveyed point's world position.
    /// </summary>
    public class WorldPositionToPositionConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is LatitudeLongitudeAltitude position ? new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude) : default(Xamarin.Forms.Maps.Position);
        }
    }

    /// <summary>
    /// Equal star columns, one for each item of the bound list (or for the bound count).
    /// </summary>
    public class CustomGridColumnConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var count = value is int number ? number : (value as IEnumerable)?.Cast<object>().Count() ?? 0;
            var columns = new ColumnDefinitionCollection();
            for (var i = 0; i < count; i++)
            {
                columns.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            return columns;
        }
    }

    /// <summary>
    /// One star column for each step of a flow sequence.
    /// </summary>
    public class FlowSequenceGridDefinitionConverter : CustomGridColumnConverter
    {
    }

    /// <summary>
    /// A grid row or column shown (Auto) when true, collapsed (0) when false.
    /// </summary>
    public class BoolToGridVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? GridLength.Auto : new GridLength(0);
    }

    /// <summary>
    /// A GfEntry shows its combo box only (true), or an entry with a combo box.
    /// </summary>
    public class EntryComboBoxModeConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? UserControl.EntryMode.ComboBoxOnly : UserControl.EntryMode.EntryWithComboBox;
        }
    }

    /// <summary>
    /// The text of a resource key in the current app language.
    /// </summary>
    public class StringToAppResources : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string key ? AppResources.ResourceManager.GetString(key, AppResources.Culture) ?? key : value;
        }
    }

    /// <summary>
    /// A user by name.
    /// </summary>
    public class UserToStringConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as User)?.Name ?? string.Empty;
    }

    /// <summary>
    /// Users by name, separated by commas.
    /// </summary>
    public class ConcatUserToStringConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IEnumerable<User> users ? string.Join(", ", users.Select(user => user?.Name)) : string.Empty;
        }
    }

    /// <summary>
    /// The sync icon of a synced (true) or unsynced item.
    /// </summary>
    public class BooleanToSyncImageConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = value is bool b && b ? "SyncSuccess" : "SyncFailed";
            return Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var image) ? image : key;
        }
    }

    /// <summary>
    /// The icon of a torque measurement: done when torqued, none otherwise.
    /// </summary>
    public class NMTorqueMeasurementNameToImageConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Model.TorqueMeasurement measurement) || !measurement.IsTorqued)
            {
                return null;
            }

            return Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("Done", out var image) ? image : null;
        }
    }

    /// <summary>
    /// The name of a welding certificate's kind in the app language; its own name when the kind
    /// has none.
    /// </summary>
    public class CertificateToNameConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Certificate certificate ? CertificateConverter.CertificateTypeToString(certificate.Type, certificate.Name) : string.Empty;
        }
    }

    /// <summary>
    /// Names of welding certificates.
    /// </summary>
    public static class CertificateConverter
    {
        /// <summary>
        /// The name of the certificate's kind in the app language; the given name when the kind has none.
        /// </summary>
        public static string CertificateTypeToString(string type, string name)
        {
            var kind = string.IsNullOrEmpty(type) ? null : AppResources.ResourceManager.GetString("certificate_" + type.ToLowerInvariant(), AppResources.Culture);
            return kind ?? name;
        }
    }
}
