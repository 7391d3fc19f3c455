using Ru.RenleRen.Common.FS;
using Ru.RenleRen.DEC.OS.PDP11;

using Stream = Ru.RenleRen.Common.FS.Stream;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    /// <summary>
    /// Файл на кассете CAPS-11: запись-заголовок, записи данных по 128 байт, промежуток (tape mark)
    /// </summary>
    public class CAPS11File : BFile
    {
        public CAPS11FileHeader Header;

        /// <summary>
        /// Число записей данных файла на кассете
        /// </summary>
        public int RecordsCount;

        public CAPS11File(BFileSystem parent) : base(parent)
        {
        }

        public BFixedBlocksSizeStream DataStream { get => (BFixedBlocksSizeStream)Streams.GetStream(Stream.Data); set => Streams.AddStream(value); }
    }
}
