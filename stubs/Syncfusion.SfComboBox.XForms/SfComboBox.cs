// Stand-in for Syncfusion.SfComboBox.XForms (paid, not served here): the SfComboBox properties
// TraceApp's style sets, its drop-down button settings and selection event arguments.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class DropDownButtonSettings
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public View View { get; set; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty IsEditableModeProperty =
            BindableProperty.Create(nameof(IsEditableMode), typeof(bool), typeof(SfComboBox), false);

        public static readonly BindableProperty ItemPaddingProperty =
            BindableProperty.Create(nameof(ItemPadding), typeof(Thickness), typeof(SfComboBox), default(Thickness));

        public static readonly BindableProperty WatermarkColorProperty =
            BindableProperty.Create(nameof(WatermarkColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty ClearButtonColorProperty =
            BindableProperty.Create(nameof(ClearButtonColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty DropDownButtonSettingsProperty =
            BindableProperty.Create(nameof(DropDownButtonSettings), typeof(DropDownButtonSettings), typeof(SfComboBox), null);

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public bool IsEditableMode
        {
            get => (bool)GetValue(IsEditableModeProperty);
            set => SetValue(IsEditableModeProperty, value);
        }

        public Thickness ItemPadding
        {
            get => (Thickness)GetValue(ItemPaddingProperty);
            set => SetValue(ItemPaddingProperty, value);
        }

        public Color WatermarkColor
        {
            get => (Color)GetValue(WatermarkColorProperty);
            set => SetValue(WatermarkColorProperty, value);
        }

        public Color ClearButtonColor
        {
            get => (Color)GetValue(ClearButtonColorProperty);
            set => SetValue(ClearButtonColorProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public DropDownButtonSettings DropDownButtonSettings
        {
            get => (DropDownButtonSettings)GetValue(DropDownButtonSettingsProperty);
            set => SetValue(DropDownButtonSettingsProperty, value);
        }

        /// <summary>The user picks an item: SelectionChanged is raised with it.</summary>
        public void Select(object value)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(value));
        }
    }
}
