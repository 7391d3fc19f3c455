/*
 * Defines the in-memory form of an ODS-1 file: a header subclass that also keeps a list of
 * directory records, and a file entry that reads its metadata from that header. Record type and
 * record attributes with values outside the known range are reported as undefined. A highest block
 * or end-of-file block of zero is replaced by a value derived from the header length. The four
 * stream properties store and return streams of each kind through the inherited Streams
 * collection.
 */
using System.Collections.Generic;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    public class ODS1FileHeaderWithRef : ODS1FileHeader
    {
        /// <summary>
        /// Starts empty for every header built here.
        /// </summary>
        public List<ODS1Ufd> Refs = new();

        public ODS1FileHeaderWithRef(IArray<byte> data, int baseOffset = 0) :
                    base(data, baseOffset)
        { }
    }

    public class ODS1File : BFile
    {
        public bool IsDirectory;
        public ODS1FileHeaderWithRef Header;
        public ushort FileId;
        public ushort FileSeqId;
        public ushort FileThrdId;
        public ushort status;
        public uint BlkNum;
        public uint BlkCount;

        public ODS1File(BFileSystem parent) : base(parent)
        {
            // New entries get version ";1" and zero block number and block count until changed.
            Version = ";1";
            BlkNum = 0u;
            BlkCount = 0u;
        }

        public string FileOwner => Header.H_FOWN.UserIdentificationCode;

        public string FileProtection => Header.H_FPRO.Protection;

        public byte[] FileAttributes => Header.H_UFAT;

        public RecordTypes FileRecordType
        {
            get
            {
                // Any format above R_COM is treated as unknown and reported as R_UND.
                return Header.H_DUFAT.Format > RecordTypes.R_COM ? RecordTypes.R_UND : Header.H_DUFAT.Format;
            }
        }

        public RecordAttributes FileRecordAttributes
        {
            get
            {
                // Any attribute value above FA_SP is reported as FD_UND.
                return Header.H_DUFAT.F_RATT > RecordAttributes.FA_SP ? RecordAttributes.FD_UND : Header.H_DUFAT.F_RATT;
            }
        }

        public ushort RecordSize => Header.H_DUFAT.F_RSIZ;

        public uint HighestBlockNo
        {
            get
            {
                // A zero F_HIBK falls back to the header length: with F_HIBK 0 and Length 5 the
                // result is 5.
                return Header.H_DUFAT.F_HIBK == 0 ? Header.Length : Header.H_DUFAT.F_HIBK;
            }
        }

        public uint EOFBlockNo
        {
            get
            {
                // A zero F_EFBK yields the block after the last one: with Length 5 the result is
                // 6.
                return Header.H_DUFAT.F_EFBK == 0 ? Header.Length + 1u : Header.H_DUFAT.F_EFBK;
            }
        }

        public ushort FirstFreeByte => Header.H_DUFAT.F_FFBY;

        public long EffectiveLength => Header.EffectiveLength;

        public ushort RevisionNo => Header.I_RVNO;

        public ODS1DateTime RevisionDate => Header.I_RVDTTI;

        public ODS1DateTime ExpirationDate => Header.I_EXDT;

        public BFixedBlocksSizeStream DataStream
        {
            // Each getter looks the stream up by its kind and casts it to BFixedBlocksSizeStream,
            // while the setter passes only the stream itself to AddStream.
            get { return (BFixedBlocksSizeStream) Streams.GetStream(Stream.Data); }
            set { Streams.AddStream(value); }
        }

        public BFixedBlocksSizeStream HeaderStream
        {
            get { return (BFixedBlocksSizeStream) Streams.GetStream(Stream.Header); }
            set { Streams.AddStream(value); }
        }

        public BFixedBlocksSizeStream ImageStream
        {
            get { return (BFixedBlocksSizeStream) Streams.GetStream(Stream.Image); }
            set { Streams.AddStream(value); }
        }

        public BFixedBlocksSizeStream BinaryStream
        {
            get { return (BFixedBlocksSizeStream) Streams.GetStream(Stream.Binary); }
            set { Streams.AddStream(value); }
        }
    }
}
