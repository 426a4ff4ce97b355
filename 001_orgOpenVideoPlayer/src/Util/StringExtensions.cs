using System;

namespace org.OpenVideoPlayer.Util
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text between the first start tag and the end tag after it, or "" when either is
        /// missing.
        /// </summary>
        public static string Section(this string text, string start, string end)
        {
            int from = text.IndexOf(start, StringComparison.Ordinal);
            if (from < 0)
            {
                return "";
            }
            from += start.Length;
            int to = text.IndexOf(end, from, StringComparison.Ordinal);
            return (to < 0) ? "" : text.Substring(from, to - from);
        }

        /// <summary>
        /// The text as a number, or defaultValue when it is not one.
        /// </summary>
        public static long StringToLong(this string text, long defaultValue)
        {
            long value;
            return long.TryParse(text, out value) ? value : defaultValue;
        }
    }
}
