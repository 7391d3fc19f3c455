using System;
using System.Text;
using Ru.RenleRen.Support.Interfaces;

namespace Ru.RenleRen.DEC.Common.PDP11
{
    /// <summary>
    /// Преобразования RADIX-50: три символа в слове, слово = c1*050*050 + c2*050 + c3
    /// </summary>
    public static class Converters
    {
        // символ 035 не определён
        private const string Radix50Chars = " ABCDEFGHIJKLMNOPQRSTUVWXYZ$.%0123456789";

        /// <summary>
        /// Слова RADIX-50 в текст (по 3 символа на слово, пробелы не убираются)
        /// </summary>
        public static string Radix50(IArray<ushort> words)
        {
            StringBuilder sb = new StringBuilder();
            for (long i = 0; i < words.Length; i++)
            {
                AppendWord(sb, words[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// То же, но слова идут с последнего (порядок BigWordEndian)
        /// </summary>
        public static string InvertRadix50(IArray<ushort> words)
        {
            StringBuilder sb = new StringBuilder();
            for (long i = words.Length - 1; i >= 0; i--)
            {
                AppendWord(sb, words[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Все символы текста есть в RADIX-50 (регистр не важен)
        /// </summary>
        public static bool IsRadix50(string text)
        {
            foreach (char c in text)
            {
                if (Radix50Chars.IndexOf(char.ToUpperInvariant(c)) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// До трёх символов в слово RADIX-50; недостающие - пробелы
        /// </summary>
        public static ushort Rad50Encode(string text)
        {
            int value = 0;
            for (int i = 0; i < 3; i++)
            {
                int code = i < text.Length ? Radix50Chars.IndexOf(char.ToUpperInvariant(text[i])) : 0;
                if (code < 0)
                {
                    throw new ArgumentException($"'{text[i]}' is not RADIX-50", nameof(text));
                }
                value = value * 40 + code;
            }
            return (ushort)value;
        }

        private static void AppendWord(StringBuilder sb, ushort word)
        {
            int w = word;
            if (w >= 40 * 40 * 40)
            {
                sb.Append("???");
                return;
            }
            sb.Append(Radix50Chars[w / 1600]).Append(Radix50Chars[w / 40 % 40]).Append(Radix50Chars[w % 40]);
        }
    }
}
