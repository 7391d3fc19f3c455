/*
 * Turns public fields and properties marked with LSerializeAttribute into lines of the form
 * name='value', and reads such lines back into a new instance. Serialize writes each value with
 * ToString and joins array elements with commas. Deserialize passes each value as a string to
 * ReflectionHelpers.SetValue, which converts it to the member's type. Example: a marked int[]
 * property Ids holding 1 and 2 becomes Ids='1,2'.
 */
using System.Linq;
using System.Reflection;

namespace Ru.RenleRen.Helpers;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class LSerializeAttribute : Attribute
{
    /// <summary>
    /// When this is null or empty, the member's own name is used as the key.
    /// </summary>
    public readonly string? MappedName;

    public LSerializeAttribute(string? mappedName = null)
    {
        this.MappedName = mappedName;
    }
}

public static class LightSerialization
{
    public static string[] Serialize(this object obj)
    {
        var lines = new List<string>();
        var members = obj.GetType().GetMembers();
        foreach (var member in members)
        {
            if (GenericHelpers.GetCustomAttribute(member, typeof(LSerializeAttribute)) is LSerializeAttribute attr)
            {
                var mappedName = attr.MappedName;
                if (mappedName.IsNullOrEmpty())
                {
                    mappedName = member.Name;
                }

                var val = obj.GetValue(member);
                // a null member writes no line and so stays null when read back
                if (val is null)
                {
                    continue;
                }

                if (member.IsArray())
                {
                    Array arr = (Array)val!;
                    var strVal = string.Empty;
                    for (var i = 0; i < arr.Length; ++i)
                    {
                        var s = arr.GetValue(i)!.ToString();
                        strVal = strVal + "," + s;
                    }

                    // Every element was written with a leading comma, so the first character is
                    // dropped; an empty array gives Name=''.
                    if (strVal.Length > 0)
                    {
                        strVal = strVal[1..strVal.Length];
                    }

                    lines.Add("" + mappedName + "='" + strVal + "'");
                }
                else
                {
                    var strVal = val!.ToString();
                    lines.Add("" + mappedName + "='" + strVal + "'");
                }
            }
        }

        return lines.ToArray();
    }

    public static T? Deserialize<T>(this string[] lines)
    {
        T? retObj = default;
        var tType = typeof(T);
        // Only a type with a public parameterless constructor can be read back; otherwise the
        // result is default(T) and the lines are ignored.
        var constructor = typeof(T).GetConstructor(Array.Empty<Type>());
        if (constructor.IsNotNull())
        {
            retObj = (T)constructor.Invoke(Array.Empty<object>());
            foreach (var line in lines)
            {
                // Splitting at the first '=' keeps any later '=' inside the value. Trim then
                // removes the surrounding quotes, and also any quotes at either end of the value
                // itself.
                var parts = line.Split('=', 2);
                if (parts.Length == 2)
                {
                    var name = parts[0];
                    var val = parts[1].Trim('\'');
                    // a member serialized under its mapped name is found by that name
                    var matches = tType.GetMembers()
                        .Where(m => (GenericHelpers.GetCustomAttribute(m, typeof(LSerializeAttribute)) as LSerializeAttribute)?.MappedName is { Length: > 0 } mapped ? mapped == name : m.Name == name)
                        .ToArray();
                    // Members without a mapped name are matched by their declared name, whether or
                    // not they carry the attribute; a line that matches no member, or several, is
                    // skipped.
                    if (matches.Length == 1)
                    {
                        var member = matches[0];
                        retObj!.SetValue(member, val);
                    }
                }
            }
        }

        return retObj;
    }
}
