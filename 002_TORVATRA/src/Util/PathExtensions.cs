/*
 * Checks, ignoring case, whether a file name or URI ends with any of the given extensions; an
 * empty list gives false.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace TORVATRA.Util
{
    public static class PathExtensions
    {
        /// <summary>
        /// 指定された拡張子かを確認する
        /// </summary>
        /// <param name="filename">検査ファイル名</param>
        /// <param name="extensions">拡張子の複数指定</param>
        public static bool HasExtension(this string filename, params string[] extensions)
        {
            return extensions.Any(@extension => filename.EndsWith(@extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 指定された拡張子かを確認する
        /// </summary>
        /// <param name="uri">検査ファイルのURI</param>
        /// <param name="extensions">拡張子の複数指定</param>
        public static bool HasExtension(this Uri uri, params string[] extensions)
        {
            // Everything from the first "?" is dropped, so "a/b.xap?v=2" is tested as "a/b.xap".
            return HasExtension(Regex.Replace(uri.OriginalString, @"\?.*$", ""), extensions);
        }
    }
}
