namespace Ru.RenleRen.Support.CLI
{
    /// <summary>
    /// Result of the command line parsing and of getting option arguments
    /// </summary>
    public enum OptionsStatus
    {
        OK,
        EOF,
        IllegalOption,
        IllegalArgument,
        TooFewArguments,
        TooManyArguments,
        ArgumentNotSet,
        ArgumentFormatInt,
        ArgumentFormatOct,
        ArgumentFormatHex,
        ArgumentFormatBool,
    }
}
