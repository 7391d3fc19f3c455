/*
 * Extension helpers for strings: null-tolerant emptiness tests, culture-sensitive comparisons with
 * and without case, membership tests, substring and tab-width arithmetic, joining and byte
 * conversions. MyLength and ReplaceTabs put tab stops every DefaultTabIncrement columns. Byte
 * conversions use either KOI8-R or UTF-16 with a byte order mark.
 */
namespace Ru.RenleRen.Helpers;

public static class StringHelpers
{
    public const int DefaultTabIncrement = 8;

    public static readonly System.Text.Encoding koi8r = System.Text.Encoding.GetEncoding("koi8-r");

    public static bool IsNullOrEmpty([System.Diagnostics.CodeAnalysis.NotNullWhen(false)] this string? s)
    {
        return string.IsNullOrEmpty(s);
    }

    public static bool IsNotNullOrEmpty([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] this string? s)
    {
        return !string.IsNullOrEmpty(s);
    }

    public static char ToUpper(this char ch)
    {
        return char.ToUpper(ch);
    }

    public static char ToLower(this char ch)
    {
        return char.ToLower(ch);
    }

    /// <summary>
    /// string.Compare here uses the current culture; the flag selects whether case is ignored.
    /// </summary>
    public static bool IsCSEQ(this string? s, string? d)
    {
        return string.Compare(s, d, false) == 0;
    }

    public static bool IsCSNE(this string? s, string? d)
    {
        return string.Compare(s, d, false) != 0;
    }

    public static bool IsCIEQ(this string? s, string? d)
    {
        return string.Compare(s, d, true) == 0;
    }

    public static bool IsCINE(this string? s, string? d)
    {
        return string.Compare(s, d, true) != 0;
    }

    public static bool IsPartiallyCIEQ(this string? s, string? d)
    {
        // Tests that s starts with d, ignoring case. Both must be non-null, and a d longer than s
        // gives false.
        return s!.Length >= d!.Length && IsCIEQ(s[0..d.Length], d);
    }

    public static bool In(this string? what, string?[] where)
    {
        var ret = false;
        // The increment step does the comparison, so the loop stops after the first
        // case-insensitive match; an empty array gives false.
        for (var (i, len) = (0, where.Length); !ret && i < len; ret = what.IsCIEQ(where[i]), ++i)
        {
        }

        return ret;
    }

    public static bool NotIn(this string? what, string?[] where)
    {
        return !what.In(where);
    }

    public static bool IsMatch(this string what, string[] where)
    {
        var ret = false;
        // Each element is a regular expression matched anywhere in what, ignoring case; the loop
        // stops at the first match.
        for (var (i, len) = (0, where.Length);
             !ret && i < len;
             ret = System.Text.RegularExpressions.Regex.IsMatch(what, where[i], System.Text.RegularExpressions.RegexOptions.IgnoreCase), ++i)
            ;

        return ret;
    }

    public static bool IsNotMatch(this string what, string[] where)
    {
        return !what.IsMatch(where);
    }

    /// <summary>
    /// Returns a line break only for a non-empty string, so an empty part adds no line break.
    /// </summary>
    public static string CrLf(this string? s)
    {
        return s.IsNullOrEmpty() ? string.Empty : System.Environment.NewLine;
    }

    public static string Prefixed(this string? s, string? prefix)
    {
        return s.IsNullOrEmpty() ? string.Empty : prefix + s;
    }

    public static string MySubstring(this string s, int startindex)
    {
        return s.MySubstring(startindex, s.Length);
    }

    /// <summary>
    /// A negative start counts from the end, and the length is clipped to the string. Example:
    /// "abcdef" with -2 and 5 starts at 4, clips the length to 2 and gives "ef". A start outside
    /// the string gives an empty string.
    /// </summary>
    public static string MySubstring(this string s, int startindex, int length)
    {
        var ret = string.Empty;

        if (startindex < 0)
        {
            startindex = s.Length + startindex;
        }

        if (0 <= startindex && startindex < s.Length)
        {
            if (startindex + length > s.Length)
            {
                length = s.Length - startindex;
            }

            ret = s[startindex..(startindex + length)];
        }

        return ret;
    }

