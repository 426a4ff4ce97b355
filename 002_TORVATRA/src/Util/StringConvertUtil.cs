/*
 * Holds settable static string-to-string delegates for hashing and URL encoding; each one is null
 * until assigned.
 */
using System;

namespace TORVATRA.Util
{
    public class StringConvertUtil
    {
        public static Func<string, string> MakeHash { get; set; }

        public static Func<string, string> UrlEncode { get; set; }

        public static Func<string, string> UrlDecode { get; set; }
    }
}
