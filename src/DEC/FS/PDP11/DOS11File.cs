/*
 * Represents a DOS-11 file: it adds a protection code and its own block list to the base file, and
 * exposes its data stream through the inherited stream set.
 */
using Ru.RenleRen.Common.FS;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// DOS-11-файл.
/// </summary>
public class DOS11File : BFile
{
    /// <summary>
    /// Поток данных.
    /// </summary>
    public BFixedBlocksSizeStream DataStream { get => (BFixedBlocksSizeStream)Streams.GetStream(Stream.Data); set => Streams.AddStream(value); }
        
    public byte ProtectionCode;
    public DOS11BlockList BlockList;

    /// <summary>
    /// Число начала указателя данных.
    /// </summary>
    private readonly int iDataPtr;

    public DOS11File(BFileSystem parent) : base(parent)
    {
        this.BlockList = new DOS11BlockList();
    }

    public override void Destroy()
    {
        base.Destroy();
        // Runs after the base cleanup; from here on, BlockList on a destroyed file reads as null.
        this.BlockList = null;
    }
}
