/*
 * Exposes the same five-word directory header as DirectoryHeader, but through properties with no
 * backing fields. Each getter and setter passes its own name to MapperHelpers, which reads or
 * writes the mapped bytes, so the byte block is the only state. An instance either wraps an
 * existing MappedToByteArray at baseOffset or builds its own block.
 */
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM;

/// <summary>
/// 4.1.3. НАЧАЛЬНЫЙ ЗАГОЛОВОК КАТАЛОГА
/// </summary>
[Serializable]
[Macro(".DIHDF")]
public class DirectoryHeader_S : BaseMappedClass
{
    [Map("D.TOTA: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort TotalNumberOfSegments
    {
        // The unboxing cast needs GetValue to return a boxed ushort exactly; any other boxed type
        // throws InvalidCastException.
        get => (ushort)MapperHelpers.GetValue(this, nameof(TotalNumberOfSegments));
        // The key passed here comes from nameof, so renaming the property also changes which
        // mapped entry MapperHelpers looks up.
        set => MapperHelpers.SetValue(this, nameof(TotalNumberOfSegments), value);
    }

    [Map("D.NEXT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort NextSegment
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(NextSegment));
        set => MapperHelpers.SetValue(this, nameof(NextSegment), value);
    }

    [Map("D.HIGH: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort HighestExtent
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(HighestExtent));
        set => MapperHelpers.SetValue(this, nameof(HighestExtent), value);
    }

    [Map("D.EXTR: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort ExtraBytesPerEntry
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(ExtraBytesPerEntry));
        set => MapperHelpers.SetValue(this, nameof(ExtraBytesPerEntry), value);
    }

    [Map("D.STRT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort StartDataBlock
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(StartDataBlock));
        set => MapperHelpers.SetValue(this, nameof(StartDataBlock), value);
    }

    static DirectoryHeader_S()
    {
        MapperHelpers.StaticFieldsValueUpdater<DirectoryHeader_S>();
    }

    /// <summary>
    /// Create object from byte memory
    /// </summary>
    public DirectoryHeader_S(MappedToByteArray data, long baseOffset = 0) : base(data, baseOffset)
    {
    }

    /// <summary>
    /// Create object and memory block
    /// </summary>
    public DirectoryHeader_S()
    {
        // create memory block
        MapperHelpers.TwoWayMapper(this);
    }
}
