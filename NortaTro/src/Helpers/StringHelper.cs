using System.Text.RegularExpressions;

namespace NortaTro.Helpers
{
    /// <summary>
    /// Text clean-up for comparisons and file names.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// The text without its HTML tags.
        /// </summary>
        public static string StripHTML(string html)
        {
            return Regex.Replace(html, "<.*?>", string.Empty);
        }

        /// <summary>
        /// Keeps letters, digits, '.', '_' and '-', so the name can go into an upload.
        /// </summary>
        public static string RemoveSpecialCharacters(string text)
        {
            return Regex.Replace(text, @"[^\w.\-]", string.Empty);
        }
    }
}
