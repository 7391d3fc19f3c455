/*
 * Block image whose blocks are lines of text, filled from strings or from bytes decoded with
 * BytesWithBOMsToStrings. Its byte views encode every line as UTF-16 little-endian followed by the
 * platform newline, and SaveAllBytes writes the lines as a UTF-16 text file.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Common.FS.Images;
    using Ru.RenleRen.Helpers;
    using Ru.RenleRen.Types;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class StringBlocksImage : BlocksImage
    {
        /// <summary>
        /// Encoding.Unicode is UTF-16, which uses two bytes per char, so char counts convert to
        /// byte counts by this factor.
        /// </summary>
        private const int charSize = 2; // UNICODE Character Size

        /// <summary>
        /// The newline is encoded once with the same encoding as the lines, so \r\n becomes 4 bytes
        /// and \n becomes 2.
        /// </summary>
        private readonly byte[] newLine = System.Text.Encoding.Unicode.GetBytes(Environment.NewLine);
        private readonly List<string> blocks = new List<string>();

        public string this[int idx] { get => this.blocks[idx]; set => this.blocks[idx] = value; }

        public void Add(byte[] block)
        {
            string[] lines = StringHelpers.BytesWithBOMsToStrings(block);

            this.Add(lines);
        }

        public void Add(List<string> pBlocks)
        {
            foreach(var block in pBlocks)
            {
                this.blocks.Add(block);
            }
        }

        public void Add(string[] pBlocks)
        {
            foreach(var block in pBlocks)
            {
                this.blocks.Add(block);
            }
        }

        public void Add(string block)
        {
            this.blocks.Add(block);
        }

        public long StringCount => this.blocks.Count;

        public override long BlocksCount => this.blocks.Count;

        /// <summary>
        /// Counts chars, not bytes, and excludes newlines; the byte views scale it by charSize and
        /// add the newline bytes themselves.
        /// </summary>
        public override long Length
        {
            get
            {
                long length = 0L;

                for(int i = 0; i < this.blocks.Count; i++)
                {
                    length += this.blocks[i].Length;
                }

                return length;
            }
        }

        public override byte[] ToArray()
        {
            // Worked size for lines AB and C with a \r\n newline: 3 chars * 2 + 2 lines * 4 = 14
            // bytes. Every line, the last included, is followed by a newline.
            byte[] array = new byte[(this.Length * charSize) + (this.blocks.Count * this.newLine.Length)];
            long position = 0;

            for(int idxS = 0; idxS < this.blocks.Count; idxS++)
            {
                byte[] ub = Encoding.Unicode.GetBytes(this.blocks[idxS]);
                long len = ub.Length;

                for(int idxb = 0; idxb < len; idxb++)
                {
                    array[position + idxb] = ub[idxb];
                }

                position += len;

                for(int i = 0; i < this.newLine.Length; i++)
                {
                    array[position + i] = this.newLine[i];
                }

                position += this.newLine.Length;
            }

            return array;
        }

        public override LongArray<byte> ToLongArray()
        {
            // Same layout and size as ToArray, built into a LongArray.
            LongArray<byte> array = new LongArray<byte>((this.Length * charSize) + (this.blocks.Count * this.newLine.Length));
            long position = 0;

            for(int idxS = 0; idxS < this.blocks.Count; idxS++)
            {
                byte[] ub = Encoding.Unicode.GetBytes(this.blocks[idxS]);
                long len = ub.Length;

                for(int idxb = 0; idxb < len; idxb++)
                {
                    array[position + idxb] = ub[idxb];
                }

                position += len;

                for(int i = 0; i < this.newLine.Length; i++)
                {
                    array[position + i] = this.newLine[i];
                }

                position += this.newLine.Length;
            }

            return array;
        }

        /// <summary>
        /// Returns a copy of the line list as an array.
        /// </summary>
        public string[] ToStrings()
        {
            return this.blocks.ToArray();
        }

        public override long Load(string path, long offset = 0L, long length = 0L)
        {
            throw new NotImplementedException("StringBlocksImage.Load");
        }

        public override void Save(string path, long fileOffset, long offset = 0L, long length = 0L)
        {
            throw new NotImplementedException("StringBlocksImage.Save");
        }

        public override void SaveAllBytes(string fname)
        {
            // Writes the lines through File.WriteAllLines with Encoding.Unicode, which also emits
            // the UTF-16 byte order mark that ToArray does not produce.
            File.WriteAllLines(fname, this.blocks, Encoding.Unicode);
        }
    }
}
