using Ru.RenleRen.Common.FS;
using Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// RT-11-файл.
/// </summary>
public class RT11File : BFile
{
    public RT11File(BFileSystem parent) : base(parent)
    {
    }

    public override bool IsReadonly { get; set; }
    public override bool IsPermanent { get; set; }

    // Слово состояния элемента каталога
    public F_ESTAT Status;

    // Первый блок файла на томе
    public ushort StartBlock;

    // Длина файла в блоках (с блоками префикса)
    public ushort BlockCount;

    // Число блоков префикса
    public ushort PrefixBlockCount;

    /// <summary>
    /// Поток данных.
    /// </summary>
    public BFixedBlocksSizeStream DataStream { get => (BFixedBlocksSizeStream)Streams.GetStream(Stream.Data); set => Streams.AddStream(value); }

    /// <summary>
    /// Блоки префикса (без слова счётчика блоков).
    /// </summary>
    public BFixedBlocksSizeStream PrefixStream { get => (BFixedBlocksSizeStream)Streams.GetStream(Stream.Prefix); set => Streams.AddStream(value); }

    /// <summary>
    /// Дополнительные байты элемента каталога.
    /// </summary>
    public BFixedBlocksSizeStream DirectoryExtensionStream { get => (BFixedBlocksSizeStream)Streams.GetStream(Stream.DirectoryExtension); set => Streams.AddStream(value); }
}
