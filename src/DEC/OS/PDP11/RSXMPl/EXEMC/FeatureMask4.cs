using Ru.RenleRen.Attributes.CommonAttributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.EXEMC
{
    /// <summary>
    /// Флаги возможностей системы
    /// </summary>
    [Serializable]
    [Flags]
    public enum FeatureMask4:ushort
    {
        NoSet = 0,
        /// <summary>
        /// Every DisplayName in this enum is empty, so the flag meanings appear only in the
        /// trailing comments. All 16 bits are used, F4_LSD being 0x8000. Example: F4_PTY | F4_LOG =
        /// 264.
        /// </summary>
        [DisplayName("")] F4_CXD = 1,// Communication exec and executive resident xx_driv
        [DisplayName("")] F4_XT =  2,// XTASK library
        [DisplayName("")] F4_ERL = 4,// External receiver loop required
        [DisplayName("")] F4_PTY = 8,// Privileged terminals
        [DisplayName("")] F4_DVN = 16,// Virtual terminal
        [DisplayName("")] F4_LCD = 32,// Log confidential data
        [DisplayName("")] F4_NIM = 64,// No install mode
        [DisplayName("")] F4_CHE = 128,// Checkpointing commands in SET
        [DisplayName("")] F4_LOG = 256,// Logical power failure
        [DisplayName("")] F4_NAM = 512,// Accounting by TI
        [DisplayName("")] F4_FMP = 1024,// FMP is entire in the EXEC
        [DisplayName("")] F4_DCL = 2048,// DCL format in LOA
        [DisplayName("")] F4_DDS = 4096,// Big EXEC with D/D space
        [DisplayName("")] F4_ACD = 8192,// /ACCOUNT qualifiers in command line
        [DisplayName("")] F4_NCT = 16384,// No CR table in EXEC
        [DisplayName("")] F4_LSD = 32768// Leading separator completing in PARSE
    }
}
