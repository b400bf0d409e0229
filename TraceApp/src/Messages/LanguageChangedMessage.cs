using TinyMessenger;

namespace TraceApp.Messages
{
    /// <summary>
    /// Sent when the user picks another app language.
    /// </summary>
    public class LanguageChangedMessage : TinyMessageBase
    {
        public LanguageChangedMessage(object sender) : base(sender)
        {
        }
    }
}
