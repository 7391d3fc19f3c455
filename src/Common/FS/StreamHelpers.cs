/*
 * Maps a host file extension to a Stream kind and loads a host file into a BFileStream of the
 * matching class. Text and header streams hold lines in a StringBlocksImage; every other kind
 * holds the raw bytes as one block in a SimpleBlocksImage.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Common.FS.Images;
    using Ru.RenleRen.Helpers;
    using Ru.RenleRen.Types;

    using System;
    using System.IO;

    public static class StreamHelpers
    {
        public static Stream GetStreamType(this string extensionName)
        {
            Stream result = Stream.Data;

            if(extensionName.IsNotNullOrEmpty())
            {
                Array streams = Enum.GetValues(typeof(Stream));

                // Every enum value whose GetExternalName matches (IsCIEQ) is considered, and a
                // second match throws ArgumentException. A match on Stream.Data itself leaves
                // result at Data, so it never counts as the first match. Null, empty and unmatched
                // extensions give Stream.Data.
                foreach(Stream item in streams)
                {
                    if(item.GetExternalName().IsCIEQ(extensionName))
                    {
                        if(result == Stream.Data)
                        {
                            result = item;
                        }
                        else
                        {
                            throw new ArgumentException("Ambiguous extension '" + extensionName + "'");
                        }
                    }
                }
            }

            return result;
        }

        public static BFileStream CreateStream(this string fileName, Stream streamType)
        {
            BFileStream result;
            BlocksImage? blocksImage;

            if(streamType == Stream.Text || streamType == Stream.Header)
            {
                string[] data = File.ReadAllLines(fileName);

                blocksImage = new StringBlocksImage();

                ((StringBlocksImage)blocksImage).Add(data);

                result = new BTextStream();
            }
            else
            {
                byte[] data = File.ReadAllBytes(fileName);

                blocksImage = new SimpleBlocksImage();

                ((SimpleBlocksImage)blocksImage).Add(new SmartArray<byte>(data));

                result = new BSimpleBlocksStream();
            }

            if(result.IsNotNull())
            {
                result.Data = blocksImage;
                result.Type = streamType;
                result.IsValid = true;
            }

            return result;
        }
    }
}
