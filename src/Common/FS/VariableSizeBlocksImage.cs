/*
 * Keeps a tape image as records in two parts: a fixed part parsed from loaded bytes into a TAPe,
 * then a variable part (TAPe_S) that takes new writes. Block numbers run through the fixed part
 * first and then the variable part. The block indexer reads and writes records while advancing a
 * running byte offset. Read, Write and WriteEndOfFile step from the position set by Rewind,
 * updating CurrentBlock, the offset and the end-of-file, end-of-tape and error flags. ToArray and
 * ToLongArray concatenate record data, and Save writes each record's own ToArray output.
 */
using System;
using System.IO;
using Ru.RenleRen.Types;

using static Ru.RenleRen.Helpers.GenericHelpers;
using static Ru.RenleRen.Helpers.TraitHelpers;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;

namespace Ru.RenleRen.Common.FS
{
    public class VariableSizeBlocksImage : BlocksImage
    {
        #region Fields

        TAPe fixedPart;
        /// <summary>
        /// Count of fixed records still in use; a write inside the fixed part lowers it, hiding the
        /// later fixed records.
        /// </summary>
        long fixedPartCount;

        TAPe_S variablePart;
        /// <summary>
        /// The list may hold more records after an overwrite, but only this many are read, exported
        /// or saved.
        /// </summary>
        long variablePartCount;

        /// <summary>
        /// Index of the next block to read or write; CurrentBlockNum reports one less.
        /// </summary>
        long currentBlockNum;

        long currentOffset;

        /// <summary>
        /// Running byte position, advanced by the record's FullLength on every indexer use;
        /// currentOffset is the snapshot shown by Offset, and -1 after Rewind.
        /// </summary>
        long offset;

        #endregion

        #region Constructors

        /// <summary>
        /// Generate from the tape image 
        /// </summary>
        /// <param name="buf">the tape image</param>
        public VariableSizeBlocksImage(byte[] buf)
        {
            var sa = new SmartArray<byte>(buf);
            // Parses the bytes into the fixed part; Init then adds an empty variable part and
            // rewinds.
            this.InitFixed(sa);
            this.Init();
        }

        public VariableSizeBlocksImage()
        {
            this.InitFixed();
            this.Init();
        }
        #endregion

        #region Private member methods

        void InitFixed(SmartArray<byte> data = null)
        {
            if (data.IsNotNull())
            {
                this.fixedPart = new TAPe(data, 0);
                this.fixedPartCount = fixedPart.Tape.Length;
            }
            else
            {
                this.fixedPart = null;
                this.fixedPartCount = 0;
            }
        }
        void Init()
        {
            variablePart = new TAPe_S();
            variablePartCount = 0;
            Rewind();
        }

        #endregion

        #region Public member properties

        public override long BlocksCount => this.fixedPartCount + this.variablePartCount;

        /// <summary>
        /// fixedPart is null after the parameterless constructor, so only the variable part counts
        /// then.
        /// </summary>
        public override long Length => (fixedPart.IsNotNull() ? fixedPart.TapeSize : 0) + variablePart.TapeSize;

        public long CurrentBlockNum => this.currentBlockNum - 1;

        public long Offset => this.currentOffset;
        #endregion

        #region Public member methods

