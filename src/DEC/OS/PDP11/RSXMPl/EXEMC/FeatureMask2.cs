/*
 * A second 16-bit word of system feature flags laid out like FeatureMask. Each of bits 0 to 15 is
 * one named feature, from F2_DAS = 1 to F2_STP = 32768, and NoSet is 0.
 */
using Ru.RenleRen.Attributes.CommonAttributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.EXEMC
{
    /// <summary>
    /// Флаги возможностей системы
    /// </summary>
    [Serializable]
    [Flags]
    public enum FeatureMask2 : ushort
    {
        NoSet = 0,
        [DisplayName("Kernel Data Space")] F2_DAS = 1,
        [DisplayName("Supervisor mode library")] F2_LIB = 2,
        /// <summary>
        /// For example, a word with F2_MP and F2_ACN set holds 4 | 16 = 20; testing for F2_MP is
        /// (mask &amp; F2_MP) != 0, which gives 4, so true.
        /// </summary>
        [DisplayName("Multiprocessor")] F2_MP = 4,
        [DisplayName("Event trace facility")] F2_EVT = 8,
        [DisplayName("CPU accounting")] F2_ACN = 16,
        [DisplayName("Shadow recording")] F2_SDW = 32,
        [DisplayName("Secondary pool")] F2_POL = 64,
        [DisplayName("System secondary pool windows")] F2_WND = 128,
        [DisplayName("System directive partition")] F2_DPR = 256,
        [DisplayName("Install, request and remove tasks")] F2_IRR = 512,
        [DisplayName("Group global event flag")] F2_GGF = 1024,
        [DisplayName("Receive/Send data packet")] F2_RAS = 2048,
        [DisplayName("Alt. header refresh areas")] F2_AHR = 4096,
        [DisplayName("Round robin scheduling")] F2_RBN = 8192,
        [DisplayName("Executive level disk swapping")] F2_SWP = 16384,
        [DisplayName("Stop directive")] F2_STP = 32768
    }
}
