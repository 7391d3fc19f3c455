/*
 * Reads names that enum members carry in custom attributes. Each getter finds the public field
 * named after the value and returns a string from an attribute of a given type on that field. Most
 * getters go through GetAttribute with an attribute type that implements INameAttribute.
 * GetSynonyms and GetCombinedSynonyms read SynonymsAttribute themselves. A missing field or
 * attribute gives an empty string or an empty array.
 */
using System.Reflection;

namespace Ru.RenleRen.Helpers;

public static partial class AttributeHelpers
{
    public static string[] GetSynonyms(this Enum value)
    {
        var ret = Array.Empty<string>();

        var enumType = value.GetType();
        // Enum.GetName yields null for a value that matches no declared member, such as an
        // undefined number or a combination of flags, and that leads to the empty array.
        var enumStr = Enum.GetName(enumType, value);
        if (enumStr.IsNotNull())
        {
            var memInfo = enumType.GetField(enumStr);
            if (memInfo.IsNotNull())
            {
                if (Attribute.GetCustomAttribute(memInfo, typeof(Attributes.CommonAttributes.SynonymsAttribute)) is Attributes.CommonAttributes.SynonymsAttribute attr)
                {
                    ret = attr.Synonyms;
                }
            }
        }

        return ret;
    }

    public static string GetName(this Enum value)
    {
        return value.GetAttribute<Attributes.CommonAttributes.NameAttribute>();
    }

    /// <summary>
    /// Gives the same result as GetName.
    /// </summary>
    public static string ToFriendlyName(this Enum value)
    {
        return value.GetName();
    }

    public static string GetCommandName(this Enum value)
    {
        return value.GetAttribute<Attributes.CommonAttributes.CommandNameAttribute>();
    }

    public static string GetArgumentName(this Enum value)
    {
        return value.GetAttribute<Attributes.CommonAttributes.ArgumentNameAttribute>();
    }

    public static string GetDeviceName(this Enum value)
    {
        return value.GetAttribute<Attributes.CommonAttributes.DeviceNameAttribute>();
    }

    public static string GetDeviceMnemonic(this Enum value)
    {
        return value.GetAttribute<Attributes.CommonAttributes.DeviceMnemonicAttribute>();
    }

    public static string GetFileFilter(this Enum value)
    {
        return value.GetAttribute<Attributes.CommonAttributes.FileFilterAttribute>();
    }

    public static string GetExternalName(this Enum value)
    {
        return value.GetAttribute<Attributes.CommonAttributes.ExternalNameAttribute>();
    }

    public static string GetCombinedSynonyms(this Enum value)
    {
        var ret = string.Empty;

        var enumType = value.GetType();
        var enumStr = Enum.GetName(enumType, value);
        if (enumStr.IsNotNull())
        {
            var memInfo = enumType.GetField(enumStr);
            if (memInfo.IsNotNull())
            {
                if (Attribute.GetCustomAttribute(memInfo, typeof(Attributes.CommonAttributes.SynonymsAttribute)) is Attributes.CommonAttributes.SynonymsAttribute attr)
                {
                    ret = attr.CombinedName;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Имя из атрибута A у элемента перечисления; пустая строка, если атрибута нет
    /// </summary>
    public static string GetAttribute<A>(this Enum value) where A : Attributes.CommonAttributes.INameAttribute
    {
        // The field is looked up by value.ToString(). A value with no single named member, such as
        // a combination of flags written as a list of names, finds no field and yields the empty
        // string.
        var memInfo = value.GetType().GetField(value.ToString());
        return memInfo.IsNotNull() && Attribute.GetCustomAttribute(memInfo, typeof(A)) is A attr ? attr.Name ?? string.Empty : string.Empty;
    }
}
