/*
 * System feature flags in a 16-bit word, each with a DisplayName label. One bit per feature runs
 * from FE_EXT = 1 to FE_NLG = 32768, and NoSet is the empty mask. Because all 16 bits are named,
 * any ushort value decodes fully into flags.
 */
using Ru.RenleRen.Attributes.CommonAttributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.EXEMC
{
    /// <summary>
    /// Флаги возможностей системы
    /// </summary>
    [Serializable]
    [Flags]
    public enum FeatureMask:ushort
    {
        NoSet = 0,
        [DisplayName("Extended 22bit memory")] FE_EXT = 1,
        [DisplayName("Multi-user protection")] FE_MUP = 2,
        [DisplayName("Executive is 20K")] FE_EXV = 4,
        [DisplayName("Loadable drivers")] FE_DRV = 8,
        [DisplayName("PLAS support")] FE_PLA = 16,
        [DisplayName("Dynamic checkpoint space allocation")] FE_CAL = 32,
        [DisplayName("Preallocation of I/O packets")] FE_PKT = 64,
        [DisplayName("Extend yask directive")] FE_EXP = 128,
        [DisplayName("Processor is LSI-11")] FE_LSI = 256,
        [DisplayName("Parent Offspring Tasking")] FE_OFF = 512,
        [DisplayName("Full duplex terminal driver")] FE_FDT = 1024,
        [DisplayName("X25")] FE_X25 = 2048,
        [DisplayName("Dynamic memory allocation")] FE_DYM = 4096,
        [DisplayName("Communication executive is loaded")] FE_CEX = 8192,
        [DisplayName("MCR exit after each command mode")] FE_MXT = 16384,
        /// <summary>
        /// FE_NLG is the top bit, 0x8000; it stays positive as ushort but turns negative if the
        /// mask is cast to short.
        /// </summary>
        [DisplayName("Logins disabled")] FE_NLG = 32768,
    }
}
