/*
 * Describes two memory layouts, a task header and a shared-region label block, as classes whose
 * fields carry MACRO-11 style layout directives. Each constructor hands the new object, a byte
 * array and a base offset to MapperHelpers.OneWayMapper, which fills the fields from the
 * attributes. Each static constructor runs StaticFieldsValueUpdater for its class before any
 * instance is built. The Set attributes move the location counter back, so some fields overlay
 * earlier bytes instead of following them.
 */
using System;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.EXEMC
{
    [Serializable]
    [Macro("HDRDF$")]
    public class TaskHeader
    {
        [Map("H.CSP:  .BLKW 1")]
        public UInt16 CurrentStackPointer;

        [Map("H.HDLN: .BLKW 1")]
        public UInt16 HeaderLength;

        [Map("H.EFLM: .BLKW 1")]
        public UInt16 EventFlagMask;


        /// <summary>
        /// The counter steps back one word, from offset 6 to 4, so SupervisorModeMappingMask and
        /// IDSpaceModeMappingMask share the word at offset 4 with EventFlagMask.
        /// </summary>
        [Set(".=.-2")]
        [Map("H.SMAP: .BLKB 1")]
        public Byte SupervisorModeMappingMask;


        [Map("H.DMAP: .BLKB 1")]
        public Byte IDSpaceModeMappingMask;

        [Map("H.FMAP: .BLKW 1")]
        public UInt16 H_FMAP;


        /// <summary>
        /// H_FMAP and EventFlagAddress both sit at offset 6 because the counter is moved back two
        /// bytes.
        /// </summary>
        [Set(".=.-2")]
        [Map("H.EFLA: .BLKW 1")]
        public UInt16 EventFlagAddress;


        [Map("H.CUIC: .BLKW 1")]
        public UIC CurrentUIC;

        [Map("H.DUIC: .BLKW 1")]
        public UIC DefaultUIC;

        [Map("H.IPS:  .BLKW 1")]
        public UInt16 InitialPS;


        [Map("H.IPC:  .BLKW 1")]
        public UInt16 InitialPC;

        [Map("H.ISP:  .BLKW 1")]
        public UInt16 InitialSP;

        [Map("H.ODVA: .BLKW 1")]
        public UInt16 ODTSSTVectorAddress;

        [Map("H.ODVL: .BLKW 1")]
        public UInt16 ODTSSTVectorLength;

        [Map("H.TKVA: .BLKW 1")]
        public UInt16 TaskSSTVectorAddress;

        [Map("H.TKVL: .BLKW 1")]
        public UInt16 TaskSSTVectorLength;

        [Map("H.PFVA: .BLKW 1")]
        public UInt16 PowerFailASTControlBlock;

        [Map("H.FPVA: .BLKW 1")]
        public UInt16 FloatingPointASTControlBlock;

        [Map("H.RCVA: .BLKW 1")]
        public UInt16 ReceiveASTControlBlock;

        [Map("H.EFSV: .BLKW 1")]
        public UInt16 EventFlagContextAddress;

        [Map("H.FPSA: .BLKW 1")]
        public UInt16 FloatingPointContextAddress;

        [Map("H.WND:  .BLKW 1")]
        public UInt16 PointerToNumberOfWindowBlock;

        [Map("H.DSW:  .BLKW 1")]
        public UInt16 DirectiveStatusWord;

        [Map("H.FCS:  .BLKW 1")]
        public UInt16 FCSImpureStorageAddress;

        [Map("H.FORT: .BLKW 1")]
        public UInt16 FORTRANImpureStorageAddress;

        [Map("H.OVLY: .BLKW 1")]
        public UInt16 OverlayImpureStorageAddress;

        [Map("H.VEXT: .BLKW 1")]
        public UInt16 ImpureVectorsAddress;

        [Map("H.SPRI: .BLKB 1")]
        public Byte SwappingPriority;

        [Map("H.NML:  .BLKB 1")]
        public Byte MailboxLUN;

        [Map("H.RRVA: .BLKW 1")]
        public UInt16 ReceiveByReferenceASTControlBlock;

        [Map("H.X25:  .BLKB 1")]
        public Byte X25;

        [Map("H.RES1: .BLKB 1")]
        public Byte H_Reserved1;

        [Map("H.RES2: .BLKW 1")]
        public UInt16 H_Reserved2;

        [Map("H.LUTE: .BLKW 1")]
        public UInt16 H_LUTE;

        [Map("H.GARD: .BLKW 1")]
        public UInt16 HeaderGuardWordPointer;


        [Map("H.NLUN: .BLKW 1")]
        public UInt16 NumberOfLUNs;

        /// <summary>
        /// The ?H.NLUN operand ties the table length to the count held in NumberOfLUNs. That count
        /// must come before the table, and every field after it sits at an offset that depends on
        /// the count.
        /// </summary>
        [Map("H.LUN:  .BLKC ?H.NLUN")]
        public LUNDescriptor[] LUNTable;


        [Map("H.NWIN: .BLKW 1")]
        public UInt16 NumberOfWindows;

        /// <summary>
        /// As with the LUN table, the window count is held in NumberOfWindows, so the saved
        /// register fields below move with it.
        /// </summary>
        [Map("H.WIN:  .BLKC ?H.NWIN")]
        public WindowBlock[] WindowBlocks;

        [Map("H.CPS:  .BLKW 1")]
        public UInt16 CurrentPS;

        [Map("H.CPC:  .BLKW 1")]
        public UInt16 CurrentPC;

        [Map("H.CR5:  .BLKW 1")]
        public UInt16 CurrentR5;

        [Map("H.CR4:  .BLKW 1")]
        public UInt16 CurrentR4;

        [Map("H.CR3:  .BLKW 1")]
        public UInt16 CurrentR3;


        /// <summary>
        /// The counter goes back four bytes, so the two Radix-50 words of Ident overlay CurrentR4
        /// and CurrentR3, giving up to six characters.
        /// </summary>
        [Set(".=.-4")]
        [Map("H.IDENT:.BLKW 2", type: PDP11Type.Radix50, byteOrder: ByteOrder.BigWordEndian)]
        public String Ident;


        [Map("H.CR2:  .BLKW 1")]
        public UInt16 CurrentR2;

        [Map("H.CR1:  .BLKW 1")]
        public UInt16 CurrentR1;


        /// <summary>
        /// This second H.IDENT mapping overlays CurrentR2 and CurrentR1 in the same way, so
        /// TaskName and those register fields read the same bytes.
        /// </summary>
        [Set(".=.-4")]
        [Map("H.IDENT:.BLKW 2", type: PDP11Type.Radix50, byteOrder: ByteOrder.BigWordEndian)]
        public String TaskName;

        [Map("H.CR0:  .BLKW 1")]
        public UInt16 CurrentR0;

        [Map("H.GRD:  .BLKW 1")]
        public UInt16 HeaderGuardWord;


        static TaskHeader() => MapperHelpers.StaticFieldsValueUpdater<TaskHeader>();

        /// <summary>
        /// baseOffset defaults to 0, so a header at the start of the array needs no offset.
        /// </summary>
        public TaskHeader(IArray<Byte> data, Int64 baseOffset = 0) => MapperHelpers.OneWayMapper(this, data, baseOffset);
    }

    [Serializable]
    [Macro("LBLDF$")]
    public class SharedRegion
    {
        static SharedRegion() => MapperHelpers.StaticFieldsValueUpdater<SharedRegion>();

        /// <summary>
        /// Unlike TaskHeader, the caller must always give the offset of the label block.
        /// </summary>
        public SharedRegion(IArray<Byte> data, Int64 baseOffset) => MapperHelpers.OneWayMapper(this, data, baseOffset);


        /// <summary>
        /// Two Radix-50 words hold up to six characters. The byte order here is LittleByteEndian,
        /// unlike the BigWordEndian used by the task header names.
        /// </summary>
        [Map("R$LNAM: .BLKW 2", type: PDP11Type.Radix50, byteOrder: ByteOrder.LittleByteEndian)]
        public String Name = String.Empty;


        [Map("R$LSA:  .BLKW 1")]
        public UInt16 BaseAddress;

        [Map("R$LHGV: .BLKW 1")]
        public UInt16 HighestFirstWinAddress;

        [Map("R$LMXV: .BLKW 1")]
        public UInt16 HighestVirtualAddress;


        [Map("R$LLDZ: .BLKW 1")]
        public UInt16 LoadSizeIn64bBlocks;


        [Map("R$LMXZ: .BLKW 1")]
        public UInt16 MaximumSizeIn64bBlocks;


        [Map("R$LOFF: .BLKW 1")]
        public UInt16 OffsetIntoPartition;


        [Map("R$LWND: .BLKW 1")]
        public UInt16 WindowBlocksCount;


        [Map("R$LSEG: .BLKW 1")]
        public UInt16 SizeOfSegmentDescriptors;


        [Map("R$LFLG: .BLKW 1")]
        public LD_FLG Flags;

        [Map("R$LDAT: .BLKW 3")]
        public RSXDate CreationDate;
        /// <summary>
        /// The label takes no space and marks offset 28, that is 4 bytes of name, nine one-word
        /// fields and three date words. The field is static readonly with no initializer, so only
        /// the static constructor's helper can set it.
        /// </summary>
        [Map("R$LSIZ:")]
        public static readonly UInt16 Length;

        /// <summary>
        /// Each flag property below tests a single LD_FLG bit in Flags with Has, and does no other
        /// decoding.
        /// </summary>
        public Boolean IsLibrary => Flags.Has(LD_FLG.LD_TYP);
        public Boolean IsPositionIndependentCode => Flags.Has(LD_FLG.LD_REL);
        public Boolean IsSupervisorModeLibrary => Flags.Has(LD_FLG.LD_SUP);
        public Boolean HasMemoryResidentOverlays => Flags.Has(LD_FLG.LD_RES);
        public Boolean IsClusterPart => Flags.Has(LD_FLG.LD_CLS);
        public Boolean IsAPRReserved => Flags.Has(LD_FLG.LD_RSV);
        public Boolean IsRWAccessIntention => Flags.Has(LD_FLG.LD_ACC);
    }
}
