/*
 * Registers the bindable properties of the Grid-based GfEntry input control and assigns them to
 * its static property fields. Most only carry values, but four run callbacks on change:
 * SelectedItem, Text, EntryMode and ClearButtonVisibility. CursorPosition and SelectionLength
 * reject negative values, and Keyboard replaces null with the default keyboard.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace TraceApp.UserControl;

/// <summary>
/// An entry control with customizable input modes.
/// </summary>
public partial class GfEntry : Grid
{
    /// <summary>
    /// A static constructor runs once, before the type is first used, so every property field is
    /// assigned before any instance is created or bound.
    /// </summary>
    static GfEntry()
    {
        DateFormatProperty = BindableProperty.Create("DateFormat", typeof(string), typeof(GfEntry), null, BindingMode.OneWay);

        // The callback ignores the old and new values, so SelectedItemChanged has to read the
        // current state from the instance itself.
        SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(GfEntry), null, BindingMode.TwoWay, null, (BindableObject bindable, object _, object _) =>
        {
            ((GfEntry)bindable).SelectedItemChanged();
        });

        // With a OneTime binding the source value is read only once. Any actual change, including
        // a direct set, runs ComboBoxModeCallBack, but leaving the default None fires nothing.
        EntryModeProperty = BindableProperty.Create("EntryMode", typeof(EntryMode), typeof(GfEntry), EntryMode.None, BindingMode.OneTime, null, ComboBoxModeCallBack);

        TailImageSourceProperty = BindableProperty.Create("TailImageSource", typeof(string), typeof(GfEntry), null, BindingMode.OneWay);

        ReturnTypeProperty = BindableProperty.Create("ReturnType", typeof(ReturnType), typeof(GfEntry), ReturnType.Default, BindingMode.OneWay);

        ReturnCommandProperty = BindableProperty.Create("ReturnCommand", typeof(ICommand), typeof(GfEntry), null, BindingMode.OneWay);

        ReturnCommandParameterProperty = BindableProperty.Create("ReturnCommandParameter", typeof(object), typeof(GfEntry), null, BindingMode.OneWay);

        PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(GfEntry), null, BindingMode.OneWay);

        PlaceholderColorProperty = BindableProperty.Create("PlaceholderColor", typeof(Color), typeof(GfEntry), Color.Default, BindingMode.OneWay);

        IsPasswordProperty = BindableProperty.Create("IsPassword", typeof(bool), typeof(GfEntry), false, BindingMode.OneWay);

        HintProperty = BindableProperty.Create("Hint", typeof(string), typeof(GfEntry), null, BindingMode.OneWay);

        ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(GfEntry), null, BindingMode.OneWay);

        ErrorProperty = BindableProperty.Create("Error", typeof(string), typeof(GfEntry), null, BindingMode.OneWay);

        // Both values are cast to string, and either may be null because the default is null. A
        // first set from null to "a" calls OnTextChanged(null, "a").
        TextProperty = BindableProperty.Create("Text", typeof(string), typeof(GfEntry), null, BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            ((GfEntry)bindable).OnTextChanged((string)oldValue, (string)newValue);
        });

        HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(GfEntry), null, BindingMode.OneWay);

        VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(GfEntry), null, BindingMode.OneWay);

        TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(GfEntry), Color.Default, BindingMode.OneWay);

        // Prediction is on by default, and a OneTime binding applies only its first source value.
        IsTextPredictionEnabledProperty = BindableProperty.Create("IsTextPredictionEnabled", typeof(bool), typeof(GfEntry), true, BindingMode.OneTime);

        // The validator rejects any negative value, so setting -1 fails and the position stays at
        // its last valid value, initially 0.
        CursorPositionProperty = BindableProperty.Create("CursorPosition", typeof(int), typeof(GfEntry), 0, BindingMode.OneWay, (BindableObject b, object v) => (int)v >= 0);

        SelectionLengthProperty = BindableProperty.Create("SelectionLength", typeof(int), typeof(GfEntry), 0, BindingMode.OneWay, (BindableObject b, object v) => (int)v >= 0);

        // Clear-button visibility starts at Never, and each change runs VisibilityCallBack.
        ClearButtonVisibilityProperty = BindableProperty.Create("ClearButtonVisibility", typeof(CustomClearButtonVisibility), typeof(GfEntry), CustomClearButtonVisibility.Never, BindingMode.OneWay, null, VisibilityCallBack);

        // The coerce delegate turns a null assignment into Keyboard.Default, so reading the
        // property never yields null.
        KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(GfEntry), Keyboard.Default, BindingMode.OneWay, null, null, null, (BindableObject o, object v) => (Keyboard)v ?? Keyboard.Default);

        IsSpellCheckEnabledProperty = BindableProperty.Create("IsSpellCheckEnabled", typeof(bool), typeof(GfEntry), true, BindingMode.OneWay);

        MaxLengthProperty = BindableProperty.Create("MaxLength", typeof(int), typeof(int), int.MaxValue, BindingMode.OneWay);

        IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(GfEntry), false, BindingMode.OneWay);

        TextTransformProperty = BindableProperty.Create("TextTransform", typeof(TextTransform), typeof(GfEntry), TextTransform.Default, BindingMode.OneWay);
    }
}
