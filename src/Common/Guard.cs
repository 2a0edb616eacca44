/*
 * Argument and state checks that throw on failure and return silently otherwise.
 */
using System;

namespace Autodesk.RevitServer.Versioning.Client
{
    internal class Guard
    {
        public static void IsNull(object value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        public static void IsNullOrWhiteSpace(string value, string argumentName)
        {
            Guard.IsNull(value, argumentName);
            if (string.IsNullOrWhiteSpace(value))
            {
                // Reached for empty or whitespace-only strings; null was already rejected above
                // with ArgumentNullException.
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        /// Throws when value is true, not when it is false; argumentName becomes the exception
        /// message, as in the factory's "Already configured." check.
        /// </summary>
        public static void IsTrue(bool value, string argumentName)
        {
            if (value)
            {
                throw new InvalidOperationException(argumentName);
            }
        }
    }
}
