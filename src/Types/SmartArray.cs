/*
 * Provides a long-indexed array that either owns its storage or is a window onto a parent array
 * shifted by a range start. Views nest: each index read or write adds the range start and passes
 * the call up the parent chain until it reaches an owning instance. Length follows from the range,
 * with a from-end end counted against the parent's length. GetBase walks the chain to the owning
 * LongArray and asks it for the segments covering this view's absolute span.
 */
using System;
using static System.Diagnostics.Debug;
using static System.Console;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.Types;

[Serializable]
public class SmartArray<T> : IArray<T>
{
// Iam xor Parent
	protected readonly LongArray<T> Iam;
	/// <summary>
	/// MyRange is set by every constructor but only read when Parent is set; Start is added to each
	/// index and End may count from the parent's end.
	/// </summary>
	protected readonly IArray<T> Parent;
	protected readonly MyRange MyRange;
	
	public SmartArray(long size)
	{
		Iam = new LongArray<T>(size);
		Parent = null;
		MyRange = new MyRange(0, size);
	}
	public SmartArray(LongArray<T> pArray)
	{
		Iam = pArray ?? throw new ArgumentNullException(nameof(pArray));
		Parent = null;
		MyRange = new MyRange(0, pArray.Length);
	}
	public SmartArray(T[] pArray)
	{
		if (pArray.IsNull()) throw new ArgumentNullException(nameof(pArray));
		Iam = new LongArray<T>(pArray);
		Parent = null;
		MyRange = new MyRange(0, pArray.Length);
	}
	public SmartArray(IArray<T> pArray)
	{
		Iam = null;
		Parent = pArray ?? throw new ArgumentNullException(nameof(pArray));
		MyRange = new MyRange(0, pArray.Length);
	}
	/// <summary>
	/// The range is not clamped to the parent, so the index is only shifted by the range start and
	/// then passed to the parent.
	/// </summary>
	public SmartArray(IArray<T> pArray, MyRange pRange)
	{
		Iam = null;
		Parent = pArray ?? throw new ArgumentNullException(nameof(pArray));
		MyRange = pRange;
	}
	public virtual T this [long idx]
	{
		get
		{
			// Parent is checked before Iam; with range start 4, idx 2 reads parent[6], which the
			// parent may shift again by its own start.
			if (Parent.IsNotNull()) return Parent[MyRange.Start.Value + idx];
			if (Iam.IsNotNull()) return Iam[idx];
			throw new NullReferenceException($"{nameof(SmartArray<T>)}<{typeof(T).Name}>.this[long idx].get {nameof(Iam)} is null - check implementation!");
		}
		set
		{
			if (Parent.IsNotNull()) Parent[MyRange.Start.Value + idx] = value;
			else if (Iam.IsNotNull()) Iam[idx] = value;
			else throw new NullReferenceException($"{nameof(SmartArray<T>)}<{typeof(T).Name}>.this[long idx].set {nameof(Iam)} is null - check implementation!");
		}
	}
	/// <summary>
	/// The returned view shares storage, so writes through it change this array; the setter copies
	/// target.Length elements from value starting at its index 0.
	/// </summary>
	public virtual SmartArray<T> this[MyRange pRange]
	{
		get => new SmartArray<T>(this, pRange);
		set
		{
			var target = new SmartArray<T>(this, pRange);
			if (Parent.IsNotNull() || Iam.IsNotNull()) for (long i = 0; i < target.Length; i++) target[i] = value[i];
			else throw new NullReferenceException($"{nameof(SmartArray<T>)}<{typeof(T).Name}>.this[{nameof(MyRange)} pRange].set {nameof(Iam)} is null - check implementation!");
		}
	}
	/// <summary>
	/// Same as the public range indexer, but typed for the interface, which returns
	/// IArray&lt;T&gt;.
	/// </summary>
	IArray<T> IArray<T>.this[MyRange pRange]
	{
		get => new SmartArray<T>(this, pRange);
		set
		{
			var target = new SmartArray<T>(this, pRange);
			if (Parent.IsNotNull() || Iam.IsNotNull()) for (long i = 0; i < target.Length; i++) target[i] = value[i];
			else throw new NullReferenceException($"{nameof(SmartArray<T>)}<{typeof(T).Name}>.{nameof(IArray<T>)}.this[{nameof(MyRange)} pRange].set {nameof(Iam)} is null - check implementation!");
		}
	}
	public void Set(T val)
	{
		for (long i = 0; i < Length; i++) this[i] = val;
	}

	public void Set(long offset, long len, T val)
	{
		for (long i = 0; i < len; i++) this[offset + i] = val;
	}
	
	public T[] ToArray() => ToArray(0, Length);
	public LongArray<T> ToLongArray() => ToLongArray(0, Length);

