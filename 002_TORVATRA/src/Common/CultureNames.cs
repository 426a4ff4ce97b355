/*
 * Holds culture names as string constants, so callers select a culture through a named field
 * instead of a literal.
 */
namespace TORVATRA.Common
{
    public static class CultureNames
    {
        public const string NEUTRAL = "";
        public const string ENGLISH = "en";
        public const string ENGLISH_UNITED_STATES = "en-US";
        public const string JAPANESE = "ja-JP";
        public const string JAPANESE_JAPAN = "ja-JP";
    }
}