        /// <summary>
        /// IsEndOfFile is not reset here.
        /// </summary>
        public void Rewind()
        {
            this.IsError = false;

            this.currentBlockNum = 0;
            this.CurrentBlock = null;
            this.currentOffset = -1;
            this.offset = 0;
        }
        /// <summary>
        /// With three blocks, three Reads return blocks 0 to 2; a fourth sets CurrentBlock to null
        /// and, since CurrentBlockNum is then 3, sets IsError; a fifth also sets IsEndOfFile.
        /// currentOffset is taken before the indexer moves offset past the record, so Offset is
        /// where the record starts.
        /// </summary>
        public void Read()
        {

            if (!this.IsEndOfTape)
            {
                if (this.currentBlockNum < this.BlocksCount)
                {
                    this.currentOffset = this.offset;
                    this.CurrentBlock = this[this.currentBlockNum];
                }
                else
                {
                    this.CurrentBlock = null;
                }
                this.currentBlockNum++;
            }
            else
            {
                this.CurrentBlock = null;
                this.IsEndOfFile = true;
            }
            this.IsError = this.IsEndOfTape;
        }
        /// <summary>
        /// By the indexer's rules this drops any counted records after the written one; Offset then
        /// reports the position just past the written record, unlike Read.
        /// </summary>
        public void Write(SmartArray<byte> newBlock)
        {
            this[this.currentBlockNum] = newBlock;
            this.currentBlockNum++;
            this.currentOffset = this.offset;
        }
        /// <summary>
        /// Stores a record built from null, advancing as Write does.
        /// </summary>
        public void WriteEndOfFile()
        {
            this[this.currentBlockNum] = null;
            this.currentBlockNum++;
            this.currentOffset = this.offset;
        }
        #endregion

        #region Public properties

        public SmartArray<byte> CurrentBlock { get; private set; }
        public bool IsBeginOfTape => this.currentBlockNum == 0;
        /// <summary>
        /// Uses the last handled block, so it turns true only after a Read has gone one past the
        /// last block.
        /// </summary>
        public bool IsEndOfTape => this.CurrentBlockNum >= this.BlocksCount;
        public bool IsEndOfFile { get; private set; }
        public bool IsError { get; private set; }
        #endregion



        /// <summary>
        /// Accessor to fixed in size blocks (data)
        /// </summary>
        public SmartArray<byte> this[long blkN]
        {
            // Reading has side effects: IsEndOfFile takes the record's tape-mark flag and offset
            // grows by FullLength, so reading a block twice advances offset twice.
            get
            {
                SmartArray<byte> value;
                if (blkN < this.fixedPartCount)
                {
                    this.IsEndOfFile = this.fixedPart.Tape[blkN].IsTapeMark;
                    this.offset += this.fixedPart.Tape[blkN].FullLength;
                    value = this.fixedPart.Tape[blkN].Data;
                }
                else
                {
                    var blkVN = blkN - this.fixedPartCount;
                    this.IsEndOfFile = this.variablePart.Tape[(int)blkVN].IsTapeMark;
                    this.offset += this.variablePart.Tape[(int)blkVN].FullLength;
                    value = this.variablePart.Tape[(int)blkVN].Data;
                }
                return value;
            }
            // With 5 fixed records and an empty variable part, writing block 3 cuts fixedPartCount
            // to 3 and appends at variable index 0, making BlocksCount 4.
            set
            {
                if (blkN < this.fixedPartCount)
                {
                    this.fixedPartCount = blkN;
                }
                var blkVN = blkN - this.fixedPartCount;
                // Overwriting sets the count to just past the written record, dropping later ones;
                // a write more than one past the counted end throws.
                if (blkVN < this.variablePart.Tape.Count)
                {
                    this.variablePart.Tape[(int)blkVN] = new TAPRecord(value);
                    this.variablePartCount = blkVN + 1;
                }
                else if (blkVN > this.variablePartCount)
                {
                    throw new ArgumentException($"write attempt past end of tape: {blkN} vs {this.BlocksCount}");
                }
                else
                {
                    this.variablePart.Tape.Add(new TAPRecord(value));
                    this.variablePartCount++;
                }
                // In both branches, variablePartCount - 1 is the record just written.
                this.offset += this.variablePart.Tape[(int)(this.variablePartCount - 1)].FullLength;
            }
        }
        /// <summary>
        /// Convert the disk image to a byte array
        /// </summary>
        /// <returns>a byte array containing the disk image</returns>
        public override byte[] ToArray()
        {
            // Null Data counts as empty; only each counted record's Data bytes are copied, first
            // summing lengths, then copying end to end.
            long l = 0L;
            for (int i = 0; i < fixedPartCount; i++)
            {
                l += this.fixedPart.Tape[i].Data?.Length ?? 0;
            }
            for (int i = 0; i < variablePartCount; i++)
            {
                l += this.variablePart.Tape[i].Data?.Length ?? 0;
            }
            byte[] buf = new byte[l];
            l = 0;
            for (int i = 0; i < fixedPartCount; i++)
            {
                long ll = this.fixedPart.Tape[i].Data?.Length ?? 0;
                for (int j = 0; j < ll; j++)
                {
                    buf[l + j] = this.fixedPart.Tape[i].Data[j];
                }
                l += ll;
            }

            for (int i = 0; i < variablePartCount; i++)
            {
                long ll = this.variablePart.Tape[i].Data?.Length ?? 0;
                for (int j = 0; j < ll; j++)
                {
                    buf[l + j] = this.variablePart.Tape[i].Data[j];
                }
                l += ll;
            }
            return buf;
        }

