/*
 * Null checks in two forms (generic extension methods, and plain static methods callable by simple
 * name), a wrapper around Attribute.GetCustomAttribute, string comparison and emptiness checks
 * that pass on to string extension methods of the same names, and an odd-number test.
 */
using System.Reflection;

namespace Ru.RenleRen.Helpers;

public static class GenericHelpers
{
    public static bool IsNull<T>(this T? o) => o is null;
    public static bool IsNotNull<T>(this T? o) => o is not null;

    // формы для вызова по простому имени через using static
    public static bool IsNull(object? o) => o is null;
    public static bool IsNotNull(object? o) => o is not null;

    public static Attribute? GetCustomAttribute(MemberInfo member, Type attributeType) => Attribute.GetCustomAttribute(member, attributeType);

    public static bool IsCIEQ(string? s, string? d) => s.IsCIEQ(d);
    public static bool IsCSEQ(string? s, string? d) => s.IsCSEQ(d);
    public static bool IsNullOrEmpty(string? s) => s.IsNullOrEmpty();
    public static bool IsNotNullOrEmpty(string? s) => s.IsNotNullOrEmpty();

    /// <summary>
    /// Gives true only for a non-null collection with at least one element, so null and empty both
    /// give false.
    /// </summary>
    public static bool IsNotNullOrEmpty<T>(this ICollection<T>? c) => c is not null && c.Count != 0;
}

public static class TraitHelpers
{
    /// <summary>
    /// Tests the lowest bit, so negative odd values such as -3 also give true.
    /// </summary>
    public static bool IsOdd(this long v) => (v & 1) != 0;
}
