using System.Text;

namespace TraceApp.Extensions
{
    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// "ReferencePoint" gives "Reference Point": a space before each capital that follows a
        /// lower-case letter.
        /// </summary>
        public static string ChangeCamelCaseToHumanReadable(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var builder = new StringBuilder(text.Length + 8);
            for (var i = 0; i < text.Length; i++)
            {
                if (i > 0 && char.IsUpper(text[i]) && char.IsLower(text[i - 1]))
                {
                    builder.Append(' ');
                }

                builder.Append(text[i]);
            }

            return builder.ToString();
        }
    }
}
