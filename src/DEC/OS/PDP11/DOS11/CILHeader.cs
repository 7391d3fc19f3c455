/*
 * Describes a DOS-11 CIL header, under the .CILHD macro name, as public fields that each carry a
 * Map attribute giving its assembler label, its .BLKB or .BLKW size, its PDP11Type and
 * little-endian byte order. The static constructor runs StaticFieldsValueUpdater once for the
 * type, before any instance exists. Each instance constructor then passes itself, the source byte
 * array and the start offset to OneWayMapper. RAWData and COMDs carry no Map attribute, so they
 * lie outside that attributed layout.
 */
using System;

using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Converters;


namespace Ru.RenleRen.DEC.OS.PDP11.DOS11
{
        [Serializable]
        [Macro(".CILHD")]
        public class CILHeader
        {
                [Map(".CLCOD: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public byte Code;

                [Map(".CLLEN: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public byte Length;

                /// <summary>
                /// Spans two words (.BLKW 2), unlike the single-word date below; DOS11Time joins
                /// two words into one 32-bit value when built from a word array.
                /// </summary>
                [Map(".CHTIM: .BLKW 2", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public DOS11Time Time;

                [Map(".CHDAT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public DOS11Date Date;

                [Map(".CHBSZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 BlockSize;

                [Map(".CHIMC: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 ImageCount;

                [Map(".CHHSZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 HeaderSize;

                [Map(".CHFS0: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 FileSize0;

                [Map(".CHFS1: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 FileSize1;

                [Map(".CHFS2: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 FileSize2;

                [Map(".CHFS3: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
                public UInt16 FileSize3;

                public SmartArray<byte> RAWData;

                public COMD[] COMDs;

                static CILHeader()
                {
                        MapperHelpers.StaticFieldsValueUpdater<CILHeader>();
                }

                public CILHeader(Support.Interfaces.IArray<byte> data, long baseOffset = 0)
                {
                        MapperHelpers.OneWayMapper(this, data, baseOffset);
                }

        }
}
