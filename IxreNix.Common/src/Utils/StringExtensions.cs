using System.Linq;
using System.Text.RegularExpressions;

namespace IxreNix.Common.Utils
{
    /// <summary>
    /// String helpers shared by the server and its loggers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Quote, backslash, statement separator or comment marker: what lets a value leave the
        /// quoted literal it is put into, or end the statement around it.
        /// </summary>
        private static readonly Regex SqlInjectionPattern = new Regex(@"['\\;]|--|/\*|\*/", RegexOptions.Compiled);

        /// <summary>
        /// Returns the text with every whitespace character removed.
        /// </summary>
        public static string RemoveWhitespace(this string value)
        {
            return string.Concat(value.Where(c => !char.IsWhiteSpace(c)));
        }

        /// <summary>
        /// True when the value could change the SQL statement it is concatenated into; null or
        /// empty values are not flagged.
        /// </summary>
        public static bool IsSQLInjection(this string value)
        {
            return !string.IsNullOrEmpty(value) && SqlInjectionPattern.IsMatch(value);
        }
    }
}
