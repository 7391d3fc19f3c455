/*
 * Exposes an RT-11 home block as properties whose values live in a mapped byte block rather than
 * in the object. Each getter and setter passes its property name to MapperHelpers, which places
 * the bytes by the property's Map attribute. Fields follow one another in declaration order,
 * except where a Set attribute moves the position. An instance either wraps existing bytes at
 * baseOffset or, with the parameterless constructor, creates its own. Initialize writes defaults
 * into every area in turn, such as cluster size 1 and first directory block 6. It ends by
 * recomputing checksums, so that call must stay last or a later write would leave CheckSum stale.
 */
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays.Attributes;
namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM;

[Serializable]
[Macro(".HOMDF")]
public class HomeBlock_S : BaseMappedClass
{
    /// <summary>
    /// The Map text ends in ?@&lt;LEN&gt; instead of a count, so the size of this area is not
    /// written here; it is left to MapperHelpers and the DWArea_S type.
    /// </summary>
    [Map("HB.DWC: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public DWArea_S DWAreaInHomeBlock
    {
        get => (DWArea_S)MapperHelpers.GetValue(this, nameof(DWAreaInHomeBlock));
        set => MapperHelpers.SetValue(this, nameof(DWAreaInHomeBlock), value);
    }

    /// <summary>
    /// Resetting the position to 0 makes the bad-block table start at the same offset as
    /// DWAreaInHomeBlock, so the two are alternative views of the block's first bytes and writing
    /// one changes the other.
    /// </summary>
    [Set(".=0")]
    [Map("HB.BAD: .BLKW 101",  PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public TPDP11WordMappedArray? BadBlockReplacementTable
    {
        get => (TPDP11WordMappedArray?)MapperHelpers.GetValue(this, nameof(BadBlockReplacementTable));
        set => MapperHelpers.SetValue(this, nameof(BadBlockReplacementTable), value);
    }

    /// <summary>
    /// Reserved1 continues from where the bad-block table ends, because the .=0 reset applies only
    /// to the one field it is attached to.
    /// </summary>
    [Map("HB.RS1: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort Reserved1
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(Reserved1));
        set => MapperHelpers.SetValue(this, nameof(Reserved1), value);
    }

    [Map("HB.INI: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public InitRestoreArea_S InitRestoreArea
    {
        get => (InitRestoreArea_S)MapperHelpers.GetValue(this, nameof(InitRestoreArea));
        set => MapperHelpers.SetValue(this, nameof(InitRestoreArea), value);
    }

    [Map("HB.BUP: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public BUPHomeBlock_S BUPHomeBlock
    {
        get => (BUPHomeBlock_S)MapperHelpers.GetValue(this, nameof(BUPHomeBlock));
        set => MapperHelpers.SetValue(this, nameof(BUPHomeBlock), value);
    }

    [Map("HB.RS2: .BLKW 101", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public TPDP11WordMappedArray? Reserved2
    {
        get => (TPDP11WordMappedArray?)MapperHelpers.GetValue(this, nameof(Reserved2));
        set => MapperHelpers.SetValue(this, nameof(Reserved2), value);
    }

    [Map("HB.USE: .BLKW 100", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public TPDP11WordMappedArray? UserArea
    {
        get => (TPDP11WordMappedArray?)MapperHelpers.GetValue(this, nameof(UserArea));
        set => MapperHelpers.SetValue(this, nameof(UserArea), value);
    }

    [Map("HB.STR: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort FirstDataBlockNumber
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(FirstDataBlockNumber));
        set => MapperHelpers.SetValue(this, nameof(FirstDataBlockNumber), value);
    }

    [Map("HB.RTE: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort RTE
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(RTE));
        set => MapperHelpers.SetValue(this, nameof(RTE), value);
    }

    [Map("HB.RS3: .BLKW 7", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public TPDP11WordMappedArray? Reserved3
    {
        get => (TPDP11WordMappedArray?)MapperHelpers.GetValue(this, nameof(Reserved3));
        set => MapperHelpers.SetValue(this, nameof(Reserved3), value);
    }

    [Map("HB.CLU: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort ClusterSize
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(ClusterSize));
        set => MapperHelpers.SetValue(this, nameof(ClusterSize), value);
    }

    [Map("HB.DIR: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort DirectoryFirstBlockNumber
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(DirectoryFirstBlockNumber));
        set => MapperHelpers.SetValue(this, nameof(DirectoryFirstBlockNumber), value);
    }

    /// <summary>
    /// One Radix-50 word holds three characters, so the value that Initialize sets, V05, fills this
    /// word exactly.
    /// </summary>
    [Map("HB.VER: .BLKW 1", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
    public string? SystemVersion
    {
        get => (string?)MapperHelpers.GetValue(this, nameof(SystemVersion));
        set => MapperHelpers.SetValue(this, nameof(SystemVersion), value);
    }

    [Map("HB.ID:  .BLKB 14", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    [FillChar(' ')]
    public string? VolumeID
    {
        get => (string?)MapperHelpers.GetValue(this, nameof(VolumeID));
        set => MapperHelpers.SetValue(this, nameof(VolumeID), value);
    }

    [Map("HB.OWN: .BLKB 14", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    [FillChar(' ')]
    public string? OwnerName
    {
        get => (string?)MapperHelpers.GetValue(this, nameof(OwnerName));
        set => MapperHelpers.SetValue(this, nameof(OwnerName), value);
    }

    [Map("HB.SID: .BLKB 14", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    [FillChar(' ')]
    public string? SystemID
    {
        get => (string?)MapperHelpers.GetValue(this, nameof(SystemID));
        set => MapperHelpers.SetValue(this, nameof(SystemID), value);
    }

    [Map("HB.RS4: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort Reserved4
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(Reserved4));
        set => MapperHelpers.SetValue(this, nameof(Reserved4), value);
    }

    /// <summary>
    /// Unlike the other members, this is an ordinary auto-property with no Map attribute. It
    /// occupies no bytes of the block, and its value is whatever was last assigned to it.
    /// </summary>
    [CheckSumm]
    public bool IsCheckSumValid { get; set; }
    
    /// <summary>
    /// CheckSum is the last mapped word. Initialize never assigns it directly and leaves it to
    /// UpdateCheckSumms.
    /// </summary>
    [Map("HB.CKS: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
    public ushort CheckSum
    {
        get => (ushort)MapperHelpers.GetValue(this, nameof(CheckSum));
        set => MapperHelpers.SetValue(this, nameof(CheckSum), value);
    }

    static HomeBlock_S()
    {
        // StaticFieldsValueUpdater runs once for this type, before any instance maps data.
        MapperHelpers.StaticFieldsValueUpdater<HomeBlock_S>();
    }

    /// <summary>
    /// Create object from byte memory
    /// </summary>
    public HomeBlock_S(MappedToByteArray data, long baseOffset = 0) : base(data, baseOffset)
    {
    }

    /// <summary>
    /// Create object and memory block
    /// </summary>
    public HomeBlock_S() 
    {
        // create memory block
        MapperHelpers.TwoWayMapper(this);
    }

    /// <summary> Initialize data blocks first data </summary>
    public void Initialize()
    {
        // ВТАБЛ
        MapperHelpers.Clear(BadBlockReplacementTable, 0);

        // ДВОЙНОЙ ФОРМАТ
        DWAreaInHomeBlock.DWH_C0 = OctalConverters.Octal("000000");
        // The Clear of BadBlockReplacementTable must come before these writes. That table shares
        // its starting bytes with DWAreaInHomeBlock through .=0, so clearing it afterwards would
        // zero these values again.
        DWAreaInHomeBlock.DWH_C1 = OctalConverters.Octal("170000");
        DWAreaInHomeBlock.DWH_C2 = OctalConverters.Octal("007777");

        Reserved1 = 0;

        // Область для INIT и RESTOR
        InitRestoreArea.SavedDirectoryHeader.TotalNumberOfSegments = 0;
        InitRestoreArea.SavedDirectoryHeader.NextSegment = 0;
        InitRestoreArea.SavedDirectoryHeader.HighestExtent = 0;
        InitRestoreArea.SavedDirectoryHeader.ExtraBytesPerEntry = 0;
        InitRestoreArea.SavedDirectoryHeader.StartDataBlock = 0;
        // One entry object is built here and then assigned to both saved-entry slots, so both
        // slots are given identical empty-entry values.
        var savedDirectoryEntry = new DirectoryEntry_S
        {
            Status = F_ESTAT.E_EMPTY,
            Name = "",
            Extension = "",
            FileSize = 0,
            Time = 0,
            Used = 0,
            Channel = 0,
            JobNum = 0,
            Date = new RT11Date(0),
        };
        InitRestoreArea.Saved1DirectoryEntry = savedDirectoryEntry;
        InitRestoreArea.Saved2DirectoryEntry = savedDirectoryEntry;

        // Область для BACKUP
        BUPHomeBlock.BUPTag = "";
        // The backup area's string fields are set to empty strings, and the volume numbers and
        // sizes below are set to zero.
        BUPHomeBlock.BackupName = "";
        BUPHomeBlock.BackupType = "";
        BUPHomeBlock.CurrentVolumeNumber = 0;
        BUPHomeBlock.MaximumVolumeNumber = 0;
        BUPHomeBlock.SmallestVolumeSize = 0;
        BUPHomeBlock.TotalVolumeSize = 0;

        // РЕЗЕРВ
        MapperHelpers.Clear(Reserved2, 0);

        // ОБЛАСТЬ ПОЛЬЗОВАТЕЛЯ
        MapperHelpers.Clear(UserArea, 0);

        // ПЕРВЫЙ БЛОК ФАЙЛОВОЙ СТРУКТУРЫ
        FirstDataBlockNumber = 0;

        // Программа пуска резидентной системы
        RTE = 0;

        // РЕЗЕРВ
        MapperHelpers.Clear(Reserved3, 0);

        // РАЗМЕР КЛАСТЕРА
        ClusterSize = 1;

        // ПЕРВЫЙ БЛОК КАТАЛОГА
        DirectoryFirstBlockNumber = 6;

        // ВЕРСИЯ СИСТЕМЫ
        SystemVersion = "V05";

        // ИДЕНТИФИКАТОР ДИСКА
        VolumeID = "RT11A";

        // ВЛАДЕЛЕЦ ТОМА
        OwnerName = "";

        // ИДЕНТИФИКАТОР СИСТЕМЫ
        SystemID = "DECRT11A";

        // РЕЗЕРВ
        Reserved4 = 0;

        // Подсчитываем контрольную сумму области данных для хомблока
        MapperHelpers.UpdateCheckSumms(this);
    }

}
