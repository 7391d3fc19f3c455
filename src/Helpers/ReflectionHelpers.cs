/*
 * Reads, writes and converts values of fields and properties through reflection, and finds public
 * methods by exact signature. SetValue passes each value through DynamicCast, which tries in turn:
 * an explicit operator on the source type, an IConvertible To<TypeName> method, enum conversion,
 * splitting a string into an array, a constructor taking the source, and finally
 * Activator.CreateInstance. CreateArray and DynamicCast call each other, so array elements go
 * through the same chain. The MyGetMethod overloads supply the operator and the generic enum
 * parser. Members other than fields and properties are ignored or give null.
 */
using System.Reflection;

namespace Ru.RenleRen.Helpers;

public static class ReflectionHelpers
{
    public static bool IsStatic(this MemberInfo memberInfo)
    {
        var fi = memberInfo as FieldInfo;
        var pi = memberInfo as PropertyInfo;
        // For a property, the first accessor returned, public or not, decides.
        return (fi.IsNotNull() && fi.IsStatic) || (pi.IsNotNull() && pi.GetAccessors(true)[0].IsStatic);
    }

    public static bool IsArray(this MemberInfo memberInfo)
    {
        var ret = false;
        var fi = memberInfo as FieldInfo;
        var pi = memberInfo as PropertyInfo;
        if (fi.IsNotNull())
        {
            ret = fi.FieldType.IsArray;
        }

        if (pi.IsNotNull())
        {
            ret = pi.PropertyType.IsArray;
        }

        return ret;
    }

    public static Type? GetMemberType(this MemberInfo member)
    {
        return member switch {
            FieldInfo f => f.FieldType,
            PropertyInfo p => p.PropertyType,
            _ => null
        };
    }

    public static Type? GetArrayElementType(this MemberInfo member)
    {
        Type? ret = null;
        if (member.IsArray())
        {
            // GetElementType gives, for example, int for an int[] member; non-array members give
            // null.
            ret = member.GetMemberType()?.GetElementType();
        }

        return ret;
    }

    public static object? GetValue(this object obj, MemberInfo memberInfo)
    {
        object? retVal = null;

        var fi = memberInfo as FieldInfo;
        var pi = memberInfo as PropertyInfo;
        if (fi.IsNotNull())
        {
            retVal = fi.GetValue(obj);
        }

        if (pi.IsNotNull())
        {
            // Properties are read with an empty argument list, which suits only non-indexed
            // properties.
            retVal = pi.GetValue(obj, Array.Empty<object>());
        }

        return retVal;
    }

    public static void SetValue(this object obj, MemberInfo member, object? val)
    {
        var fi = member as FieldInfo;
        var pi = member as PropertyInfo;

        // The value is first converted to the field or property type; any other kind of member is
        // left untouched.
        fi?.SetValue(obj, val.DynamicCast(fi.FieldType));
        if (pi != null)
        {
            pi.SetValue(obj, val.DynamicCast(pi.PropertyType), null);
        }
    }

    private static object? DynamicCast(this object? source, Type destType)
    {
        object? ret = source;

