/*
 * Third 16-bit system feature word: bits 0 to 15 map to F3_CRA (1) through F3_SEC (32768), each
 * labelled by DisplayName, with NoSet as 0.
 */
using Ru.RenleRen.Attributes.CommonAttributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.EXEMC
{
    /// <summary>
    /// Флаги возможностей системы
    /// </summary>
    [Serializable]
    [Flags]
    public enum FeatureMask3 :ushort
    {
        NoSet = 0,
        /// <summary>
        /// F3_CRA and F3_XCR are the two lowest bits, so a word with both set reads 3, and
        /// HasFlag(F3_CRA) is true for either 1 or 3.
        /// </summary>
        [DisplayName("Fatal system crash")] F3_CRA = 1,
        [DisplayName("System crashed from XDT")] F3_XCR = 2,
        [DisplayName("Extended instruction set required")] F3_EIS = 4,
        [DisplayName("Set system time directive")] F3_STM = 8,
        [DisplayName("User data space")] F3_UDS = 16,
        [DisplayName("Sec pool proto TCB")] F3_PRO = 32,
        [DisplayName("External header")] F3_XHR = 64,
        [DisplayName("AST")] F3_AST = 128,
        [DisplayName("RSX-11S system")] F3_11S = 256,
        [DisplayName("Alternate CLI")] F3_CLI = 512,
        [DisplayName("TTDRV has separate buffer pool")] F3_TCM = 1024,
        [DisplayName("Pool monitoring")] F3_PMN = 2048,
        [DisplayName("Watchdog timer")] F3_WAT = 4096,
        [DisplayName("Record locking")] F3_RLK = 8192,
        [DisplayName("Memory shuffler")] F3_SHF = 16384,
        [DisplayName("Extended security option")] F3_SEC = 32768
    }
}
