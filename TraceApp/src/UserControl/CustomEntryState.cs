/*
 * Enums for a custom entry control: its visual state, input mode, clear-button visibility, and
 * image events that show or hide UI.
 */
namespace TraceApp.UserControl
{
    public enum EntryState
    {
        Normal,
        Focused,
        Disabled,
        Error
    }
    public enum EntryMode
    {
        None,
        EntryWithComboBox,
        ComboBoxOnly,
        DatePicker
    }
    public enum CustomClearButtonVisibility
    {
        Never,
        Always
    }
    public enum ImageEvent
    {
        ShowUi,
        HideUi
    }
}
