/*
 * Parses command-line tokens against option and argument sets named by two enums, and prints
 * wrapped help text for them. Callers register each option with DefineOption, call GetFirst with
 * the tokens and then GetNext until it returns EOF; after each OK result, CurrentOption and the
 * GetArg family read that option's values by argument enum. GetNext and the GetArg methods share
 * the current option, its collected values and the token cursor, and each error status comes with
 * CurrErrorText set. The help methods build text in one line buffer that OutputAppend wraps at a
 * given width.
 */
using System.IO;
using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.Support.CLI
{
    /// <summary>
    /// A class for getting options from the command line.
    /// </summary>
    public class Options<TOption, TArgument>
        where TOption : Enum
        where TArgument : Enum
    {
        // =============================================
        // Options class private parts 
        // =============================================
        // Option descriptor element
        private class OptionDescription<TOptionDescription> where TOptionDescription : Enum
        {
            public TOptionDescription Option;                    // Optionname
            /// <summary>
            /// Lets GetOptionSyntax read the owner's longest name and synonym lengths for column
            /// padding.
            /// </summary>
            public Options<TOptionDescription, TArgument> Parent;// back pointer
            /// <summary>
            /// Fixed arguments take the first positions in the value list and optional ones follow,
            /// in array order; null means none.
            /// </summary>
            public TArgument[]? FixArgs;                         // Obligatory Option argument names 
            public TArgument[]? VarArgs;                         // Optional Option argument names
            /// <summary>
            /// GetFirst injects this as a single token after -name, so a default containing spaces
            /// still arrives as one argument value.
            /// </summary>
            public string? DefaultArgs;
            public string? Info;                                 // Help string
            public string? ExampleSimpleCLineArgs;               // Command line example
            public string? ExampleSimpleInfo;                    // Example explanation
            public string? ExampleComplexCLineArgs;              // Command line option args for complex example
            public string? ExampleComplexInfo;                   // Explanation of complex example
            public string? SyntaxHelp;
            /// <summary>
            /// Number of values the option must receive; null FixArgs counts as zero.
            /// </summary>
            public int FixArgCount
            {
                get
                {
                    if (GenericHelpers.IsNotNull(this.FixArgs))
                    {
                        return this.FixArgs.Length;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            /// <summary>
            /// Upper bound on values: fixed plus optional, e.g. FixArgs [A, B] and VarArgs [C] give
            /// 3.
            /// </summary>
            public int MaxArgCount
            {
                get 
                {
                    return 
                        (GenericHelpers.IsNotNull(this.FixArgs) ? this.FixArgs.Length : 0) + 
                        (GenericHelpers.IsNotNull(this.VarArgs) ? this.VarArgs.Length : 0);
                }
            }
        }


        // Local Data
        private List<OptionDescription<TOption>> optionDescriptors = new();              // Array of option descriptions
        /// <summary>
        /// Descriptor for tokens that follow no option; it stays null unless an option with no
        /// command name and no synonyms is defined, and while null such tokens are reported as
        /// IllegalArgument.
        /// </summary>
        private OptionDescription<TOption>? nonOptionDescriptor;
        /// <summary>
        /// Set by GetNext; read by CurrentOption, the GetArg methods, HelpOption and the error
        /// texts.
        /// </summary>
        private OptionDescription<TOption>? currOption;                                  // Last selected Option
        /// <summary>
        /// Tokens consumed for the current option in command-line order, indexed by the positions
        /// OptionArgIdx computes.
        /// </summary>
        private List<string> currOptionArgumentValues = new();                           // Argument values for the option
        private int maxOptionNameLen;                                                    // Longest commandname for help output
        private int maxSynonymsLen;                                                      // Longest synonyms for help output
        /// <summary>
        /// Token quoted in error messages; after value collection it is the last value consumed.
        /// </summary>
        private string? curToken;                                                        // This CMDLINE Argument
        /// <summary>
        /// Default tokens from GetFirst come first, then the caller's tokens; HelpCommandline
        /// prints this list.
        /// </summary>
        private List<string> argV = new();                                               // Commandrow
        private int CurCLineArgumentIdx;                                                 // Nex CMDLINE argument index
        /// <summary>
        /// Help reports this setting in its closing line.
        /// </summary>
        public bool IsCaseIgnored;                                                       // Ignore case in ...Get...String-parameter
        /// <summary>
        /// Written by ParseError and ArgError and not cleared on success, so it is meaningful only
        /// after a non-OK status.
        /// </summary>
        public string CurrErrorText = string.Empty;

        // -----------------------------------------
        // Constructor
        // -----------------------------------------
        public Options(bool pIgnoreCase)
        {
            // Only stores the flag; options must be registered with DefineOption before GetFirst.
            this.IsCaseIgnored = pIgnoreCase;
            this.nonOptionDescriptor = null;
            this.optionDescriptors.Clear();
            this.currOptionArgumentValues.Clear();
        }

        // -----------------------------------------
        // Define an option set
        // -----------------------------------------
        public void DefineOption
        (
            TOption Option,                 // Enum value of the option
            TArgument[]? FixArgs,                // Definition of obliagtory Option arguments
            TArgument[]? OptionalArgs,           // Optional Option arguments      
            string DefaultArgs,            // Default option argument values
            string Info,                   // Help String
            string ExampleSimpleCLineArgs, // Example Arguments for simple help
            string ExampleSimpleInfo,      // Explanation of example
            string ExampleComplexCLineArgs,// Example Arguments for extensive help
            string ExampleComplexInfo      // Explanation
        )
        {
            // Define set element
            OptionDescription<TOption> optionDescriptor = new();
            // An option with an empty command name and no synonyms stands for plain positional
            // tokens; defining another such option replaces the earlier one.
            if ((StringHelpers.IsNullOrEmpty(Option.GetCommandName())) && 
                    (Option.GetSynonyms().Length == 0))
            {
                this.nonOptionDescriptor = optionDescriptor;
            }
            else
            {
                // Add to set
                this.optionDescriptors.Add(optionDescriptor);
            }

            optionDescriptor.Option = Option;
            optionDescriptor.Parent = this;
            optionDescriptor.DefaultArgs = DefaultArgs;
            optionDescriptor.Info = Info;
            optionDescriptor.ExampleSimpleCLineArgs = ExampleSimpleCLineArgs;
            optionDescriptor.ExampleSimpleInfo = ExampleSimpleInfo;
            optionDescriptor.ExampleComplexCLineArgs = ExampleComplexCLineArgs;
            optionDescriptor.ExampleComplexInfo = ExampleComplexInfo;
            optionDescriptor.FixArgs = null;
            optionDescriptor.VarArgs = null;

            // Create vectors containing the argument names
            optionDescriptor.FixArgs = FixArgs;
            optionDescriptor.VarArgs = OptionalArgs;

            // Find the longest optionNam+synonyms for help
            this.maxOptionNameLen = 0;
            this.maxSynonymsLen = 0;

            // Recomputed over every registered option on each call, so Help padding reflects all
            // options defined so far; the non-option descriptor is not in the list and never
            // widens the columns.
            for (int i = 0; i < this.optionDescriptors.Count; i++)
            {
                var oDesc = this.optionDescriptors[i];
                var optNam = oDesc.Option.GetCommandName();
                if (StringHelpers.IsNotNullOrEmpty(optNam) && (optNam.Length > this.maxOptionNameLen))
                {
                    this.maxOptionNameLen = optNam.Length;
                }

                var synNam = oDesc.Option.GetCombinedSynonyms();
                if (StringHelpers.IsNotNullOrEmpty(synNam) && (synNam.Length > this.maxSynonymsLen))
                {
                    this.maxSynonymsLen = synNam.Length;
                }
            }
        }

        // -----------------------------------------
        // Print help for all options
        // -----------------------------------------
        public void Help(TextWriter stream, uint linelen, string programName)
        {
            // The usage line starts as programName plus one space; continuation lines are indented
            // two columns past the name, e.g. prog gives indent 6.
            uint indent = (uint)programName.Length + 2;
            string line = programName + new string(' ', (int)(indent - programName.Length-1));

            for (int i = 0; i < this.optionDescriptors.Count; i++)
            {
                string oDesc = GetOptionSyntax(this.optionDescriptors[i], false);
                line += " ";
                // Each option adds its compact form, -name or -synonyms plus argument
                // placeholders, wrapping at linelen.
                OutputAppend(stream, ref line, oDesc, false, linelen, indent);
            }

            // From here on the indent is the detail column: longest name plus longest synonyms
            // plus 8, e.g. 5 and 3 give 16.
            indent = (uint)this.maxOptionNameLen + (uint)this.maxSynonymsLen + 8;

            if (GenericHelpers.IsNotNull(this.nonOptionDescriptor))
            {
                var oDesc = GetOptionSyntax(this.nonOptionDescriptor, false);
                line += " ";
                OutputAppend(stream, ref line, oDesc, false, linelen, indent);
            }

            // Flushes the rest of the usage line, which OutputAppend has only buffered.
            stream.WriteLine(line);
            stream.WriteLine();


            stream.WriteLine("Command line options:");
            if (GenericHelpers.IsNotNull(this.nonOptionDescriptor))
            {
                // The non-option block comes first, then options in definition order.
                HelpOptionIntern(this.nonOptionDescriptor, stream, linelen, indent);
            }
            for (int i = 0; i < this.optionDescriptors.Count; i++) 
            {
                HelpOptionIntern(this.optionDescriptors[i], stream, linelen, indent);
            }

            stream.WriteLine();
            if (this.IsCaseIgnored)
            {
                stream.WriteLine("Option names are case insensitive.");
            }
            else
            {
                stream.WriteLine("Option names are case sensitive.");
            }
        }

        public void HelpOption(TextWriter stream, uint linelen, uint indent)
        {
            // Prints the detail block of the option GetNext last selected; prints nothing when no
            // option is current, e.g. after IllegalOption.
            OptionDescription<TOption>? oDesc = this.currOption;
            if (GenericHelpers.IsNotNull(oDesc))
            {
                HelpOptionIntern(oDesc, stream, linelen, indent);
            }
        }


        public void HelpCommandline(TextWriter stream, uint linelen, uint indent)
        {
            // Echoes the parsed token list, each token in double quotes, including the default
            // tokens injected by GetFirst.
            string line = string.Empty;

            for (int i = 0; i < this.argV.Count; i++)
            {
                string s;
                if (i == 0)
                {
                    s = '"' + this.argV[i] + '"';
                }
                else 
                {
                    s = " \"" + this.argV[i] + '"';
                }

                OutputAppend(stream, ref line, s, false, linelen, indent);
            }

            stream.WriteLine(line);
        }

        //--------------------------------------------------------------
        #region Private functions
        //--------------------------------------------------------------

        private static string? GetDashedOptionName(string cLineArg)
        {
            // Returns the token without its prefix: --name and -name give name, and /name does too
            // on Windows; any other token gives null, which callers read as a value. A bare - or
            // -- yields an empty string.
            string? optNam = null;

            if (StringHelpers.IsNotNullOrEmpty(cLineArg))
            {
                // Double dash
                if (StringHelpers.IsCIEQ(StringHelpers.MySubstring(cLineArg, 0, 2), "--"))
                {
                    // cut double dashes
                    optNam = StringHelpers.MySubstring(cLineArg, 2);
                }
                else if
                (
                    StringHelpers.IsCIEQ(StringHelpers.MySubstring(cLineArg, 0, 1), "-") ||
                    (StringHelpers.IsCIEQ(StringHelpers.MySubstring(cLineArg, 0, 1), "/") && OperatingSystem.IsWindows()) // elsewhere '/' starts an absolute path
                )
                {
                    // cut single dash
                    optNam = StringHelpers.MySubstring(cLineArg, 1);
                }
            }

            return optNam;
        }

        
        /// <summary>
        /// Fills CurrErrorText for parse-level failures and returns the same status so callers can
        /// return it directly.
        /// </summary>
        private OptionsStatus ParseError(OptionsStatus error)
        {
            switch (error)
            {
                case OptionsStatus.IllegalArgument:
                    this.CurrErrorText = $"Argument \"{this.curToken}\" with no option and nonoption not defined";
                    break;
                case OptionsStatus.IllegalOption:
                    this.CurrErrorText = $"Undefined option at \"{this.curToken}\"";
                    break;
                case OptionsStatus.TooFewArguments:
                    // The comparison with nonOptionDescriptor words the message for positional
                    // tokens rather than a named option.
                    if (this.currOption == this.nonOptionDescriptor)
                    {
                        this.CurrErrorText = $"Less than {this.currOption.FixArgCount} non-option arguments at \"{this.curToken}\"";
                    }
                    else
                    {
                        this.CurrErrorText = $"Less than {this.currOption.FixArgCount} arguments for option \"{this.currOption.Option.GetCommandName()}\" at \"{this.curToken}\"";
                    }
                    break;
                case OptionsStatus.TooManyArguments:
                    if (this.currOption == this.nonOptionDescriptor)
                    {
                        this.CurrErrorText = $"More than {this.currOption.MaxArgCount} non-option arguments at \"{this.curToken}\"";
                    }
                    else
                    {
                        this.CurrErrorText = $"More than {this.currOption.MaxArgCount} arguments for option \"{this.currOption.Option.GetCommandName()}\" at \"{this.curToken}\"";
                    }
                    break;
                default: break;
            }

            return error;
        }


        /// <summary>
        /// Same pattern for failures tied to one argument of an option; argVal is the offending
        /// text and may be null.
        /// </summary>
        private OptionsStatus ArgError(OptionDescription<TOption> oDesc, OptionsStatus error, TArgument argument, string? argVal)
        {
            string argNam = argument.GetArgumentName();

            switch (error)
            {
                case OptionsStatus.IllegalArgument:
                    CurrErrorText = $"Option \"{oDesc.Option.GetCommandName()}\" has no argument \"{argNam}\"";
                    break;
                case OptionsStatus.ArgumentNotSet:
                    CurrErrorText = $"Optional argument \"{argNam}\" for option \"{oDesc.Option.GetCommandName()}\" not set";
                    break;
                case OptionsStatus.ArgumentFormatInt:
                    CurrErrorText = $"Argument \"{argNam}\" of option \"{oDesc.Option.GetCommandName()}\" has value \"{argVal}\", which is no integer";
                    break;
                case OptionsStatus.ArgumentFormatOct:
                    CurrErrorText = $"Argument \"{argNam}\" of option \"{oDesc.Option.GetCommandName()}\" has value \"{argVal}\", which is no oct integer";
                    break;
                case OptionsStatus.ArgumentFormatHex:
                    CurrErrorText = $"Argument \"{argNam}\" of option \"{oDesc.Option.GetCommandName()}\" has value \"{argVal}\", which is no hex integer";
                    break;
                case OptionsStatus.ArgumentFormatBool:
                    CurrErrorText = $"Argument \"{argNam}\" of option \"{oDesc.Option.GetCommandName()}\" has value \"{argVal}\", which is neither true nor false";
                    break;
                default: break;
            }
            
            return error;
        }


        /// <summary>
        /// Maps an argument enum to its slot in the value list: fixed arguments first, then
        /// optional ones. Example: FixArgs [A, B] and VarArgs [C] put C at 2. An unknown argument
        /// gives -1 with ArgumentNotSet text, which GetArg then replaces.
        /// </summary>
        private (OptionsStatus, int) OptionArgIdx(OptionDescription<TOption> oDesc, TArgument argument)
        {
            for (int i = 0; i < oDesc.FixArgCount; i++)
            {
                if (argument.Equals(oDesc.FixArgs[i]))
                {
                    return (OptionsStatus.OK, i);
                }
            }

            // Optional slots are numbered after the fixed ones, so the VarArgs index is shifted
            // back by FixArgCount.
            for (int i = oDesc.FixArgCount; i < oDesc.MaxArgCount; i++)
            {
                if (argument.Equals(oDesc.VarArgs[i - oDesc.FixArgCount]))
                {
                    return (OptionsStatus.OK, i);
                }
            }

            return (ArgError(oDesc, OptionsStatus.ArgumentNotSet, argument, null), -1);
        }


        /// <summary>
        /// isBoth false gives the compact usage form; true gives the detail form with synonyms in
        /// parentheses, padded to a shared column.
        /// </summary>
        private static string GetOptionSyntax(OptionDescription<TOption> oDesc, bool isBoth)
        {
            string line = string.Empty;
            var cmdNm = oDesc.Option.GetCommandName();
            var synNm = oDesc.Option.GetCombinedSynonyms();

            if (!isBoth)
            {
                // The command name wins; synonyms appear here only when there is no command name.
                if (StringHelpers.IsNotNullOrEmpty(cmdNm))
                {
                    line = "-" + cmdNm;
                }
                else if (StringHelpers.IsNotNullOrEmpty(synNm))
                {
                    line = "-" + synNm;
                }
                else
                { 
                    line = string.Empty;
                }
            }
            else
            {
                if (StringHelpers.IsNotNullOrEmpty(cmdNm))
                {
                    line = "-" + cmdNm;
                }
                // In the detail form synonyms show only next to a command name, so a synonym-only
                // option gets an empty name column.
                if (StringHelpers.IsNotNullOrEmpty(synNm) && StringHelpers.IsNotNullOrEmpty(cmdNm))
                {
                    line = line + " (" + synNm + ")";
                }

                // Pads the name column to longest name plus longest synonyms plus 2 so
                // placeholders line up; -out (o) is 8 characters, and with maxOptionNameLen 5 and
                // maxSynonymsLen 3 it gets 2 spaces to reach 10.
                if (line.Length < (oDesc.Parent.maxOptionNameLen + oDesc.Parent.maxSynonymsLen + 2))
                {
                    line += new string(' ', oDesc.Parent.maxOptionNameLen + oDesc.Parent.maxSynonymsLen + 2 - line.Length);
                }
            }

            if (GenericHelpers.IsNotNull(oDesc.FixArgs))
            {
                for (uint i = 0; i < oDesc.FixArgs.Length; i++)
                {
                    // Placeholders use the enum value's ToString through string concatenation, not
                    // GetArgumentName.
                    line += " <" + oDesc.FixArgs[i] + ">";
                }
            }

            if (GenericHelpers.IsNotNull(oDesc.VarArgs))
            {
                if (oDesc.VarArgs.Length > 0)
                {
                    // Optional placeholders share one bracket pair, e.g. -out <File> [ <Mode>].
                    line += " [";
                }
                for (uint i = 0; i < oDesc.VarArgs.Length; i++)
                {
                    line += " <" + oDesc.VarArgs[i] + ">";
                }
                if (oDesc.VarArgs.Length > 0)
                {
                    line += "]";
                }
            }

            return line;
        }


        private static void HelpOptionIntern(OptionDescription<TOption> oDesc, TextWriter stream, uint lineLen, uint indent)
        {
            // Writes one option's detail block: the syntax line, then info, default and the two
            // examples on indented lines. The forced break after the syntax flushes it and leaves
            // an indented buffer for the rest, and the final WriteLine flushes whatever is still
            // buffered.
            string line = string.Empty;

            var s = GetOptionSyntax(oDesc, true);
            OutputAppend(stream, ref line, s, false, lineLen, indent);
            OutputAppend(stream, ref line, string.Empty, true, lineLen, indent);

            // Print help string
            if (StringHelpers.IsNotNullOrEmpty(oDesc.Info))
            {
                PrintMultiLineString(stream, ref line, oDesc.Info, lineLen, indent);
            }

            string dargs;
            // Print default 
            if (StringHelpers.IsNotNullOrEmpty(oDesc.DefaultArgs))
            {
                // The default stays on the current line when it fits.
                dargs = " Default: \"" + oDesc.DefaultArgs + '\"';
                OutputAppend(stream, ref line, dargs, false, lineLen, indent);
            }

            // Print example1 
            if (StringHelpers.IsNotNullOrEmpty(oDesc.ExampleSimpleCLineArgs))
            {
                OutputAppend(stream, ref line, "Simple example:  ", true, lineLen, indent);

                var synNam = oDesc.Option.GetCombinedSynonyms();

                // The simple example is prefixed with the synonyms form, while the complex example
                // below uses the command name.
                if (StringHelpers.IsNotNullOrEmpty(synNam))
                {
                    OutputAppend(stream, ref line, "-", false, lineLen, indent);
                    OutputAppend(stream, ref line, synNam, false, lineLen, indent);
                    OutputAppend(stream, ref line, " ", false, lineLen, indent);
                }
                // Example text wraps four columns deeper than the block indent.
                PrintMultiLineString(stream, ref line, oDesc.ExampleSimpleCLineArgs, lineLen, indent + 4);
                // A forced break with four spaces puts the explanation on its own line, four
                // columns in.
                OutputAppend(stream, ref line, "    ", true, lineLen, indent);
                PrintMultiLineString(stream, ref line, oDesc.ExampleSimpleInfo, lineLen, indent + 4);
            }

            // Print example2
            if (StringHelpers.IsNotNullOrEmpty(oDesc.ExampleComplexCLineArgs))
            {
                var cmdNam = oDesc.Option.GetCommandName();

                OutputAppend(stream, ref line, "Complex example:  ", true, lineLen, indent);
                if (StringHelpers.IsNotNullOrEmpty(cmdNam))
                {
                    OutputAppend(stream, ref line, "-", false, lineLen, indent);
                    OutputAppend(stream, ref line, cmdNam, false, lineLen, indent);
                    OutputAppend(stream, ref line, " ", false, lineLen, indent);
                }
                PrintMultiLineString(stream, ref line, oDesc.ExampleComplexCLineArgs, lineLen, indent + 4);
                OutputAppend(stream, ref line, "    ", true, lineLen, indent);
                PrintMultiLineString(stream, ref line, oDesc.ExampleComplexInfo, lineLen, indent + 4);
            }

            stream.WriteLine(line);
        }


        // Print multi line string on output stream
        private static void PrintMultiLineString(TextWriter stream, ref string lineBuff, string text, uint lineLen, uint indent)
        {
            // Splits text at newline characters; the first piece continues the current buffered
            // line and each later piece forces a break. Example: a, newline, b appends a, then
            // starts a new indented line with b. A trailing newline adds no empty line, and empty
            // text writes nothing.
            int totOff = 0;
            int len = text.Length;

            while (totOff < len)
            {
                int offset = totOff;

                while ((offset < len) && (text[offset] != '\n'))
                {
                    offset++;
                }

                string s;
                if (offset < len)
                {
                    s = text.Substring(totOff, offset - totOff);
                    OutputAppend(stream, ref lineBuff, s, (totOff != 0), lineLen, indent);
                    // Skips the newline character itself.
                    totOff = offset + 1;
                }
                else
                {
                    s = text.Substring(totOff, len - totOff);
                    OutputAppend(stream, ref lineBuff, s, (totOff != 0), lineLen, indent);
                    totOff = offset;
                }
            }
        }


        // Handling fixed linelength outputs like help and error
        private static void OutputAppend(TextWriter stream, ref string line, string s, bool isLineBreak, uint maxLineLen, uint indent)
        {
            // Flushes the buffer and starts a line of indent spaces when a break is forced or when
            // s would push past maxLineLen; a buffer no longer than the indent is not flushed, so
            // a long piece is not preceded by a blank line.
            if (isLineBreak || (line.Length > indent && ((line.Length + s.Length) > maxLineLen)))
            {
                stream.WriteLine(line);
                line = new string(' ', (int)indent);

                // An oversized s is chopped only inside a break: each chunk ends before a space,
                // tab or comma found within 20 characters back from maxLineLen - indent - 1, else
                // at that hard cut. Example: maxLineLen 80 and indent 10 start at 69 and search
                // down to 51; reaching 50 means no separator, so the cut goes back to 69.
                while (s.Length > maxLineLen)
                {
                    int nBytes = (int)(maxLineLen - indent - 1);
                    // Expects maxLineLen to exceed indent by more than 20 so the search window
                    // lies inside the line.
                    var limit = (int)(maxLineLen - indent - 20);
                    while ((nBytes > limit) && s[nBytes] != ' ' && s[nBytes] != '\t' && s[nBytes] != ',')
                    {
                        nBytes--;
                    }
                    if (nBytes == limit)
                    {
                        nBytes = (int)(maxLineLen - indent - 1);
                    }

                    stream.WriteLine(line + s.Substring(0, nBytes));
                    // The remainder keeps its leading separator and is checked again; the last
                    // piece is appended to the buffer below.
                    s = s.Substring(nBytes);
                }
            }
            line = line + s;
        }

        #endregion

        //--------------------------------------------------------------
        #region Public functions
        //--------------------------------------------------------------

        public TOption CurrentOption
        {
            // Needs a current option set by GetNext; while it is null, reading this throws
            // NullReferenceException.
            get { return this.currOption!.Option; }
        }
        
        public OptionsStatus GetFirst(string[] pArgv)
        {
            // Rebuilds the token list: for each defined option with a default, -name and the
            // default string go first, in definition order, then the caller's tokens. Since
            // defaults are parsed before real tokens, a caller that keeps the last value it sees
            // lets command-line values override them.
            this.argV.Clear();
            for (int i = 0; i < this.optionDescriptors.Count; i++)
            {
                var oDesc = this.optionDescriptors[i];

                // Insert default arguments in the right order
                if (StringHelpers.IsNotNullOrEmpty(oDesc.DefaultArgs))
                {
                    this.argV.Add('-' + oDesc.Option.GetCommandName());
                    this.argV.Add(oDesc.DefaultArgs);
                }
            }
            for (int i = 0; i < pArgv.Length; i++)
            {
                this.argV.Add(pArgv[i]);
            }

            // Resetting cursor and current state lets GetFirst be called again on a new argument
            // set.
            this.CurCLineArgumentIdx = 0;
            this.currOption = null;
            this.currOptionArgumentValues.Clear();

            return GetNext();
        }


        public OptionsStatus GetNext()
        {
            // Consumes one option token plus its values, or a run of positional tokens, moving
            // CurCLineArgumentIdx past them; returns OK, EOF at the end of the list, or an error
            // with CurrErrorText set.
            int nArgs;

            // End of commandline arguments, that is EOF
            if (this.CurCLineArgumentIdx >= this.argV.Count)
            {
                return OptionsStatus.EOF;
            }

            this.curToken = this.argV[this.CurCLineArgumentIdx];

            // See if there is an option preceding CurArg.
            string? optName = GetDashedOptionName(this.curToken!);

            // Next is an option
            if (StringHelpers.IsNotNullOrEmpty(optName))
            {
                this.currOption = null;                 // Just in case

                bool succ;
                TOption optEnum;
                try
                {
                    succ = optName.FromCommandNameToEnumValue<TOption>(out optEnum);
                }
                catch (ArgumentException)   // ambiguous option name
                {
                    (succ, optEnum) = (false, default!);
                }

                // Find option
                if (succ)
                {
                    // The lookup also fails when the enum value exists but was never passed to
                    // DefineOption; either failure gives IllegalOption quoting the option token.
                    for (int i = 0; i < this.optionDescriptors.Count; i++)
                    {
                        var oDesc = this.optionDescriptors[i];
                        if (succ = oDesc.Option.Equals(optEnum))
                        {
                            this.currOption = oDesc;
                            break;
                        }
                    } // next option set element
                }

                if (!succ)      // no matching option found in optionset 
                {
                    return ParseError(OptionsStatus.IllegalOption);
                }

                // Moves past the option token so collection starts at its first value; on
                // IllegalOption the cursor stays on the bad token.
                this.CurCLineArgumentIdx++;                                   // increment argument index
            }
            else  // Non option, previous argument has not been an option 
            {
                // A token with no prefix, or a bare - or --, is a positional value; this
                // descriptor may be null.
                this.currOption = this.nonOptionDescriptor;
            }

            //  Find arguments after Option, before next optionname
            // ===========================================================

            // The arguments belonging to a nonoption run up to the next option
            if (this.currOption == this.nonOptionDescriptor)
            {
                int i;
                // The scan starts one past the cursor because the token at the cursor is already
                // known to be a value, and nArgs counts it too. Example: a b -x gives nArgs 2.
                for (i = this.CurCLineArgumentIdx + 1; (i < this.argV.Count) && GenericHelpers.IsNull(GetDashedOptionName(this.argV[i])); i++) { }
                nArgs = i - this.CurCLineArgumentIdx;
            }
            else
            {
                int i;
                for (i = this.CurCLineArgumentIdx; (i < this.argV.Count) && GenericHelpers.IsNull(GetDashedOptionName(this.argV[i])); i++) { }
                // When another option follows, every token before it belongs to this option and
                // the count checks below decide whether that is valid.
                if (i < this.argV.Count)
                {
                    nArgs = i - this.CurCLineArgumentIdx;
                }
                else if (this.currOption.FixArgCount == this.currOption.MaxArgCount)
                {
                    nArgs = this.currOption.FixArgCount;
                }
                else
                {
                    nArgs = int.MaxValue;
                }
            }

            int j = 0;

            this.currOptionArgumentValues.Clear();
            while ((this.CurCLineArgumentIdx < this.argV.Count) && (j < nArgs))
            {
                // curToken moves with each value so error text points at the last one consumed.
                this.curToken = this.argV[this.CurCLineArgumentIdx];
                this.currOptionArgumentValues.Add(this.curToken);
                j++;
                this.CurCLineArgumentIdx++;
            }

            // A positional run with no non-option descriptor is consumed and reported as
            // IllegalArgument.
            if (GenericHelpers.IsNotNull(this.currOption))
            {
                // Counts are checked after consuming, so on TooFewArguments or TooManyArguments
                // the cursor is already past the values and the next GetNext continues from the
                // following token.
                if (j < this.currOption.FixArgCount) 
                {
                    return ParseError(OptionsStatus.TooFewArguments);
                }
                else if (j > this.currOption.MaxArgCount) 
                {
                    return ParseError(OptionsStatus.TooManyArguments);
                }
            }
            else 
            {
                return ParseError(OptionsStatus.IllegalArgument);
            }

            return OptionsStatus.OK;
        }

        // Returning Option arguments
        // ==========================

        // Option-Argument into bool
        public OptionsStatus GetArg(TArgument argument, out bool val)
        {
            // Accepts true or false in any letter case; other text gives ArgumentFormatBool. A
            // missing optional value passes EOF through with val false.
            val = false;

            var status = GetArg(argument, out string ptrString);
            if (status != OptionsStatus.OK)
            {
                return status;
            }

            // Convert string to bool
            if (StringHelpers.IsCIEQ(ptrString, "false"))
            {
                val = false;
            }
            else if (StringHelpers.IsCIEQ(ptrString, "true"))
            {
                val = true;
            }
            else
            {
                return ArgError(this.currOption!, OptionsStatus.ArgumentFormatBool, argument, ptrString);
            }
            return OptionsStatus.OK;
        }


        // Option-Argument into byte
        public OptionsStatus GetArg(TArgument argument, out byte val)
        {
            val = 0;

            var status = GetArg(argument, out string ptrString);
            if (status != OptionsStatus.OK)
            {
                return status;
            }

            // Convert string to byte
            if (!byte.TryParse(ptrString, out val))
            {
                return ArgError(this.currOption!, OptionsStatus.ArgumentFormatInt, argument, ptrString);
            }
            return OptionsStatus.OK;
        }

            
        // Option-Argument into int
        public OptionsStatus GetArg(TArgument argument, out int val)
        {
            val = 0;

            var status = GetArg(argument, out string ptrString);
            if (status != OptionsStatus.OK)
            {
                return status;
            }

            // Convert string to int
            if (!int.TryParse(ptrString, out val))
            {
                return ArgError(this.currOption!, OptionsStatus.ArgumentFormatInt, argument, ptrString);
            }
            return OptionsStatus.OK;
        }


        // Option-Argument into uint
        public OptionsStatus GetArg(TArgument argument, out uint val)
        {
            val = 0;

            var status = GetArg(argument, out string ptrString);
            if (status != OptionsStatus.OK)
            {
                return status;
            }

            // Convert string to uint
            if (!uint.TryParse(ptrString, out val))
            {
                return ArgError(this.currOption!, OptionsStatus.ArgumentFormatInt, argument, ptrString);
            }
            return OptionsStatus.OK;
        }

        // Option-Argument into uint
        public OptionsStatus GetArgUnsigned(TArgument argument, out uint val)
        {
            // Chooses the base from the prefix: 0x means hex, a leading 0 means octal, anything
            // else decimal. Examples: 0x1F gives 31, 017 gives 15, 0 gives 0 through the octal
            // branch, 17 gives 17.
            val = 0;

            var status = GetArg(argument, out string ptrString);
            if (status != OptionsStatus.OK)
            {
                return status;
            }

            bool success;
            if (StringHelpers.IsCSEQ(StringHelpers.MySubstring(ptrString, 0, 2), "0x"))
            {
                try
                {
                    // Convert.ToUInt32 with base 16 accepts the 0x prefix, so the whole string is
                    // passed.
                    val = Convert.ToUInt32(ptrString, 16);
                    success = true;
                }
                catch //parsing fail
                {
                    // Format and overflow exceptions both land here and become ArgumentFormatInt.
                    success = false;
                }
            }
            else if (StringHelpers.IsCSEQ(StringHelpers.MySubstring(ptrString, 0, 1), "0"))
            {
                try
                {
                    val = Convert.ToUInt32(ptrString, 8);
                    success = true;
                }
                catch //parsing fail
                {
                    success = false;
                }
            }
            else if (uint.TryParse(ptrString, out val))
            {
                success = true;
            }
            else
            {
                success = false;
            }
            
            if (!success)
            {
                return ArgError(this.currOption!, OptionsStatus.ArgumentFormatInt, argument, ptrString);
            }
            return OptionsStatus.OK;
        }

        public OptionsStatus GetArgOctal(TArgument argument, out ushort val)
        {
            // Parses base 8 into 16 bits, e.g. 755 gives 493; the digits 8 or 9 and values above
            // 177777 give ArgumentFormatOct.
            val = 0;

            var status = this.GetArg(argument, out string ptrString);
            if (status != OptionsStatus.OK)
            {
                return status;
            }

            // Convert string to ushort octal
            bool success;
            try
            {
                val = Convert.ToUInt16(ptrString, 8);
                success = true;
            }
            catch //parsing fail
            {
                success = false;
            }

            if (!success)
            {
                return ArgError(this.currOption!, OptionsStatus.ArgumentFormatOct, argument, ptrString);
            }
            return OptionsStatus.OK;
        }


        public OptionsStatus GetArgHex(TArgument argument, out uint val)
        {
            // Parses base 16 with or without a 0x prefix, e.g. ff gives 255; non-hex text or
            // values beyond 32 bits give ArgumentFormatHex.
            val = 0;

            var status = GetArg(argument, out string ptrString);
            if (status != OptionsStatus.OK)
            {
                return status;
            }

            // Convert string to uint hex
            bool success;
            try
            {
                val = Convert.ToUInt32(ptrString, 16);
                success = true;
            }
            catch //parsing fail
            {
                success = false;
            }
            if (!success)
            {
                return ArgError(this.currOption!, OptionsStatus.ArgumentFormatHex, argument, ptrString);
            }
            return OptionsStatus.OK;
        }


        public OptionsStatus GetArg(TArgument argument, out string val)
        {
            // Every typed GetArg goes through here. Order of checks: no current option gives
            // IllegalOption, an argument not defined for the option gives IllegalArgument, and a
            // defined slot with no supplied value gives EOF, which is how an omitted optional
            // argument shows up.
            val = string.Empty;

            var oDesc = this.currOption;
            if (GenericHelpers.IsNull(oDesc))
            {
                return ParseError(OptionsStatus.IllegalOption);
            }

            (var status, int idx) = this.OptionArgIdx(oDesc, argument);
            if (status != OptionsStatus.OK)
            {
                // Replaces the ArgumentNotSet text written by OptionArgIdx with the
                // IllegalArgument text.
                return ArgError(oDesc, OptionsStatus.IllegalArgument, argument, null);
            }

            // Slots fill in order, so with FixArgs [A], VarArgs [B, C] and two values supplied, B
            // is read and C returns EOF.
            if (idx >= this.currOptionArgumentValues.Count)
            {
                return OptionsStatus.EOF;
            }

            val = this.currOptionArgumentValues[idx];

            return OptionsStatus.OK;
        }
        #endregion
    }
}
