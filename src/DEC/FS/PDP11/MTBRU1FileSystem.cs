/*
 * Presents a BRU backup set stored as variable-length tape records. ReadSet pulls every record of
 * the image into a list, with tape marks as null, and hands it to BRU1BackupSet.FromTapeRecords.
 * WriteSet rewinds and writes the set's records back, turning null entries into tape marks.
 * NewFile and NewUfd give the base class tape-specific file and directory objects.
 */
using System;
using System.Collections.Generic;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Types;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    /// <summary>
    /// BRU backup set on tape: VOL1, NOBOOT, HDR1, HDR2, *TM*, the set's records, *TM*, EOF1, EOF2, *TM*, *TM*
    /// </summary>
    public class MTBRU1FileSystem : BRU1BaseFileSystem
    {
        private readonly MTBRU1FSInfo fsInfo;

        public MTBRU1FileSystem(IInformator pInformator, MTBRU1FSInfo pFSInfo, bool pIsReadonly, BlocksImage pImageData,
            BoolArray pChangedBlocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
            : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
        {
            fsInfo = pFSInfo;
            Init();
        }

        /// <summary>
        /// The base image is cast on each use, so an image that is not a VariableSizeBlocksImage
        /// throws InvalidCastException here.
        /// </summary>
        private VariableSizeBlocksImage Tape => (VariableSizeBlocksImage)base.Image;

        protected override string MediumName => "tape";

        protected override BRU1BackupSet ReadSet(out string error)
        {
            List<byte[]> records = new List<byte[]>();
            for (long blkN = 0; blkN < Tape.BlocksCount; blkN++)
            {
                SmartArray<byte> record = Tape[blkN];
                // A tape mark is stored as null and a missing record as an empty array, so list
                // positions stay aligned with block numbers; WriteSet treats null the same way.
                records.Add(Tape.IsEndOfFile ? null : record.IsNotNull() ? record.ToArray() : Array.Empty<byte>());
            }
            return BRU1BackupSet.FromTapeRecords(records, out error);
        }

        protected override StatusCode WriteSet(BRU1BackupSet set)
        {
            // Writing always starts at the beginning of the tape, so the set replaces everything
            // the image held.
            Tape.Rewind();
            foreach (byte[] record in set.TapeRecords())
            {
                if (record.IsNull())
                {
                    Tape.WriteEndOfFile();
                }
                else
                {
                    Tape.Write(new SmartArray<byte>(record));
                }
            }
            return StatusCode.OK;
        }

        protected override BFile NewFile(BRU1SetFile setFile, UserFilesDirectory ufd)
        {
            // The directory is also recorded in the header's Refs; the cast throws if ufd is not
            // an MTBRU1Ufd.
            MTBRU1FileHeaderWithRef header = new MTBRU1FileHeaderWithRef(new SmartArray<byte>(setFile.Header));
            header.Refs.Add((MTBRU1Ufd)ufd);
            return new MTBRU1File(this)
            {
                Header = header,
                FileId = setFile.FileNumber,
                FileSeqId = setFile.FileSeq,
                FileThrdId = 0,
                BlkCount = (uint)setFile.Blocks,
            };
        }

        protected override UserFilesDirectory NewUfd(string directoryName) => new MTBRU1Ufd(this, directoryName);
    }
}
