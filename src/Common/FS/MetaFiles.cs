/*
 * Describes and builds the meta files (meta, order and volume info text files, plus boot block and
 * monitor binary files) kept in the meta-files directory. MetaFilesDescriptions is the table
 * everything indexes into, with entry 0 as a blank placeholder. Search encodes a found index as a
 * negative number and Get(int) decodes it, while Get(MetaFileTypes) and CheckAndCreate use the
 * positive enum value. CheckAndCreate and GetMetaInfo fill a text or fixed-block stream according
 * to the type.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Common.FS.Images;
    using Ru.RenleRen.Helpers;

    using System.IO;

    public class MetaFileDescription
    {
        public MetaFileDescription(MetaFileTypes metaType, string directoryName, string fileName, string extensionName, string regExpressionName)
        {
            this.Type = metaType;
            this.DirectoryName = directoryName;
            this.FileName = fileName;
            this.ExtensionName = extensionName;
            // FullName is the plain concatenation, e.g. $META plus .INF gives $META.INF, and it is
            // what the searches compare names against.
            this.FullName = fileName + extensionName;
            this.RegExpressionName = regExpressionName;
        }

        public MetaFileTypes Type { get; private set; }
        public string DirectoryName { get; private set; }
        public string FileName { get; private set; }
        public string ExtensionName { get; private set; }
        public string FullName { get; private set; }
        public string RegExpressionName { get; private set; }
    }

    public static class MetaFiles
    {
        public const string MetaFilesDirectoryName = "@MetaFiles@";
        public const string LostAndFoundDirectoryName = "@LostAndFound@";

        /// <summary>
        /// Get(MetaFileTypes) indexes this array by the enum's integer value, so entry order must
        /// follow the MetaFileTypes values. Entry 0 has empty fields, which is why a search result
        /// of 0 doubles as no match.
        /// </summary>
        public readonly static MetaFileDescription[] MetaFilesDescriptions = new MetaFileDescription[]
        {
            new MetaFileDescription(MetaFileTypes.NoSpecial, string.Empty, string.Empty, string.Empty, string.Empty),
            new MetaFileDescription(MetaFileTypes.MetaInfo, MetaFilesDirectoryName, "$META", ".INF", "\\$META\\.INF"),
            new MetaFileDescription(MetaFileTypes.OrderInfo, MetaFilesDirectoryName, "$ORDER", ".INF", "\\$ORDER\\.INF"),
            new MetaFileDescription(MetaFileTypes.VolumeInfo, MetaFilesDirectoryName, "$VOLUM", ".INF", "\\$VOLUM\\.INF"),
            new MetaFileDescription(MetaFileTypes.BootBlock, MetaFilesDirectoryName, "$BOOT", ".BLK", "\\$BOOT\\.BLK"),
            new MetaFileDescription(MetaFileTypes.Monitor, MetaFilesDirectoryName, "$MONI", ".TOR", "\\$MONI\\.TOR")
        };

        /// <summary>
        /// Returns a negative count, 0 - 6 + 1 = -5 for six entries; BFileSystem negates it again
        /// to size its meta-file array.
        /// </summary>
        public static int MaxMetaFileCount => 0 - MetaFilesDescriptions.Length + 1;

        public static MetaFileDescription Get(MetaFileTypes idx) // enum
        {
            MetaFileDescription metaFile = null;

            int midx = (int)idx;

            if(midx < MetaFilesDescriptions.Length)
            {
                metaFile = MetaFilesDescriptions[midx];
            }

            return metaFile;
        }

        public static MetaFileDescription Get(int idx) // sign
        {
            MetaFileDescription metaFile = null;

            // Expects the negative code that Search returns: -2 becomes 2 and selects the
            // $ORDER.INF entry. Zero, or any value outside the table, yields null, so entry 0 is
            // never returned here.
            idx = 0 - idx;

            if(idx > 0 && idx < MetaFilesDescriptions.Length)
            {
                metaFile = MetaFilesDescriptions[idx];
            }

            return metaFile;
        }

        public static int Search(string fileName)
        {
            // Passes a null directory name to the two-argument overload.
            return Search(null, fileName);
        }

        public static int Search(string directoryName, string fileName)
        {
            int idxf = 0;

            // When IsNullOrEmpty holds for directoryName the directory test is skipped; otherwise
            // the directory and then the full name must match with IsCSEQ. A hit at index idx
            // returns -idx, e.g. $BOOT.BLK in the meta-files directory returns -4, and no hit
            // returns 0.
            for(int idx = 0; idx < MetaFilesDescriptions.Length; idx++)
            {
                MetaFileDescription metaFile = MetaFilesDescriptions[idx];

                if(directoryName.IsNullOrEmpty() || StringHelpers.IsCSEQ(directoryName, metaFile.DirectoryName))
                {
                    if(fileName.IsCSEQ(metaFile.FullName))
                    {
                        idxf = idx;

                        break;
                    }
                }
            }

            return 0 - idxf;
        }

        public static int CheckAndCreate(this string hostFileName, BFileSystem parent, byte[] data, out MetaFile metaFile)
        {
            int result = 0;

            metaFile = null;

            // Starts at 1 to skip the blank placeholder, and compares with IsCIEQ rather than the
            // IsCSEQ used by Search.
            for(int idx = 1; idx < MetaFilesDescriptions.Length; idx++)
            {
                MetaFileDescription metaFileDescr = MetaFilesDescriptions[idx];

                if(hostFileName.IsCIEQ(metaFileDescr.FullName))
                {
                    metaFile = new MetaFile(parent, metaFileDescr.Type)
                    {
                        Name = metaFileDescr.FileName,
                        Extension = metaFileDescr.ExtensionName,
                        CreationDateTime = System.DateTime.Now.Convert()
                    };

                    // Text-type meta files decode the host bytes into lines with
                    // BytesWithBOMsToStrings, while binary types wrap the raw bytes in a
                    // fixed-block image. Any other type throws InvalidDataException.
                    if(metaFile.Type == MetaFileTypes.MetaInfo || metaFile.Type == MetaFileTypes.OrderInfo || metaFile.Type == MetaFileTypes.VolumeInfo)
                    {
                        string[] lines = StringHelpers.BytesWithBOMsToStrings(data);

                        metaFile.TextStream = new BTextStream { Type = Stream.Text };

                        metaFile.TextStream.Data.Add(lines);

                        metaFile.TextStream.IsValid = true;
                    }
                    else if(metaFile.Type == MetaFileTypes.BootBlock || metaFile.Type == MetaFileTypes.Monitor)
                    {
                        metaFile.FixedDataStream = new BFixedBlocksSizeStream { Type = Stream.Fixed };

                        metaFile.FixedDataStream.Data = new FixedSizeBlocksImage(data);

                        metaFile.FixedDataStream.IsValid = true;
                    }
                    else
                    {
                        throw new InvalidDataException($"{metaFile.FullName} - '{metaFile.Type}'");
                    }

                    // Returns the positive enum value of the matched type, unlike Search's
                    // negative code. It returns 0 when the name matches no meta file, leaving
                    // metaFile null.
                    result = (int)metaFileDescr.Type;

                    break;
                }
            }

            return result;
        }

        public static int CreateMetaFile(this BFileSystem parent, string directoryName, string fileName, string fileExtension, string fileVersion, System.DateTime lastWriteTime, bool isReadonly, int doubleCount, out MetaFile metaFile)
        {
            // Search gives 0 for an unknown name, so any result that is not negative is rejected
            // with InvalidDataException. A negative code goes straight to Get(int) to recover the
            // description.
            int idx = Search(directoryName, fileName + fileExtension);

            if(idx >= 0)
            {
                throw new InvalidDataException(fileName ?? "");
            }

            MetaFileDescription metaFileDescr = Get(idx);

            // Only metadata is set here and the file has no stream yet; RenderText or GetMetaInfo
            // can attach one.
            metaFile = new MetaFile(parent, metaFileDescr.Type)
            {
                Name = fileName,
                Extension = fileExtension,
                Version = fileVersion,
                IsReadonly = isReadonly,
                CreationDateTime = lastWriteTime.Convert(),
                DoubleCount = doubleCount
            };

            return idx;
        }

        /// <summary>
        /// Текстовый поток метафайла из строк
        /// </summary>
        public static void RenderText(this MetaFile metaFile, List<string> lines, bool isChanged)
        {
            // Builds a fresh text stream and hands it to Streams.AddStream through the TextStream
            // setter. IsChanged comes from the caller, and IsValid is always set.
            metaFile.TextStream = new BTextStream { Type = Stream.Text };
            metaFile.TextStream.Data.Add(lines);
            metaFile.TextStream.IsChanged = isChanged;
            metaFile.TextStream.IsValid = true;
        }

        public static void GetMetaInfo(this MetaFile metaFile, string fileName)
        {
            // Uses the same type split as CheckAndCreate but reads from a host file: text types
            // read it with File.ReadAllLines and binary types with File.ReadAllBytes. Other types
            // throw InvalidDataException naming the file.
            if(metaFile.Type == MetaFileTypes.MetaInfo || metaFile.Type == MetaFileTypes.OrderInfo || metaFile.Type == MetaFileTypes.VolumeInfo)
            {
                string[] lines = File.ReadAllLines(fileName);

                metaFile.TextStream = new BTextStream
                {
                    Type = Stream.Text
                };

                metaFile.TextStream.Data.Add(lines);

                metaFile.TextStream.IsValid = true;
            }
            else if(metaFile.Type == MetaFileTypes.BootBlock || metaFile.Type == MetaFileTypes.Monitor)
            {
                byte[] data = File.ReadAllBytes(fileName);

                metaFile.FixedDataStream = new BFixedBlocksSizeStream
                {
                    Type = Stream.Fixed
                };

                metaFile.FixedDataStream.Data = new FixedSizeBlocksImage(data);

                metaFile.FixedDataStream.IsValid = true;
            }
            else
            {
                throw new InvalidDataException($"{fileName} - '{metaFile.Type}'");
            }
        }
    }

    public class MetaFile : BFile
    {
        public MetaFileTypes Type { get; private set; }

        public MetaFile(BFileSystem parent, MetaFileTypes metaType) : base(parent)
        {
            this.Type = metaType;
        }

        /// <summary>
        /// Each getter casts whatever GetStream returns for its kind, so the stored stream must be
        /// of the matching class.
        /// </summary>
        public BTextStream TextStream { get => (BTextStream)this.Streams.GetStream(Stream.Text); set => this.Streams.AddStream(value); }

        public BSimpleBlocksStream SimpleDataStream { get => (BSimpleBlocksStream)this.Streams.GetStream(Stream.Simple); set => this.Streams.AddStream(value); }

        public BVariableBlocksSizeStream VariableDataStream { get => (BVariableBlocksSizeStream)this.Streams.GetStream(Stream.Variable); set => this.Streams.AddStream(value); }

        public BFixedBlocksSizeStream FixedDataStream { get => (BFixedBlocksSizeStream)this.Streams.GetStream(Stream.Fixed); set => this.Streams.AddStream(value); }

        public override void Destroy()
        {
            base.Destroy();
        }
    }
}
