// Stand-in for Autodesk.Bcg.Http (Autodesk's HTTP library, not served here): only the members this client calls.
using System;
using System.Linq;

namespace Autodesk.Bcg.Http
{
    /// <summary>
    /// Helpers for the characters of HTTP tokens (RFC 2616).
    /// </summary>
    public static class HttpCharacters
    {
        private const string Separators = "()<>@,;:\\\"/[]?={} \t";

        /// <summary>
        /// Replaces each space in <paramref name="value"/> with <paramref name="replacement"/>.
        /// </summary>
        /// <exception cref="ArgumentException">Any other character is not legal in an HTTP token.</exception>
        public static string ReplaceInvalidTokens(string value, char replacement)
        {
            var replaced = value.Replace(' ', replacement);
            if (replaced.Any(c => c <= 31 || c >= 127 || Separators.IndexOf(c) >= 0))
            {
                throw new ArgumentException(string.Concat("'", value, "' holds characters that are not legal in an HTTP token."), nameof(value));
            }

            return replaced;
        }
    }
}
