/*
 * True when the string contains any of the given characters; for example, "a/b" with '/' gives
 * true.
 */
using System;

namespace Helpers.Classes
{
    public static class StringExtensions
    {
        public static bool Contains(this string obj, char[] chars)
        {
            return obj.IndexOfAny(chars) >= 0;
        }
    }
}
