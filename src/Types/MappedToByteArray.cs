/*
 * Pairs a byte view and a 16-bit word view over one shared byte store, so both read and write the
 * same bytes. Ranged indexers build sub-views whose ranges count bytes, and the setter copies
 * bytes from another mapped array into the selected range.
 */
using System;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Support.SupportLibs;
#pragma warning disable CS1591
namespace Ru.RenleRen.Types;

[Serializable]
public class MappedToByteArray
{
    public readonly IArray<byte> Bytes;
    public readonly WordSmartArray Words;
    private readonly IArray<byte> array;

    public MappedToByteArray(IArray<byte> array, ByteOrder byteOrder = ByteOrder.LittleByteEndian)
    {
        Bytes = new SmartArray<byte>(array);
        Words = new WordSmartArray(array, byteOrder);
        this.array = array;
    }
    public MappedToByteArray(MappedToByteArray array, MyRange range, ByteOrder byteOrder = ByteOrder.LittleByteEndian)
    {
        Bytes = array.Bytes[range];
        Words = array.Words[range, byteOrder];
        // Keeping the byte slice makes further range indexers on this instance count from the
        // slice start, not from the outer store.
        this.array = Bytes;
    }

    public MappedToByteArray this [MyRange pRange]
    {
        get => new MappedToByteArray(this, pRange, Words.ByteOrder);
        set
        {
            var target = array[pRange];
            // Copies exactly target.Length bytes from the start of value; any extra bytes in value
            // are ignored.
            for (long i = 0; i < target.Length; i++) target[i] = value.Bytes[i];
        }
    }

    /// <summary>
    /// Unlike the one-argument getter, this word view sits directly on the byte slice in the given
    /// order, so no byte swapping against this instance's word view takes place.
    /// </summary>
    public MappedToByteArray this [MyRange pRange, ByteOrder byteOrder]
    {
        get => new MappedToByteArray(array[pRange], byteOrder);
    }
}