	public T[] ToArray(long offset, long count)
	{
		T[] a = new T[count];
		for (long i = 0; i < count; i++) a[i] = this[offset + i];
		return a;
	}

	public LongArray<T> ToLongArray(long offset, long count)
	{
		LongArray<T> a = new LongArray<T>(count);
		for (long i = 0; i < count; i++) a[i] = this[offset + i];
		return a;
	}

	public void Put(long toffset, T[] source) => Put(toffset, source, 0, source.Length);

	public void Put(long toffset, LongArray<T> source) => Put(toffset, source, 0, source.Length);

	public void Put(long toffset, IArray<T> source) => Put(toffset, source, 0, source.Length);

	/// <summary>
	/// len 0 means the whole source, and len is then trimmed to fit both sides; e.g. Length 10,
	/// source length 8, toffset 5, soffset 0 gives len 8, then 10 - 5 = 5 elements copied.
	/// </summary>
	public void Put(long toffset, T[] source, long soffset, long len = 0)
	{
		if (len == 0) len = source.Length;
		if (len > Length) len = Length;
		if (len > source.Length) len = source.Length;
		if (toffset + len > Length) len = Length - toffset;
		if (soffset + len > source.Length) len = source.Length - soffset;
		for (long i = 0; i < len; i++) this[toffset + i] = source[soffset + i];
	}

	public void Put(long toffset, LongArray<T> source, long soffset, long len = 0)
	{
		if (len == 0) len = source.Length;
		if (len > Length) len = Length;
		if (len > source.Length) len = source.Length;
		if (toffset + len > Length) len = Length - toffset;
		if (soffset + len > source.Length) len = source.Length - soffset;
		for (long i = 0; i < len; i++) this[toffset + i] = source[soffset + i];
	}

	public void Put(long toffset, IArray<T> source, long soffset, long len = 0)
	{
		if (len == 0) len = source.Length;
		if (len > Length) len = Length;
		if (len > source.Length) len = source.Length;
		if (toffset + len > Length) len = Length - toffset;
		if (soffset + len > source.Length) len = source.Length - soffset;
		for (long i = 0; i < len; i++) this[toffset + i] = source[soffset + i];
	}

	public virtual long Length
	{
		get
		{
			// With a from-end End the parent length is used: parent length 10 and range 2..^1 give
			// (10 - 1) - 2 = 7.
			if (Parent.IsNotNull()) return (MyRange.End.IsFromEnd ? Parent.Length - MyRange.End.Value : MyRange.End.Value) - MyRange.Start.Value; 
			if (Iam.IsNotNull()) return Iam.Length;
			throw new NullReferenceException($"{nameof(SmartArray<T>)}<{typeof(T).Name}>.{nameof(Length)} {nameof(Iam)} is null - check implementation!");
		}
	}

	/// <summary>
	/// Returns this view's absolute start and end in the owning array by adding each ancestor's
	/// range start; base, child 3.., grandchild 2.. give start 5. A parent that is not a SmartArray
	/// counts as starting at 0.
	/// </summary>
	private (long, long) GetMyBaseRange()
	{
		long start, end;
		if (Parent.IsNull())
		{
			start = 0;
			if (Iam.IsNotNull()) end = Iam.Length;
			else throw new NullReferenceException($"{nameof(SmartArray<T>)}<{typeof(T).Name}>.{nameof(this.GetMyBaseRange)} {nameof(Iam)} is null - check implementation!");
			
		}
		else
		{
			(start, end) = Parent is SmartArray<T> sp ? sp.GetMyBaseRange() : (0, Parent.Length);
			start += MyRange.Start.Value;
			end = start + Length;
		}
		return (start, end);
	}
	/// <summary>
	/// Through a parent that is not a SmartArray the lookup goes on via that parent's own
	/// GetBaseArray.
	/// </summary>
	public LongArray<T> GetBaseArray()
	{
		return Parent is null ? Iam : Parent.GetBaseArray();
	}
	/// <summary>
	/// For a view, the absolute span from GetMyBaseRange selects the segments of the owning
	/// LongArray; an owning instance returns all of its own segments.
	/// </summary>
	public (T[] arr, int offset, int length)[] GetBase()
	{
		(T[], int, int)[] a;
		if (Parent.IsNotNull())
		{
			var (start, end) = GetMyBaseRange();
			a = GetBaseArray()?.GetBase(start, end);
		}
		else if (Iam.IsNotNull()) a = Iam.GetBase();   
		else throw new NullReferenceException($"{nameof(SmartArray<T>)}<{typeof(T).Name}>.{nameof(this.GetMyBaseRange)} {nameof(Iam)} is null - check implementation!");
		return a;
	}
}
