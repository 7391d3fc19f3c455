/*
 * Block image made of a list of byte blocks of any length, kept in insertion order. Length,
 * flattening to one array and saving to a host file all walk the blocks in that order.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Common.FS.Images;
    using Ru.RenleRen.Types;

    using System;
    using System.Collections.Generic;
    using System.IO;

    public class SimpleBlocksImage : BlocksImage
    {
        private readonly List<SmartArray<byte>> blocks = new List<SmartArray<byte>>();

        public SmartArray<byte> this[int idx] { get => this.blocks[idx]; set => this.blocks[idx] = value; }

        public void Add(SmartArray<byte> block)
        {
            this.blocks.Add(block);
        }

        public override long BlocksCount => this.blocks.Count;

        public override long Length
        {
            get
            {
                // Sums the individual block lengths, which may differ; an image with no blocks has
                // length 0.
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
            byte[] array = new byte[this.Length];
            long position = 0;

            // Copies each block right after the previous one: blocks of 3 and 5 bytes fill
            // positions 0-2 and 3-7 of an 8-byte array.
            for(int idxSA = 0; idxSA < this.blocks.Count; idxSA++)
            {
                long len = this.blocks[idxSA].Length;

                for(int idxb = 0; idxb < len; idxb++)
                {
                    array[position + idxb] = this.blocks[idxSA][idxb];
                }

                position += len;
            }

            return array;
        }

        public override LongArray<byte> ToLongArray()
        {
            LongArray<byte> array = new LongArray<byte>(this.Length);
            long position = 0;

            // Same concatenation as ToArray, into a LongArray sized by the long Length.
            for(int idxSA = 0; idxSA < this.blocks.Count; idxSA++)
            {
                long len = this.blocks[idxSA].Length;

                for(int idxb = 0; idxb < len; idxb++)
                {
                    array[position + idxb] = this.blocks[idxSA][idxb];
                }

                position += len;
            }

            return array;
        }

        public override long Load(string path, long offset = 0L, long length = 0L)
        {
            throw new NotImplementedException("SimpleBlocksImage.Load");
        }

        public override void Save(string path, long fileOffset, long offset = 0L, long length = 0L)
        {
            throw new NotImplementedException("SimpleBlocksImage.Save");
        }

        public override void SaveAllBytes(string fname)
        {
            // A single block is written from its own ToArray, skipping the concatenation. Zero or
            // several blocks go through ToArray, so an empty image writes an empty file.
            if(this.blocks.Count != 1)
            {
                byte[] array = this.ToArray();

                File.WriteAllBytes(fname, array);
            }
            else
            {
                File.WriteAllBytes(fname, this.blocks[0].ToArray());
            }
        }
    }
}
