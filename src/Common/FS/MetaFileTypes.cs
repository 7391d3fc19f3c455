/*
 * Metadata kinds numbered 0 to 5; NoSpecial, being 0, is what an unset value reads as.
 */
namespace Ru.RenleRen.Common.FS
{
    /// <summary>
    /// Тип метаданных
    /// </summary>
    public enum MetaFileTypes
    {
        NoSpecial = 0x00,
        MetaInfo = 0x01,
        OrderInfo = 0x02,
        VolumeInfo = 0x03,
        BootBlock = 0x04,
        Monitor  = 0x05
    }
}
