/*
 * Describes one RT-11 directory entry as public fields that MapperHelpers fills from a byte array,
 * starting at baseOffset. Several Set attributes move the position back, so some fields are
 * alternative views of bytes already mapped.
 */
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM;

/// <summary>
/// ЭЛЕМЕНТ КАТАЛОГА
/// </summary>
[Serializable]
[Macro(".DIEDF")]
public class DirectoryEntry
{
    [Map("E.STAT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public F_ESTAT Status;

    [Map("E.NAME: .BLKW 3", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
    public string? FullName;

    /// <summary>
    /// Moving back 6 bytes makes Name and Extension reread the three Radix-50 words of FullName: 2
    /// words give 6 name characters and 1 word gives 3 extension characters, against 9 for
    /// FullName.
    /// </summary>
    [Set(".=.-6")]
    [Map("E.FNAM: .BLKW 2", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
    public string? Name;

    [Map("E.FEXT: .BLKW 1", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
    public string? Extension;

    [Map("E.LENG: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort FileSize;

    [Map("E.TIME: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort Time;

    /// <summary>
    /// Used overlays Time. Below, Channel and JobNum split that same word into its low and high
    /// bytes.
    /// </summary>
    [Set(".=.-2")]
    [Map("E.USED: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort Used;

    [Set(".=.-2")]
    [Map("E.CHAN: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public byte Channel;

    [Map("E.JNUM: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public byte JobNum;

    [Map("E.DATE: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public RT11Date Date;

    static DirectoryEntry()
    {
        MapperHelpers.StaticFieldsValueUpdater<DirectoryEntry>();
    }

    /// <summary>
    /// Create object from byte memory
    /// </summary>
    public DirectoryEntry(IArray<byte> data, long baseOffset = 0)
    {
        MapperHelpers.OneWayMapper(this, data, baseOffset);
    }
}
