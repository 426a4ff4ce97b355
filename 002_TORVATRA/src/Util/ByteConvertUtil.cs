/*
 * Converts between byte arrays and strings at one byte per character, mapping values 0–255 to the
 * characters with the same code and back, with no text encoding.
 */
using System;

namespace TORVATRA.Util
{
    public class ByteConvertUtil
    {
        // エラータイプ
        private static Error.ErrorCodesAndType _errorType = new Error.ErrorCodesAndType(
            Error.MajorCode.Execute,
            Error.MinorCode.Common,
            Error.ProcessType.ByteConvertUtil);


        public static String ConvertByteToString(byte[] target, long position = 0, long length = -1)
        {
            if ((target == null) || (target.Length == 0))
            {
                // Null or empty input returns "" before the position check runs.
                return "";
            }
            if (position < 0) {
                throw new Error.ArgumentAssert("position", 0, _errorType, TORVATRA.Error.CommonType.ArgumentRange);
            }

            string value = "";

            // A length of -1 reads to the end; any other length becomes an end index that the loop
            // clamps to the array. For 5 bytes, position 1 and length 2, bytes 1 and 2 are read.
            length = (length >= 0) ? position + length : target.Length;

            for (long startIdx=position; (startIdx<length && startIdx < target.Length); ++startIdx)
            {
                value = value + (char)target[startIdx];
            }

            return value;
        }

        /// <summary>
        /// 文字列をbyte配列に変換する
        /// </summary>
        /// <param name="target">対象の文字列</param>
        public static byte[] ConvertStringToByte(String target)
        {
            if (target == null) {
                throw new Error.ArgumentNullAssert("target", 1, _errorType);
            }
            if (string.IsNullOrWhiteSpace(target)) {
                throw new Error.ArgumentEmptyAssert("target", 1, _errorType);
            }

            char[] arrayValue = target.ToCharArray();
            byte[] output     = new byte[arrayValue.Length];
            for (int i=0; i<arrayValue.Length; i++) 
            {
                // In an unchecked context, a character above 255 keeps only its low 8 bits.
                output[i] = (byte)arrayValue[i];
            }
            return output;
        }
    }
}
