/*
 * Builds a BFileSystem for a device by finding the device's FSInfo for the requested file system
 * and calling its creator delegate. It also provides a lookup of a file within a BDirectory.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Common.Devices;
    using Ru.RenleRen.Common.FS.Images;
    using Ru.RenleRen.Helpers;
    using Ru.RenleRen.Support.Interfaces;
    using Ru.RenleRen.Support.SupportLibs;
    using Ru.RenleRen.Types;

    using System;

    public static class FSUtils
    {
        public static BFileSystem CreateFS(IInformator pInformator, string path, DeviceInfo deviceInfo, FileSystem fileSystem, BlocksImage data, bool isReadonly, BoolArray changedBlocksFlags, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
        {
            BFileSystem result = null;

            if(fileSystem != FileSystem.NONE)
            {
                IBFSInfo? fsInfoByBlock = null;

                PBFSInfo? fsInfoByPath = null;

                // The first FSInfo whose FileSystem matches is used. At most one of the two
                // as-casts succeeds for an entry, and both stay null if nothing matches, which
                // falls through to the error message.
                for(int i = 0; i < deviceInfo.FSInfos.Length; i++)
                {
                    if(deviceInfo.FSInfos[i].FileSystem == fileSystem)
                    {
                        fsInfoByBlock = deviceInfo.FSInfos[i] as IBFSInfo;
                        fsInfoByPath = deviceInfo.FSInfos[i] as PBFSInfo;

                        break;
                    }
                }

                if(fsInfoByBlock.IsNotNull())
                {
                    // When an oversized fixed-block image holds more blocks than the file system
                    // declares, its usable length is trimmed; for example, 800 blocks of 512 bytes
                    // gives 409600 bytes. A declared BlockCount of 0 leaves the image untouched.
                    if(data is FixedSizeBlocksImageOverSized fbio && fsInfoByBlock.BlockCount != 0L)
                    {
                        if(data.BlocksCount > fsInfoByBlock.BlockCount)
                        {
                            fbio.SetUsableLength(fsInfoByBlock.BlockCount * fsInfoByBlock.BlockSize);
                        }
                    }

                    result = fsInfoByBlock.FSCreator(pInformator, isReadonly, data, changedBlocksFlags, badBlocks, pIsDDMayBePatched);
                }
                else if(fsInfoByPath.IsNotNull())
                {
                    result = fsInfoByPath.FSCreator(pInformator, path, isReadonly);
                }
                else
                {
                    // Failure paths only print to the console and return null, so callers must
                    // check the result.
                    Console.WriteLine($"{nameof(CreateFS)}: invalid file system '{fileSystem.GetName()}' for '{deviceInfo.DeviceName}' device");
                }
            }
            else
            {
                Console.WriteLine($"{nameof(CreateFS)}: unknown FS");
            }

            return result;
        }

        public static TFile Search<TFile>(this BDirectory parent, string fileName, string fileExtension, string version, int doubleCount) where TFile : BFile
        {
            TFile result = default;
            TFile file;

            for(int i = 0; i < parent.Files.Count; i++)
            {
                // The explicit cast throws InvalidCastException if any file in the directory is
                // not a TFile. The first file whose name, extension and version match (IsCIEQ) and
                // whose DoubleCount is exactly equal is returned; otherwise the result is null.
                file = (TFile)parent.Files[i];

                if(file.Name.IsCIEQ(fileName) && file.Extension.IsCIEQ(fileExtension) && file.Version.IsCIEQ(version) && file.DoubleCount == doubleCount)
                {
                    result = file;

                    break;
                }
            }

            return result;
        }
    }
}
