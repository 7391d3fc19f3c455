using System;
using System.Collections.Generic;
using System.Linq;
using Ru.RenleRen.Support.Interfaces;

namespace Ru.RenleRen.Helpers;

public static class ArrayHelpers
{
    #region emptyness
    // IsNullOrEmpty is array extension method that returns true if the specified array is null or empty
    public static bool IsNullOrEmpty<T>(this T[] arr)
    {
        return arr.IsNull() || arr.Length == 0;
    }
    // IsNotNullOrEmpty is array extension method that returns true if the specified array is not null and not empty
    public static bool IsNotNullOrEmpty<T>(this T[] arr)
    {
        return arr.IsNotNull() && arr.Length > 0;
    }
    #endregion

    #region search
    // Contains is array extension method that returns true if the specified element found in array
    public static bool Contains<T>(this T[] arr, T val)
    {
        // Uses the default comparer, so null elements and a null value compare without throwing
        // and IEquatable<T> is honoured.
        return Array.Exists(arr, x => EqualityComparer<T>.Default.Equals(x, val));
    }
    #endregion

    #region getting
    // SubArray is array extension method that returns an array with length of elements from array start beginning from specified offset
    public static T[] SubArray<T>(this T[] array, int offset, int length)
    {
        // Returns a copy; offset and length must lie within the array, since a negative length or
        // an overrun throws.
        var result = new T[length];
        Array.Copy(array, offset, result, 0, length);
        return result;
    }
    #endregion

    #region concatenation
    // Concat is extension method that returns an array containing all items of first array concatenated with all items of other arrays
    public static T[] Concat<T>(this T[] a, params T[][] arrays)
    {
        // Sizes are summed first so the result is allocated once; lengths 2, 3 and 1 give 6,
        // filled at offsets 0, 2 and 5.
        var bufferSize = a.Length;
        foreach (var array in arrays)
        {
            bufferSize += array.Length;
        }
        var result = new T[bufferSize];

        var offset = 0;

        Array.Copy(a, 0, result, offset, a.Length);
        offset += a.Length;

        foreach (var array in arrays)
        {
            Array.Copy(array, 0, result, offset, array.Length);
            offset += array.Length;
        }

        return result;
    }
    #endregion

    // IsArrayEqual extension method checks that all items of the array are equal to the specified value
    public static bool IsArrayEqual(this IArray<byte> arr, byte val)
    {
        // An empty array yields true.
        for (var i = 0; i < arr.Length; i++)
        {
            if (arr[i] != val)
            {
                return false;
            }
        }

        return true;
    }

    public static void Clear<T>(this T[] arr, T val = default)
    {
        Array.Fill(arr, val);
    }

    // Inject copies src into arr at offset
    public static void Inject<T>(this T[] arr, int offset, T[] src)
    {
        // Throws unless offset + src.Length fits inside arr.
        Array.Copy(src, 0, arr, offset, src.Length);
    }
}
