/*
 * Builds an abbreviation from a string. Each Chinese character becomes the lowercase first letter
 * of its first pinyin reading from the PinYinConverter library. Letters and digits are copied, and
 * everything else is dropped.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Linq;
using System.Text;
using Microsoft.International.Converters.PinYinConverter;

namespace Evvonex.Base.Utils
{
    /// <summary>
    /// 中文字符helper
    /// </summary>
    public static class ChineseHelper
    {
        /// <summary>
        /// 获取中文字符串的首字母
        /// </summary>
        /// <param name="chineseStr">中文字符串</param>
        /// <returns>拼音缩写</returns>
        public static string GetFirstLetters(string chineseStr)
        {
            StringBuilder builder = new StringBuilder();
            string text = chineseStr.Trim();
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                try
                {
                    if (ChineseChar.IsValidChar(ch))
                    {
                        ChineseChar chineseChar = new ChineseChar(ch);
                        // Only the first listed reading is used, so a character with several
                        // readings still gets one letter; "北京 A1" gives "bjA1".
                        builder.Append(chineseChar.Pinyins[0].Substring(0, 1).ToLower());
                        continue;
                    }
                    if (char.IsLetterOrDigit(ch))
                    {
                        builder.Append(ch);
                    }
                }
                catch
                {
                    // A character that makes the converter throw is marked with '*' instead of
                    // aborting the whole string.
                    builder.Append("*");
                }
            }
            return builder.ToString();
        }
    }
}
