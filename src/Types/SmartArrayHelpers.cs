/*
 * Extension helpers that copy bytes or little-endian 16-bit words out of a byte array into new,
 * independent arrays, and encode strings to bytes with KOI8-R.
 */
using System;
using System.Text;
using static System.Console;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.SupportLibs;
// ReSharper disable UnusedMember.Global

namespace Ru.RenleRen.Types;

public static class SmartArrayHelpers
{
	/// <summary>
	/// On .NET Core and later this encoding lookup needs the code-pages provider registered before
	/// the class is first used.
	/// </summary>
	static readonly	Encoding	koi8r = Encoding.GetEncoding("koi8-r");
	
	public static IArray<byte> GetBytes(this IArray<byte> arr, long idx, long count)
	{
		SmartArray<byte> result = new SmartArray<byte>(count);
		for (long i = 0; i < count; i++) result[i] = arr[idx + i];
		return result;
	}
	public static IArray<ushort> GetWords(this IArray<byte> arr, long idx, long count)
	{
		if (idx.IsOdd()) throw new ArgumentException("Odd index");
		SmartArray<ushort> result = new SmartArray<ushort>(count);
		// Low byte comes first: bytes 0x34, 0x12 give 0x1234. count words read 2 * count bytes
		// starting at idx.
		for (long i = 0; i < count; i++) result[i] = (ushort) (arr[idx + i * 2 + 1] * 256 + arr[idx + i * 2]);
		return result;
	}

	public static IArray<byte> ToBytes(this string s)
	{
		IArray<byte> bytes = null;
		// A null string gives null, not an empty array.
		if (s.IsNotNull()) bytes = new SmartArray<byte>(koi8r.GetBytes(s));
		return bytes;
	}
}
