/*
 * Stand-in for Microsoft.International.Converters.PinYinConverter, which no registry here serves.
 * It holds only the members that ChineseHelper.cs calls, and hands the pinyin on to ICU's
 * "Han-Latin" transliterator (icu.net over the system's libicu).
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Icu;

namespace Microsoft.International.Converters.PinYinConverter
{
    public class ChineseChar
    {
        private static readonly object s_lock = new object();
        private static Transliterator s_hanLatin;

        public ChineseChar(char ch)
        {
            Pinyins = new ReadOnlyCollection<string>(new[] { ToPinyin(ch) });
        }

        /// <summary>
        /// The pinyin of the character in capitals without tone marks: 中 gives "ZHONG".
        /// </summary>
        public ReadOnlyCollection<string> Pinyins { get; }

        /// <summary>
        /// A character is valid when ICU turns it into Latin letters.
        /// </summary>
        public static bool IsValidChar(char ch)
        {
            return ToPinyin(ch) != null;
        }

        private static string ToPinyin(char ch)
        {
            string latin;
            lock (s_lock)
            {
                if (s_hanLatin == null)
                {
                    Wrapper.Init();
                    s_hanLatin = Transliterator.CreateInstance("Han-Latin");
                }
                latin = s_hanLatin.Transliterate(ch.ToString(), 16);
            }
            var letters = latin.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                .ToArray();
            if (latin == ch.ToString() || letters.Length == 0 || !letters.All(c => c < 128 && char.IsLetter(c)))
            {
                return null;
            }
            return new string(letters).ToUpperInvariant();
        }
    }
}
