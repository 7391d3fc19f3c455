/*
 * Describes the five-word RT-11 directory header as plain fields that MapperHelpers fills from a
 * byte array starting at baseOffset. With no Set attributes, each field follows the one before it,
 * so the header spans 10 bytes.
 */
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;
namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM;

/// <summary>
/// 4.1.3. НАЧАЛЬНЫЙ ЗАГОЛОВОК КАТАЛОГА
/// </summary>
[Serializable]
[Macro(".DIHDF")]
public class DirectoryHeader
{
    [Map("D.TOTA: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort TotalNumberOfSegments;

    [Map("D.NEXT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort NextSegment;

    [Map("D.HIGH: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort HighestExtent;

    [Map("D.EXTR: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort ExtraBytesPerEntry;

    [Map("D.STRT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort StartDataBlock;

    /// <summary>
    /// A static constructor runs once, before the first instance is built, so
    /// StaticFieldsValueUpdater has run for this type before the instance constructor maps any
    /// data.
    /// </summary>
    static DirectoryHeader()
    {
        MapperHelpers.StaticFieldsValueUpdater<DirectoryHeader>();
    }

    /// <summary>
    /// Create object from byte memory
    /// </summary>
    public DirectoryHeader(IArray<byte> data, long baseOffset = 0)
    {
        MapperHelpers.OneWayMapper(this, data, baseOffset);
    }
}
