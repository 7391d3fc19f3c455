/*
 * Maps an RSX task image label block, named by the LBLDF$ macro, onto public fields. Each Map
 * attribute gives the assembler label, a word or byte count, how to read the value (Radix50 for
 * the two names, by field type otherwise) and little-endian order. Set attributes give a fixed
 * position for the next field. The static constructor runs StaticFieldsValueUpdater once after the
 * static field initializers, and the instance constructor passes itself, the bytes and the base
 * offset to OneWayMapper. The Is properties test single TS_FLG bits of Flags, and Dump renders the
 * mapped values as text lines.
 */
using System;
using System.Collections.Generic;

using Ru.RenleRen.Helpers;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Support.Converters;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.EXEMC
{
        [Serializable]
        [Macro("LBLDF$")]

        public class TaskLabel
        {
                /// <summary>
                /// Two Radix50 words hold up to six characters, three per word.
                /// </summary>
                [Map("L$BTSK: .BLKW 2", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
                public String TaskName;

                [Map("L$BPAR: .BLKW 2", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
                public String TaskPartitionName;

                [Map("L$BSA:  .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 BaseAddress;

                [Map("L$BHGV: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 HighestWin0VirtualAddress;

                [Map("L$BMXV: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 HighestVirtualAddress;

                [Map("L$BLDZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 LoadSizeIn64bBlocks;

                [Map("L$BMXZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 MaximumSizeIn64bBlocks;

                [Map("L$BOFF: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 OffsetIntoPartition;

                [Map("L$BWND: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public Byte WindowBlocksCount;

                /// <summary>
                /// The count expression of SharedRegions below names this field's label L$BSYS, so
                /// the two are tied when either is moved or renamed.
                /// </summary>
                [Map("L$BSYS: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public Byte SysID;

                [Map("L$BSEG: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 SizeOfOverlaySegmentDescriptors;

                [Map("L$BFLG: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public TS_FLG Flags;

                [Map("L$BDAT: .BLKW 3", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public RSXDate CreationDate;

                /// <summary>
                /// Its size is not a fixed count but an expression naming L$BSYS; Dump walks
                /// whatever length the array ends up with.
                /// </summary>
                [Map("L$BLIB: .BLKC ?L$BSYS:=4:15.:7.", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public SharedRegion[] SharedRegions;

                /// <summary>
                /// Eight times the offset of the R$LSIZ label inside SharedRegion, computed once at
                /// type initialization. checked makes either cast throw OverflowException, which
                /// surfaces as a TypeInitializationException, if the offset or the product does not
                /// fit in 16 bits.
                /// </summary>
                public static readonly UInt16 _LBXL = checked((UInt16)(8 * (UInt16)MapperHelpers.GetOffsetByMacName(typeof(SharedRegion), "R$LSIZ")));

                [Map("L$SOME: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 Some;

                [Map("L$BPRI: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 Priority;

                [Map("L$BXFR: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 TransferAddress;

                [Map("L$BEXT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 TaskExtension;

                [Map("L$BSGL: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 SegmentLoadListBlockNumber;

                [Map("L$BHRB: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 HeaderBlockNumber;

                [Map("L$BBLK: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 LabelBlockCount;

                [Map("L$BLUN: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 LUNCount;

                [Map("L$BROB: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 ROImageRelativeBlockNumber;

                [Map("L$BROL: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 ROImageLoadSizeIn64bBlocks;

                [Map("L$BRDL: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 RODataSizeIn64bBlocks;

                [Map("L$BHDB: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 DataHeaderRelativeBlockNumber;

                [Map("L$BDHV: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 DataWin1HighVirtualAddress;

                [Map("L$BDMV: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 DataHighVirtualAddress;

                [Map("L$BDLZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 DataLoadSize;

                [Map("L$BDMZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 DataMaxSize;

                [Map("L$BAPR: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 BAPR;

                /// <summary>
                /// Set gives Flags2 the position .=772 instead of the running position after BAPR.
                /// </summary>
                [Set(".=772")]
                [Map("L$BFL2: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public TS_FLG2 Flags2;

                [Map("L$BLRL: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 BLRL;

                /// <summary>
                /// C# has no octal literal, so the value is built from an octal digit string at
                /// type initialization; unlike the mapped fields, it carries no Map attribute.
                /// </summary>
                public static readonly UInt16 LB_REV = OctalConverters.Octal("000401");

                [Map("L$AME:  .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 AME;

                /// <summary>
                /// Starts at .=1000, and its element count comes from ?L$BLUN, which names the
                /// label of LUNCount above.
                /// </summary>
                [Set(".=1000")]
                [Map("L$LUNS: .BLKC ?L$BLUN", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public LUNDefinition[] LUNTable;

                /// <summary>
                /// Its label has no .BLK size, and it sits at the same .=1000 position as LUNTable.
                /// Being static readonly with no initializer, it can move off its default only
                /// through reflection, and the static constructor's StaticFieldsValueUpdater call
                /// is the place in this class where that could happen.
                /// </summary>
                [Set(".=1000")]
                [Map("L$BASG:", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public static readonly UInt16 Length;

                /// <summary>
                /// Each property ANDs Flags with one TS_FLG bit and asks Has for that bit, so each
                /// reports its bit independently; the same pattern holds for the whole list.
                /// </summary>
                public bool IsNoExternalHeader => (Flags & TS_FLG.TS_NXH).Has(TS_FLG.TS_NXH);
                public bool IsExternalHeader => (Flags & TS_FLG.TS_XHR).Has(TS_FLG.TS_XHR);
                public bool IsDoesNotMapIOPage => (Flags & TS_FLG.TS_IOP).Has(TS_FLG.TS_IOP);
                public bool IsCheckpointable => (Flags & TS_FLG.TS_CHK).Has(TS_FLG.TS_CHK);
                public bool IsInCompatabilityMode => (Flags & TS_FLG.TS_CMP).Has(TS_FLG.TS_CMP);
                public bool IsPriviledge => (Flags & TS_FLG.TS_PRV).Has(TS_FLG.TS_PRV);
                public bool IsNoSend => (Flags & TS_FLG.TS_NSD).Has(TS_FLG.TS_NSD);
                public bool IsSlaveTask => (Flags & TS_FLG.TS_SLV).Has(TS_FLG.TS_SLV);
                public bool IsGeneratesPostmortDump => (Flags & TS_FLG.TS_PMD).Has(TS_FLG.TS_PMD);
                public bool IsAncillaryControlProcessor => (Flags & TS_FLG.TS_ACP).Has(TS_FLG.TS_ACP);
                public bool IsNoHeader => (Flags & TS_FLG.TS_NHD).Has(TS_FLG.TS_NHD);
                public bool IsPositionIndependentCode => (Flags & TS_FLG.TS_PIC).Has(TS_FLG.TS_PIC);

                /// <summary>
                /// Runs once, before the first instance or static member use, after the static
                /// field initializers have run in textual order.
                /// </summary>
                static TaskLabel()
                {
                        MapperHelpers.StaticFieldsValueUpdater<TaskLabel>();
                }

                /// <summary>
                /// baseOffset shifts where mapping starts within data, with the default 0 meaning
                /// its first byte.
                /// </summary>
                public TaskLabel(Support.Interfaces.IArray<byte> data, long baseOffset = 0)
                {
                        MapperHelpers.OneWayMapper(this, data, baseOffset);
                }

                /// <summary>
                /// Emits the header fields first, then a Shared Regions heading, then the rest of
                /// the header. Only after BAPR does it add one block per shared region, opened and
                /// closed by a Library or Common line chosen by IsLibrary. Addresses print in
                /// octal, the two 64b-block sizes and BAPR in decimal and octal, and other values
                /// in decimal. Some, Flags2, BLRL, AME and LUNTable are not printed. SharedRegions
                /// must be non-null, since its Length is read.
                /// </summary>
                public String[] Dump()
                {
                        List<String> lines = new List<String>();

                        lines.Add(String.Empty);
                        lines.Add("  Label dump"); lines.Add(String.Empty);
                        lines.Add("    TaskName                       : " + TaskName);
                        lines.Add("    TaskPartitionName              : " + TaskPartitionName);
                        lines.Add("    BaseAddress                    : " + OctalConverters.Octal(BaseAddress));
                        lines.Add("    HighestWin0VirtualAddress      : " + OctalConverters.Octal(HighestWin0VirtualAddress));
                        lines.Add("    HighestVirtualAddress          : " + OctalConverters.Octal(HighestVirtualAddress));
                        lines.Add($"    LoadSizeIn64bBlocks            : {LoadSizeIn64bBlocks} {OctalConverters.Octal(LoadSizeIn64bBlocks)}");
                        lines.Add($"    MaximumSizeIn64bBlocks         : {MaximumSizeIn64bBlocks} {OctalConverters.Octal(MaximumSizeIn64bBlocks)}");
                        lines.Add("    OffsetIntoPartition            : " + OctalConverters.Octal(OffsetIntoPartition));
                        lines.Add($"    WindowBlocksCount              : {WindowBlocksCount}");
                        lines.Add($"    SysID                          : {SysID}");
                        lines.Add($"    SizeOfOverlaySegmentDescriptors: {SizeOfOverlaySegmentDescriptors}");
                        lines.Add($"    Flags                          : {Flags}");
                        lines.Add($"    CreationDate                   : {CreationDate}");
                        // Only a heading; the region entries themselves are appended after the
                        // last header field below.
                        lines.Add("      -> Shared Regions");
                        lines.Add($"    Priority                       : {Priority}");
                        lines.Add("    TransferAddress                : " + OctalConverters.Octal(TransferAddress));
                        lines.Add($"    TaskExtension                  : {TaskExtension}");
                        lines.Add($"    SegmentLoadListBlockNumber     : {SegmentLoadListBlockNumber}");
                        lines.Add($"    HeaderBlockNumber              : {HeaderBlockNumber}");

                        lines.Add($"    LabelBlockCount                : {LabelBlockCount}");

                        lines.Add(
                               $"    LUNCount                       : {LUNCount}");
                        lines.Add($"    ROImageRelativeBlockNumber     : {ROImageRelativeBlockNumber}");
                        lines.Add($"    ROImageLoadSize                : {ROImageLoadSizeIn64bBlocks}");
                        lines.Add($"    RODataSizeIn64bBlocks          : {RODataSizeIn64bBlocks}");
                        lines.Add($"    DataHeaderRelativeBlockNumber  : {DataHeaderRelativeBlockNumber}");
                        lines.Add($"    DataWin1HighVirtualAddress     : {DataWin1HighVirtualAddress}");
                        lines.Add($"    DataHighVirtualAddress         : {DataHighVirtualAddress}");
                        lines.Add($"    DataLoadSize                   : {DataLoadSize}");
                        lines.Add($"    DataMaxSize                    : {DataMaxSize}");
                        lines.Add($"    BAPR                           : {BAPR} {OctalConverters.Octal(BAPR)}");

                        // An empty SharedRegions array adds no region blocks, leaving just the
                        // closing lines.
                        for (int i = 0; i < SharedRegions.Length; i++)
                        {
                                lines.Add(String.Empty);
                                // The same type word opens the block and, prefixed with '/',
                                // closes it, so both lines always match.
                                String type = SharedRegions[i].IsLibrary ? "Library" : "Common";
                                lines.Add("   " + type + " Label dump");
                                lines.Add("       Name                    : " + SharedRegions[i].Name);
                                lines.Add("       BaseAddress             : " + OctalConverters.Octal(SharedRegions[i].BaseAddress));
                                lines.Add("       HighetFirstWinAddress   : " + OctalConverters.Octal(SharedRegions[i].HighestFirstWinAddress));
                                lines.Add("       HighestVirtualAddress   : " + OctalConverters.Octal(SharedRegions[i].HighestVirtualAddress));
                                lines.Add($"       LoadSizeIn64bBlocks     : {SharedRegions[i].LoadSizeIn64bBlocks}");
                                lines.Add($"       MaximumSizeIn64bBlocks  : {SharedRegions[i].MaximumSizeIn64bBlocks}");
                                lines.Add("       OffsetIntoPartition     : " + OctalConverters.Octal(SharedRegions[i].OffsetIntoPartition));
                                lines.Add($"       WindowBlocksCount       : {SharedRegions[i].WindowBlocksCount}");
                                lines.Add($"       SizeOfSegmentDescriptors: {SharedRegions[i].SizeOfSegmentDescriptors}");
                                lines.Add($"       Flags                   : {SharedRegions[i].Flags}");
                                lines.Add($"       CreationDate            : {SharedRegions[i].CreationDate}");
                                lines.Add("   /" + type + " Label dump");
                        }

                        // Closes the dump opened at the top and ends with an empty line, matching
                        // the leading blank.
                        lines.Add(" /Label dump"); lines.Add(String.Empty);

                        return lines.ToArray();
                }
        }
}
