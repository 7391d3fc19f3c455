/*
 * Presents bytes as 16-bit words, either read straight from a byte store or taken from a parent
 * word view. An owning instance builds each word from two bytes in its own byte order. A child
 * view turns its byte-range start into a parent word index and swaps the two bytes whenever its
 * order differs from the parent's, so reads and writes stay consistent. Length counts words,
 * rounding an odd byte count up.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.Types;

[Serializable]
public class WordSmartArray : IArray<ushort>
{
	private readonly IArray<byte> Iam;
	private readonly WordSmartArray Parent;
	private readonly MyRange MyRange;
	private ByteOrder byteOrder;

	/// <summary>
	/// With neither store nor parent set, any index or Length call throws.
	/// </summary>
	public WordSmartArray(ByteOrder byteOrder)
	{
		Iam = null;
		Parent = null;
		this.byteOrder = byteOrder;
	}
	public WordSmartArray(long size, ByteOrder byteOrder)
	{
		Iam = new SmartArray<byte>(size);
		Parent = null;
		this.byteOrder = byteOrder;
	}
	public WordSmartArray(byte[] array, ByteOrder byteOrder)
	{
		Iam = new SmartArray<byte>(array);
		Parent = null;
		this.byteOrder = byteOrder;
	}	
	public WordSmartArray(IArray<byte> array, ByteOrder byteOrder)
	{
		Iam = array;
		Parent = null;
		this.byteOrder = byteOrder;
	}	
	/// <summary>
	/// The range covers the parent's full length in bytes, that is words times 2.
	/// </summary>
	public WordSmartArray(WordSmartArray array, ByteOrder byteOrder)
	{
		Iam = null;
		Parent = array;
		MyRange = new MyRange(0, array.Length * 2);
		this.byteOrder = byteOrder;
	}
	/// <summary>
	/// The range is counted in bytes, not words.
	/// </summary>
	public WordSmartArray(WordSmartArray array, MyRange range, ByteOrder byteOrder)
	{
		Iam = null;
		Parent = array;
		MyRange = range;
		this.byteOrder = byteOrder;
	}
	public ushort this [long idx]
	{
		get
		{
			// The byte start is halved with truncation, so start 3 maps to parent word 1 and views
			// stay word-aligned.
			if (Parent.IsNotNull()) return Reorder(Parent[MyRange.Start.Value / 2 + idx]); 
			if (Iam.IsNotNull()) return byteOrder == ByteOrder.BigByteEndian ? BytesWordsGenericHelpers.GetBEWord(Iam, idx * 2) : BytesWordsGenericHelpers.GetLEWord(Iam, idx * 2); 
			throw new NullReferenceException("WordSmartArray>.this[long idx].get Iam is null - check implementation!");
		}
		set
		{
			// Reorder is its own inverse, so a value written here reads back unchanged through
			// this view.
			if (Parent.IsNotNull()) Parent[MyRange.Start.Value / 2 + idx] = Reorder(value);
			else if (Iam.IsNotNull())
			{
				if (byteOrder == ByteOrder.BigByteEndian) BytesWordsGenericHelpers.PutBEWord(Iam, idx * 2, value);
				else BytesWordsGenericHelpers.PutLEWord(Iam, idx * 2, value);
			}
			else throw new NullReferenceException("WordSmartArray>.this[long idx].set Iam is null - check implementation!");
		}
	}
	public WordSmartArray this[MyRange pRange]
	{
		get => new WordSmartArray(this, pRange, byteOrder);
		set
		{
			var target = this[pRange];
			if (Parent.IsNotNull() || Iam.IsNotNull()) for (long i = 0; i < target.Length; i++) target[i] = value[i];
			else throw new NullReferenceException("WordSmartArray>.this[MyRange pRange].set Iam is null - check implementation!");
		}
	}
	/// <summary>
	/// Gives a view onto the same bytes in another order; if exactly one of the two orders is
	/// big-endian, each word's bytes appear swapped.
	/// </summary>
	public WordSmartArray this[MyRange pRange, ByteOrder byteOrder]
	{
		get => new (this, pRange, byteOrder);
	}

	public ByteOrder ByteOrder => byteOrder;

	// a view's word in its own byte order from the parent's word, and back: the bytes swap when one order is big-endian and the other not
	private ushort Reorder(ushort word) => (byteOrder == ByteOrder.BigByteEndian) == (Parent.byteOrder == ByteOrder.BigByteEndian) ? word : (ushort)((word << 8) | (word >> 8));

	IArray<ushort> IArray<ushort>.this [MyRange range]
	{
		get => throw new NotImplementedException("WordSmartArray.indexerGet");
		set => throw new NotImplementedException("WordSmartArray.indexerSet");
	}

	public virtual long Length
	{
		get
		{
			// Rounds up: range 2..^1 over a 5-word parent gives (10 - 1 - 2 + 1) / 2 = 4 words.
			if (Parent.IsNotNull()) return ((MyRange.End.IsFromEnd ? Parent.Length * 2 - MyRange.End.Value : MyRange.End.Value) - MyRange.Start.Value + 1) / 2; 
			// An odd byte count is rounded up, so 5 bytes count as 3 words.
			if (Iam.IsNotNull()) return (Iam.Length + 1) / 2; 
			throw new NullReferenceException("WordSmartArray>.Length Iam is null - check implementation!");
		}
	}
	public ushort[] ToArray() => ToArray(0, Length);
	
	public LongArray<ushort> ToLongArray() => ToLongArray(0, Length);
	
	public ushort[] ToArray(long offset, long count)
	{
		ushort[] a = new ushort[count];
		for (long i = 0; i < count; i++) a[i] = this[offset + i];
		return a;
	}
	
	public LongArray<ushort> ToLongArray(long offset, long count)
	{
		LongArray<ushort> a = new LongArray<ushort>(count);
		for (long i = 0; i < count; i++) a[i] = this[offset + i];
		return a;
	}
	public LongArray<ushort> GetBaseArray()
	{
		throw new NotImplementedException("WordSmartArray.GetBaseArray");
	}
	public (ushort[] arr, int offset, int length)[] GetBase()
	{
		throw new NotImplementedException("WordSmartArray.GetBase");
	}
}
