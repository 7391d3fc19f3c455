/*
 * Adds the XXDP variant of the DOS-11 file system. XXDPFSInfo wraps its Creator method in an
 * IBFSCreator, and that method builds an XXDPFileSystem over the given block image, change flags
 * and bad-block list, passing itself as the file system info. XXDPFileSystem keeps the
 * DOS11FileSystem storage handling and overrides only its identity, the FileOrder pattern list
 * from XXDPConsts and the Dir listing, which formats each file line through DirectoryEntryAsText.
 */
using System;
using System.IO;
using System.Linq;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.DEC.Common.PDP11;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    public static class XXDPConsts
    {
        // @formatter:off
        // ReSharper disable StringLiteralTypo
        public static readonly string[]     XXDPFileOrder                                                           = { MetaFiles.Get(MetaFileTypes.VolumeInfo).RegExpressionName
                                                                                                                      , MetaFiles.Get(MetaFileTypes.BootBlock)  .RegExpressionName
                                                                                                                      , MetaFiles.Get(MetaFileTypes.Monitor)    .RegExpressionName
                                                                                                                      , @"XXDPSM\.SYS"
                                                                                                                      , @"XXDPXM\.SYS"
                                                                                                                      , @"DRSSM\.SYS" 
                                                                                                                      , @"DRSXM\.SYS" 
                                                                                                                      , @".*\.SYS"
                                                                                                                      , @"START\..*"
                                                                                                                      , @"HELP\..*"
                                                                                                                      , @".*\.CCC"
                                                                                                                      , @".*\.BIC"
                                                                                                                      , @".*\.BIN"
                                                                                                                      };
        // ReSharper enable StringLiteralTypo
        // @formatter:on
    }


    public class XXDPFSInfo : DOS11FSInfo
    {
        #region public and internal properties, indexers

        public override FileSystem FileSystem => FileSystem.XXDP;

        public override IBFSCreator FSCreator => fsCreator;

        #endregion

        #region Constructors

        public XXDPFSInfo(Device parentDevice) : base(parentDevice)
        {
            // FSCreator hands out this delegate, so file systems built through it are
            // XXDPFileSystem instances tied to this info object.
            fsCreator = new IBFSCreator(Creator);
        }

        #endregion


        #region public methods

        public XXDPFileSystem Creator(
            IInformator                pInformator,
            Boolean                    isReadonly,
            BlocksImage                data,
            BoolArray                  changedBlocksFlags,
            BadBlockInfo[]             badBlocks,
            bool                    pIsDDMayBePatched
        )
        {
            return new XXDPFileSystem(pInformator, this, isReadonly, data, changedBlocksFlags, badBlocks, pIsDDMayBePatched);
        }

        #endregion
    }

    public class XXDPFileSystem : DOS11FileSystem
    {
        #region Constructors

        public XXDPFileSystem(
            IInformator                pInformator,
            DOS11FSInfo                pFSInfo,
            Boolean                    pIsReadonly,
            BlocksImage                pImage_data,
            BoolArray                  pChangedblocks,
            BadBlockInfo[]             badBlocks,
            bool                    pIsDDMayBePatched
        ) : base(pInformator, pFSInfo, pIsReadonly, pImage_data, pChangedblocks, badBlocks, pIsDDMayBePatched)
        {
        }

        #endregion

        #region public and internal properties, indexers

        public override FileSystem FileSystem => FileSystem.XXDP;

        #endregion

        #region public methods

        public override void Dir(TextWriter stream)
        {
            // The diagnostic listing comes first, then a blank line, then one section per
            // qualifying user directory, then the free block total.
            DiagDir(stream);
            stream.WriteLine();

            foreach (UserFilesDirectory dir in MFD.Directories.Cast<UserFilesDirectory>())
            {
                if (dir.IsMetaDirectory == false)
                {
                    // A directory with an empty name and no files is skipped, while a named one
                    // prints its header even when it holds no files.
                    if (dir.SimpleDirectoryName.IsNotNullOrEmpty() ||
                        (dir.Files.Count                        > 0))
                    {
                        stream.WriteLine();
                        stream.WriteLine(dir.DirectoryName);
                        stream.WriteLine();
                        stream.WriteLine(@"ENTRY# FILNAM.EXT        DATE          LENGTH  START   VERSION");
                        stream.WriteLine();

                        // Entry numbers are 1-based because DirectoryEntryAsText prints fileidx
                        // plus one.
                        for (Int32 fileidx = 0; fileidx < dir.Files.Count; ++fileidx)
                        {
                            // The cast throws InvalidCastException if a directory holds a file
                            // that is not a DOS11File.
                            DOS11File file = (DOS11File)dir.Files[fileidx];
                            stream.WriteLine(DirectoryEntryAsText(fileidx, file));
                        }
                    }
                }
            }

            stream.WriteLine();
            // The free count is total blocks minus those marked used in the bitmap, so 4800 blocks
            // with 1200 used prints FREE BLOCKS: 3600.
            stream.WriteLine($"FREE BLOCKS: {BlocksCount - BitmapUsedBlocksCount()}");
        }

        #endregion

        public override String[] FileOrder()
        {
            // Every call returns the same static array, not a copy.
            return XXDPConsts.XXDPFileOrder;
        }

        #region subroutines

        /// <summary>
        /// Fields: entry number right-aligned in 5, name left-aligned in 6, extension in 3, date
        /// right-aligned in 15, length in 11, then the start block in octal with width argument 6.
        /// </summary>
        static String DirectoryEntryAsText(Int32 fileidx,
                                           DOS11File f)
        {
            var blk_cnt = f.BlockList.Count;

            // A linked file reports its block-list count and first block number, while a
            // contiguous file reports its data stream's block count with a C suffix and its stream
            // start block.
            if (f.IsContiguous == false)
            {
                // An empty block list prints start 0 instead of indexing into it; a list starting
                // at block 100 prints octal 144.
                var blk_num = blk_cnt > 0 ? f.BlockList.BlockNums[0] : 0;
                String entry = $"{fileidx+1,5}  {f.Name,-6}{f.Extension,-3}"                      +
                               $"{f.CreationDateTime.Date.DisplayDate,15}{blk_cnt,11}    "        +
                               $"{OctalConverters.Octal(blk_num, 6)}";

                return entry;
            }
            else
            {
                // полагаем, что есть только один сегмент в этом блок-файле
                var entry = $"{fileidx+1,5}  {f.Name,-6}{f.Extension,-3}" +
                            $"{f.CreationDateTime.Date.DisplayDate,15}" + $"{f.DataStream.BlkCount,11}C   " +
                            $"{OctalConverters.Octal(f.DataStream.BlkNum, 6)}";
                return entry;
            }
        }

        #endregion
    }

}
