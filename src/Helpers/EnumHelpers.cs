using System;
using Ru.RenleRen.Attributes.CommonAttributes;

namespace Ru.RenleRen.Helpers;

public static class EnumHelpers
{
    // FromCommandNameToEnumValue(): Converts command string representation to enum value
    public static T FromCommandNameToEnumValue<T>(this string name) where T : Enum
    {
        return name.ToEnumValue<T, CommandNameAttribute>();
    }

    // FromCommandNameToEnumValue(): Converts command string representation to enum value
    public static bool FromCommandNameToEnumValue<T>(this string name, out T val) where T : Enum
    {
        return name.ToEnumValue<T, CommandNameAttribute>(out val);
    }

    // FromArgumentNameToEnumValue(): Converts argument string representation to enum value
    public static T FromArgumentNameToEnumValue<T>(this string name) where T : Enum
    {
        return name.ToEnumValue<T, ArgumentNameAttribute>();
    }

    // FromArgumentNameToEnumValue(): Converts argument string representation to enum value
    public static bool FromArgumentNameToEnumValue<T>(this string name, out T val) where T : Enum
    {
        return name.ToEnumValue<T, ArgumentNameAttribute>(out val);
    }

    // ToEnumValue(): Converts generic string representation to enum value
    public static T ToEnumValue<T>(this string name) where T : Enum
    {
        return name.ToEnumValue<T, NameAttribute>();
    }

    // ToEnumValue(): Converts generic string representation to enum value
    public static bool ToEnumValue<T>(this string name, out T val) where T : Enum
    {
        return name.ToEnumValue<T, NameAttribute>(out val);
    }

    // ToEnumValue(): Converts string representation to enum value
    public static T ToEnumValue<T, A>(this string name)
        where T : Enum
        where A : INameAttribute
    {
        var type = typeof(T);

        // Throwing counterpart of the out overload: no match becomes an ArgumentException.
        if (!name.ToEnumValue<T, A>(out var val))
        {
            throw new ArgumentException("ToEnumValue<T>(): Invalid description for enum " + type.Name, nameof(name));
        }

        return val;
    }

    // ToEnumValue(): Converts string representation to enum value
    public static bool ToEnumValue<T, A>(this string name, out T val) where T : Enum where A : INameAttribute
    {
        var type = typeof(T);
        // val stays default whenever the method returns false.
        val = default!;

        var found = false;

        if (name.IsNotNullOrEmpty() && name.Length > 0)
        {
            foreach (T r in type.GetEnumValues())
            {
                var curr = r as Enum;
                if (curr == null)
                {
                    continue;
                }

                // A member is tried by its name, then its A attribute, then its synonyms; the
                // first hit ends the checks for that member.
                var eq = curr.ToString().IsPartiallyCIEQ(name);
                if (!eq)
                {
                    eq = curr.GetAttribute<A>().IsPartiallyCIEQ(name);
                    if (!eq)
                    {
                        var syns = curr.GetSynonyms();
                        for (var i = 0; i < syns.Length; i++)
                        {
                            eq = syns[i].IsPartiallyCIEQ(name);
                            
                            if (eq)
                            {
                                break;
                            }
                        }
                    }
                }

                // A second matching member throws here, even though this overload otherwise
                // reports failure by returning false.
                if (found && eq)
                {
                    throw new ArgumentException("ToEnumValue<T>(): Ambiguous description for enum " + type.Name, nameof(name));
                }

                if (eq)
                {
                    found = true;
                    val = r;
                }
            }

            if (!found)
            {
                // With no named match, the text is parsed as a number of the underlying type, so
                // "3" yields value 3 whether or not a member defines it; parse failures leave
                // found false.
                var underlyingType = type.GetEnumUnderlyingType();
                var convert = typeof(string).GetInterface("IConvertible")?.GetMethod("To" + underlyingType.Name);
                if (convert.IsNotNull())
                {
                    try
                    {
                        val = (T) convert!.Invoke(name, new object?[] { null })!;

                        found = true;
                    }
                    catch
                    {
                    }
                }
            }
        }

        return found;
    }

    // Is(): easy is method for enums
    public static bool Is<T>(this Enum current, T value)
    {
        try
        {
            // Compares numeric values as decimal, so a member with value 2 and the int 2 give
            // true, even across enum types.
            return Convert.ToDecimal(current) == Convert.ToDecimal(value);
        }
        catch
        {
            return false;
        }
    }

    // Has(): easy has method for enums
    public static bool Has<T>(this Enum current, T value)
    {
        try
        {
            // True when every bit of value is set in current; a zero value always gives true.
            // Values outside the uint range fail conversion and give false.
            return (Convert.ToUInt32(current) & Convert.ToUInt32(value)) == Convert.ToUInt32(value);
        }
        catch
        {
            return false;
        }
    }

    // Any(): easy any method for enums
    public static bool Any<T>(this Enum current, T value)
    {
        try
        {
            // True when any bit is shared; a zero value always gives false.
            return (Convert.ToUInt32(current) & Convert.ToUInt32(value)) != 0;
        }
        catch
        {
            return false;
        }
    }

    // Add(): easy addition method for enum flags (adds the specified value to the current one without changing the underlying type!)
    public static void Add<T>(this ref T current, T value) where T : struct, Enum
    {
        try
        {
            var underlyingType = Enum.GetUnderlyingType(current.GetType());
            // Converted back to the underlying type before the cast, because a boxed uint cannot
            // be unboxed as an enum with another underlying type.
            current = (T)Convert.ChangeType(Convert.ToUInt32(current) | Convert.ToUInt32(value), underlyingType);
        }
        catch (Exception e)
        {
            throw new ArgumentException($"Could not append value from enumerated type '{typeof(T).Name}'.", e);
        }
    }

    // Remove(): easy removal method for enum flags (removes the specified value from the current one without changing the underlying type!)
    public static void Remove<T>(this ref T current, T value) where T : struct, Enum
    {
        try
        {
            var underlyingType = Enum.GetUnderlyingType(current.GetType());
            // Clears the bits of value; failures surface as ArgumentException wrapping the cause.
            current = (T)Convert.ChangeType(Convert.ToUInt32(current) & ~Convert.ToUInt32(value), underlyingType);
        }
        catch (Exception e)
        {
            throw new ArgumentException($"Could not remove value from enumerated type '{typeof(T).Name}'.", e);
        }
    }
}