        public override LongArray<byte> ToLongArray()
        {
            long l = 0L;
            for (int i = 0; i < fixedPartCount; i++)
            {
                l += this.fixedPart.Tape[i].Data?.Length ?? 0;
            }
            for (int i = 0; i < variablePartCount; i++)
            {
                l += this.variablePart.Tape[i].Data?.Length ?? 0;
            }
            var buf = new LongArray<byte>(l);
            l = 0;
            for (int i = 0; i < fixedPartCount; i++)
            {
                long ll = this.fixedPart.Tape[i].Data?.Length ?? 0;
                for (int j = 0; j < ll; j++)
                {
                    buf[l + j] = this.fixedPart.Tape[i].Data[j];
                }
                l += ll;
            }

            for (int i = 0; i < variablePartCount; i++)
            {
                long ll = this.variablePart.Tape[i].Data?.Length ?? 0;
                for (int j = 0; j < ll; j++)
                {
                    buf[l + j] = this.variablePart.Tape[i].Data[j];
                }
                l += ll;
            }
            return buf;
        }


        /// <summary>
        /// A length of 0 or a range past the end both read to end of file: with a 1000-byte file
        /// and offset 200, lengths 0 and 900 both read 800 bytes. A short read throws. Only the
        /// fixed part is replaced; the variable part and position stay. The whole file length is
        /// returned.
        /// </summary>
        public override long Load(string path, long offset = 0L, long length = 0)
        {
            long rLen;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    if (br.BaseStream.Length < offset + length)
                    {
                        length = br.BaseStream.Length - offset;
                    }
                    br.BaseStream.Seek(offset, SeekOrigin.Begin);
                    if (length == 0)
                    {
                        length = br.BaseStream.Length - offset;
                    }
                    var buf = new LongArray<byte>(length);
                    rLen = LongArrayReadWrite.Read(br, buf, 0, length, false, null);
                    if (rLen != length)
                    {
                        throw new IOException("'" + path + "' read error");
                    }
                    InitFixed(new SmartArray<byte>(buf));
                    rLen = (int)br.BaseStream.Length;
                }
            }
            return rLen;
        }
        /// <summary>
        /// Recreates the file and writes every counted fixed record, then every counted variable
        /// record.
        /// </summary>
        public override void Save(string path, long fileOffset, long offset = 0L, long length = 0)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Seek(0, SeekOrigin.Begin);
                    if (fixedPartCount > 0)
                    {
                        for (int i = 0; i < fixedPartCount; i++)
                        {
                            bw.Write(fixedPart.Tape[i].ToArray());
                        }
                    }
                    if (variablePartCount > 0)
                    {
                        for (int i = 0; i < variablePartCount; i++)
                        {
                            bw.Write(variablePart.Tape[i].ToArray());
                        }
                    }
                    bw.Close();
                    fs.Close();
                }
            }
        }

        public override void SaveAllBytes(string fname)
        {
            throw new NotImplementedException("VariableSizeBlocksImage.SaveAllBytes");
        }


    }
}
