/*
 * Splits a raw command-line string into an argument array using backslash and double-quote rules:
 * quotes group spaces and tabs into one argument and are dropped, and backslashes are literal
 * except directly before a quote. When hasProgramName is set, the first segment is kept verbatim,
 * quotes included, up to the first unquoted space or tab.
 */
using System.Text;

namespace Ru.RenleRen.Support.CLI
{
    public static class CommandLineSegments
    {
        public static string[] SegmentCommandLine(this string cmdLine, bool hasProgramName=false)
        {
            // Not supporting the strange *EXE path alternative first symbol with weird characters.

            List<string> args = new();

            int idx=0;
            bool insideQuote= false;

            char ch;

            // Skip past program name (first segment)
            if (hasProgramName && (cmdLine.Length > 0))
            {
                // Scans the program name and toggles quote state so quoted spaces stay inside it;
                // the loop exits one past the separator, which the step below steps back over.
                do
                {
                    ch = cmdLine[idx++];
                    if (ch == '\"')
                    {
                        insideQuote = !insideQuote;
                    }
                }
                while ((idx < cmdLine.Length) && (insideQuote || (ch != '\t' && ch != ' ')));
                if (!insideQuote && (ch == '\t' || ch == ' '))
                {
                    idx--;
                }

                args.Add(cmdLine.Substring(0, idx));
                insideQuote = false;
            }

            // Skip whitespace (space or tab)
            while (idx < cmdLine.Length && (((ch = cmdLine[idx]) == '\t') || (ch == ' ')))
            {
                ++idx;
            }

            while (idx != cmdLine.Length)
            {
                StringBuilder sb = new();

                for (; idx < cmdLine.Length; idx++)
                {
                    bool copyChar = true;

                    // Count number of backslashes
                    int backslashCount = 0;
                    while (idx < cmdLine.Length && cmdLine[idx] == '\\')
                    {
                        ++idx;
                        ++backslashCount;
                    }

                    // 2n backslashes before a quote give n backslashes, and the quote toggles
                    // quoting without being copied; 2n+1 give n backslashes and a literal quote.
                    // Example: three backslashes then a quote give one backslash and a quote.
                    if (idx < cmdLine.Length && cmdLine[idx] == '"')
                    {
                        if (backslashCount % 2 == 0)
                        {
                            // Inside quotes, two quotes in a row give one literal quote, so "x""y"
                            // becomes x"y.
                            if (insideQuote && idx + 1 < cmdLine.Length && cmdLine[idx + 1] == '"')
                            {
                                idx++;
                            }
                            else
                            {
                                copyChar = false;
                                insideQuote = !insideQuote;
                            }
                        }
                        backslashCount /= 2;
                    }
                    while (backslashCount-- > 0)
                    {
                        sb.Append('\\');
                    }
                    // An unquoted space or tab, or the end of input, closes the argument;
                    // backslashes counted just before it have already been appended.
                    if (idx == cmdLine.Length || !insideQuote && (cmdLine[idx] == '\t' || cmdLine[idx] == ' '))
                    {
                        break;
                    }
                    if (copyChar)
                    {
                        sb.Append(cmdLine[idx]);
                    }
                }

                args.Add(sb.ToString());

                while (idx < cmdLine.Length && (((ch = cmdLine[idx]) == '\t') || (ch == ' ')))
                {
                    ++idx;
                }
            }

            // Empty or whitespace-only input gives an empty array, or only the program name.
            return args.ToArray();
        }



    }
}