        var sType = source?.GetType();
        // Null, a value already of the destination type, or a value assignable to it is returned
        // unchanged.
        if (sType != null && sType != destType && !destType.IsAssignableFrom(sType))
        {
            // Looks only for an explicit operator declared on the source type that takes the
            // source type and returns exactly the destination type.
            var meth = sType.MyGetMethod("op_Explicit", new Type[] { sType }, destType);
            if (meth.IsNotNull())
            {
                ret = meth.Invoke(null, new object[] { source });
            }
            else
            {
                // The method name is built from the destination type's short name, so a string
                // going to int calls IConvertible.ToInt32 and one going to bool calls ToBoolean.
                // The single null argument is the format provider.
                meth = sType.GetInterface("IConvertible")?.GetMethod("To" + destType.Name);
                if (meth.IsNotNull())
                {
                    ret = meth.Invoke(source, new object[1]);
                }
                else
                {
                    // Reached when the source has no IConvertible method for the enum's name. A
                    // string is parsed by the generic EnumHelpers.ToEnumValue made for the enum
                    // type; other values go to Enum.ToObject.
                    if (destType.IsEnum)
                    {
                        if (source is string)
                        {
                            var conv = MyGetMethod(typeof(EnumHelpers), "ToEnumValue", 1, new Type[] { source.GetType() });
                            var generic = conv!.MakeGenericMethod(destType);
                            ret = generic.Invoke(null, new object[] { source });
                        }
                        else if (source is ushort)
                        {
                            ret = Enum.ToObject(destType, (ushort)source);
                        }
                        else if (source is byte)
                        {
                            ret = Enum.ToObject(destType, (byte)source);
                        }
                        else
                        {
                            ret = Enum.ToObject(destType, source);
                        }
                    }
                    else
                    {
                        // A string bound for an array type is split on commas and each token is
                        // converted to the element type, so "1,2,3" going to int[] gives three
                        // ints.
                        if (destType.IsArray && source is string str)
                        {
                            var toks = str.Split(',');
                            ret = destType.CreateArray(toks);
                        }
                        else
                        {
                            // The remaining fallbacks try a constructor taking the source alone,
                            // then one taking the source and an int, which is passed 0.
                            var ctor = destType.GetConstructor(new Type[] { sType });
                            if (ctor.IsNotNull())
                            {
                                ret = ctor.Invoke(new object[] { source });
                            }
                            else
                            {
                                ctor = destType.GetConstructor(new Type[] { sType, typeof(int) });

                                if (ctor.IsNotNull())
                                {
                                    ret = ctor.Invoke(new object[] { source, 0 });
                                }
                                else
                                {
                                    // If the one-argument call throws, a second call adds a long
                                    // 0; if that also throws, its exception reaches the caller.
                                    try
                                    {
                                        ret = Activator.CreateInstance(destType, new object[] { source });
                                    }
                                    catch
                                    {
                                        try
                                        {
                                            ret = Activator.CreateInstance(destType, new object[] { source, 0L });
                                        }
                                        catch
                                        {
                                            throw;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return ret;
    }

    private static System.Array? CreateArray(this Type destType, object[] data)
    {
        System.Array? arr = null;
        var elementType = destType.GetElementType();
        // A type that is not an array has no element type and gives null.
        if (elementType.IsNotNull())
        {
            long length = data.Length;
            arr = Array.CreateInstance(elementType, length);
            for (var it = 0U; it < arr.Length; ++it)
            {
                // Each token goes through DynamicCast with the element type as destination, so for
                // int[] a token such as "7" becomes 7 through IConvertible.
                var element = data[it].DynamicCast(elementType);
                arr.SetValue(element, it);
            }
        }

        return arr;
    }

    /// <summary>
    /// Finds the only public generic method of that name with the given number of type parameters
    /// and exactly the given parameter types; zero or several matches give null.
    /// </summary>
    public static MethodInfo? MyGetMethod(this Type type, string name, int genericParameterCount, Type[] types)
    {
        MethodInfo? ret = null;
        var methods = type.GetMethods();
        var matches = new List<MethodInfo>();
        foreach (var methodInfo in methods)
        {
            if (methodInfo.Name == name)
            {
                if (methodInfo.IsGenericMethod && methodInfo.GetGenericArguments().Length == genericParameterCount)
                {
                    var params_ = methodInfo.GetParameters();
                    var isMatch = params_.Length == types.Length;
                    if (isMatch)
                    {
                        for (var i = 0; isMatch && i < types.Length; ++i)
                        {
                            isMatch = params_[i].ParameterType == types[i];
                        }
                    }

                    if (isMatch)
                    {
                        matches.Add(methodInfo);
                    }
                }
            }
        }

        if (matches.Count == 1)
        {
            ret = matches[0];
        }

        return ret;
    }

    /// <summary>
    /// Non-generic counterpart that also requires the return type to equal outputType exactly,
    /// which tells apart op_Explicit overloads that differ only by return type; no match or an
    /// ambiguous one gives null.
    /// </summary>
    public static MethodInfo? MyGetMethod(this Type type, string name, Type[] inputTypes, Type outputType)
    {
        MethodInfo? ret = null;

        var methods = type.GetMethods();
        var matches = new List<MethodInfo>();

        var inputSiz = inputTypes.Length;

        foreach (var methodInfo in methods)
        {
            if (methodInfo.Name == name)
            {
                if (!methodInfo.IsGenericMethod)
                {
                    var params_ = methodInfo.GetParameters();
                    var isMatch = params_.Length == inputSiz;
                    if (isMatch)
                    {
                        for (var i = 0; isMatch && i < inputSiz; ++i)
                        {
                            isMatch = params_[i].ParameterType == inputTypes[i];
                        }
                    }

                    if (isMatch)
                    {
                        isMatch = methodInfo.ReturnParameter.ParameterType == outputType;
                        if (isMatch)
                        {
                            matches.Add(methodInfo);
                        }
                    }
                }
            }
        }

        if (matches.Count == 1)
        {
            ret = matches[0];
        }

        return ret;
    }
}
