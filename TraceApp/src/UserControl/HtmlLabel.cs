/*
 * Shows simple tag markup in the label's text as formatted spans. The text is split on open/close
 * tag pairs, each piece becomes a Span, and the spans replace FormattedText. Bold pairs become
 * 18-point bold text, br pairs start a new line, and other pieces show as written.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    public class HtmlLabel : Label
    {
        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {

            if (propertyName == "Text")
            {
                ProcessParcing();
            }

            base.OnPropertyChanging(propertyName);
        }

        private void ProcessParcing()
        {
            var formattedString = new FormattedString();

            foreach (var c in Formatprocessing(this.Text))
            {
                formattedString.Spans.Add(c);
            }

            this.FormattedText = formattedString;
        }
        private IEnumerable<Span> Formatprocessing(string inputText)
        {
            List<Span> allocSpans = new List<Span>();

            Regex regExObj = new Regex(@"(<\w*>[^<]*<\/\w*>)");

            if (!string.IsNullOrWhiteSpace(inputText))
            {
                // Because the pattern has a capturing group, Split keeps each matched tag pair as
                // its own element, so "a<b>x</b>c" gives "a", "<b>x</b>", "c".
                string[] textSplit = regExObj.Split(inputText);

                foreach (var item in textSplit)
                {
                    allocSpans.Add(CreateSpan(item));
                }
            }
            return allocSpans;
        }

        Span CreateSpan(string text)
        {
            // Only the opening tag is checked, so a pair with another tag name, such as <i>x</i>,
            // falls through and is shown with its tags.
            if (text.StartsWith("<b>"))
            {
                return new Span() { Text = ExtractText(text), FontAttributes = FontAttributes.Bold, FontSize = 18 };
            }
            else if (text.StartsWith("<br>"))
            {
                return new Span() { Text = System.Environment.NewLine + ExtractText(text) };
            }

            return new Span() { Text = text };
        }

        string ExtractText(string text)
        {
            Regex regExObj = new Regex(@"<\w*>([^<]*)<\/\w*>");

            var match = regExObj.Match(text);

            if (match.Success)
            {
                // Group 1 is the text between the tags; with no match the input comes back
                // unchanged.
                return match.Groups[1].Value;
            }

            return text;
        }
    }
}