    public static int MyLength(this string s)
    {
        var ret = 0;
        foreach (var ch in s)
        {
            if (ch != '\t')
            {
                ++ret;
            }
            else
            {
                // Adding 8 and then clearing the low three bits moves to the next tab stop: at
                // width 3 this gives 11 & ~7 = 8, and at width 8 it gives 16.
                ret += DefaultTabIncrement;
                ret &= ~7;
            }
        }

        return ret;
    }

    public static int NumLen(this int num)
    {
        // Zero counts as one digit and a minus sign as one character, so -42 gives 3.
        var ret = num == 0 ? 1 : 0;
        if (num < 0)
        {
            num = 0 - num;
            ++ret;
        }

        while (num > 0)
        {
            ++ret;
            num /= 10;
        }

        return ret;
    }

    public static string[] Trim(this string[] s)
    {
        // Trims in place and returns the same array.
        for (var i = 0; i < s.Length; ++i)
        {
            s[i] = s[i].Trim();
        }

        return s;
    }

    /// <summary>
    /// Null or empty parts are skipped, and the prefix is added only to a non-empty result.
    /// Example: prefix "(", delimiter ", " and parts a, null, b give "(a, b".
    /// </summary>
    public static string Join(string? prefix, string? delim, params string?[] args)
    {
        var ret = string.Empty;
        foreach (var a in args)
        {
            if (a.IsNotNullOrEmpty())
            {
                if (ret.IsNotNullOrEmpty())
                {
                    ret = string.Join(delim, ret, a);
                }
                else
                {
                    ret = a;
                }
            }
        }

        if (ret.IsNotNullOrEmpty() && prefix.IsNotNullOrEmpty())
        {
            ret = prefix + ret;
        }

        return ret;
    }

    public static string ReplaceTabs(this string s)
    {
        var ret = new System.Text.StringBuilder();

        var toks = s.Split('\t');
        var totAdded = 0;

        foreach (var token in toks)
        {
            var tokenLength = token.Length;
            // Each token is padded to its own next multiple of 8 characters, or by a full 8 spaces
            // when its length already is one; "ab" gets 6 spaces.
            var diff = tokenLength % DefaultTabIncrement;

            totAdded += tokenLength + diff;
            ret.Append(token);
            ret.Append(new string(' ', DefaultTabIncrement - diff));
        }

        // no tab follows the last token
        ret.Length -= DefaultTabIncrement - toks[^1].Length % DefaultTabIncrement;

        return ret.ToString();
    }

    public static int Count(this string s, char val)
    {
        var ret = 0;
        for (var i = 0; i < s.Length; i++)
        {
            if (s[i] == val)
            {
                ++ret;
            }
        }

        return ret;
    }

    public static string ToASCII(this Support.Interfaces.IArray<byte> b)
    {
        // Decodes all bytes of the array with KOI8-R.
        return koi8r.GetString(b.ToArray(), 0, (int)b.Length);
    }

    public static string ToASCII(Support.Interfaces.IArray<byte> b, uint from, uint count)
    {
        return koi8r.GetString(b.ToArray(), (int)from, (int)count);
    }

    public static byte[] ToUnicodeBytes(this string s)
    {
        // Encoding.Unicode is UTF-16 little-endian, and its preamble is the byte order mark,
        // placed before the text.
        var preamble = System.Text.Encoding.Unicode.GetPreamble();
        var body = System.Text.Encoding.Unicode.GetBytes(s);

        return ArrayHelpers.Concat(preamble, body);
    }

    public static byte[] ToUnicodeBytes(this System.Text.StringBuilder sb)
    {
        var preamble = System.Text.Encoding.Unicode.GetPreamble();
        var body = System.Text.Encoding.Unicode.GetBytes(sb.ToString());
        return ArrayHelpers.Concat(preamble, body);
    }

    public static string[] BytesWithBOMsToStrings(this byte[] bytes)
    {
        string[]? ret;

        using (System.IO.MemoryStream ms = new(bytes))
        {
            // StreamReader picks the encoding from a byte order mark and falls back to UTF-8.
            // Splitting on '\n' alone leaves '\r' at the end of lines that came from CRLF text.
            using (System.IO.StreamReader sr = new(ms))
            {
                ret = sr.ReadToEnd().Split('\n');
            }
        }

        return ret;
    }
}
