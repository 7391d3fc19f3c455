using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

using Ru.RenleRen.DEC.Common.PDP11;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays.Attributes;

using static Ru.RenleRen.Helpers.StringHelpers;
using static Ru.RenleRen.Helpers.ReflectionHelpers;
using static Ru.RenleRen.Helpers.GenericHelpers;
using static Ru.RenleRen.Helpers.ArrayHelpers;

namespace Ru.RenleRen.Helpers
{

    public static class MapperHelpers
    {

        /// <summary>
        /// Установка значений всех элементов массива типа MappedArray<T> в одно значение - утилита обнуления массива к примеру 
        /// </summary>
        /// <param name="arr">обрабатываемый массив</param>
        /// <param name="val">устанавливаемое значение</param>
        /// <typeparam name="T">тип элементов массива</typeparam>
        public static void Clear<T>(this MappedArray<T> arr, T val = default(T))
        {
            // Writes val through the array's indexer for each index from 0 to Count - 1, so an
            // empty array is left untouched; with the default argument numeric elements become 0
            // and reference elements null.
            for (int index = 0; index < arr.Count; index++)
            {
                arr[index] = val;
            }
        }

        /// <summary>
        /// Forwards to the generic Clear with ushort as T and 0 as the default fill value.
        /// </summary>
        public static void Clear(this MappedArray<ushort> arr, ushort val = 0) => Clear<ushort>(arr, val);

        /// <summary>
        /// Reads one element of a mapped array from the underlying byte buffer. The element type is
        /// the first generic argument of the array object's base type, and its size comes from
        /// GetTypeLength or a FullLengthAttribute. The element's byte slice is then turned into T.
        /// A null array yields default(T).
        /// </summary>
        public static T? GetValue<T>(this MappedArray<T>? obj, long elementIndex)
        {
            T? result = default(T?);
            if (IsNotNull(obj))
            {
                // _Data and _BaseOffset are non-public members of BaseMappedClass, so they are
                // read by reflection; a mapped object is a window onto the buffer starting at
                // _BaseOffset.
                FieldInfo? objDataFieldInfo = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo? objOffsetFieldInfo = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);
                MappedToByteArray mappedData = (MappedToByteArray)objDataFieldInfo?.GetValue(obj)!;
                long objOffset = (long)objOffsetFieldInfo?.GetValue(obj)!;

                // Pushes the array onto the static trail so that named-length lookups made while
                // sizing the element can see this array and its parents; the throw branches below
                // and the normal exit pop it again.
                trail = new Chain() { Obj = obj, Prev = trail };

                // индекс в массиве - то значение, возвращаемое функцией
                long off = objOffset;

                // базовый тип 
                Type? memberTypeBase = obj.GetType().BaseType?.GetGenericArguments()[0];

                // Only element types derived from BaseMappedClass, or equal to T, are accepted;
                // for a MappedArray<ushort> read as ushort the second test holds and GetTypeLength
                // falls back to the typeLens table, giving 2 bytes.
                if (IsNotNull(memberTypeBase) && (memberTypeBase.IsSubclassOf(typeof(BaseMappedClass)) || (memberTypeBase == typeof(T))))
                {
                    long memberLen = memberTypeBase.GetTypeLength();
                    // A FullLengthAttribute on the element type overrides the length computed from
                    // its mapped members, and the stride between elements follows it.
                    if ((GetCustomAttribute(memberTypeBase!, typeof(FullLengthAttribute)) as FullLengthAttribute) is FullLengthAttribute fullLength)
                    {
                        memberLen = fullLength.SizeInBytes;
                    }

                    // Counts whole elements only. Example: a 100-byte buffer, base offset 4 and
                    // 6-byte elements give (100 - 4) / 6 = 16 elements, so index 16 throws, while
                    // index 2 maps to bytes 16 up to 22.
                    long arrayLen = (mappedData.Bytes.Length - off) / memberLen;
                    if (elementIndex >= arrayLen)
                    {
                        trail = trail.Prev!;
                        throw new IndexOutOfRangeException();
                    }
                    //
                    MappedToByteArray member = mappedData[new MyRange(off + elementIndex * memberLen, off + (elementIndex + 1) * memberLen)];
                    // если тип которого массив наследован от BaseMappedClass
                    if (memberTypeBase.IsSubclassOf(typeof(BaseMappedClass)))
                    {
                        // Nested record elements are built with their (MappedToByteArray, long)
                        // constructor over the element slice, with offset 0 because the slice
                        // already begins at the element.
                        result = (T)memberTypeBase.GetConstructor(new[] { typeof(MappedToByteArray), typeof(long) })!.Invoke(new object[] { member, 0L });
                    }
                    else if (typeof(T) == typeof(byte))
                    {
                        // For byte elements the first byte of the slice is passed through
                        // IConvertible.ToByte by reflection, giving a boxed byte that can be cast
                        // to T.
                        result = (T)typeof(byte).GetInterface("IConvertible")?.GetMethod("To" + typeof(T).Name)!.Invoke(member.Bytes[0], new object?[1] { null })!;
                    }
                    else if (typeof(T) == typeof(ushort))
                    {
                        // For ushort elements the first entry of the slice's Words view is
                        // converted the same way with ToUInt16.
                        result = (T)typeof(ushort).GetInterface("IConvertible")?.GetMethod("To" + typeof(T).Name)!.Invoke(member.Words[0], new object?[1] { null })!;
                    }
                    else
                    {
                        trail = trail.Prev!;
                        throw new ArgumentException(typeof(T).Name + " is not 'byte' of 'UInt16'");
                    }
                }
                else
                {
                    trail = trail.Prev!;
                    throw new ArgumentException(typeof(T).Name + " is not BaseMappedClass child class");
                }

                // Empties and unlinks the node pushed above, restoring the trail to its state at
                // entry.
                trail.Obj = null;
                trail = trail.Prev!;
            }

            // A returned nested record gets the array as its _Parent, and the non-public static
            // UpdateParent is then run on it, so name lookups in GetValueByMacName can climb from
            // the element to the array. Both members are looked up by reflection and skipped if
            // not found.
            if (IsNotNull(result) && result.GetType().IsSubclassOf(typeof(BaseMappedClass)))
            {
                FieldInfo? fldParent = typeof(BaseMappedClass).GetField("_Parent", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo? updateParentMethod = typeof(BaseMappedClass).GetMethod("UpdateParent", BindingFlags.Static | BindingFlags.NonPublic, Type.DefaultBinder, new Type[] { typeof(BaseMappedClass) }, null);
                fldParent?.SetValue(result, obj);
                updateParentMethod?.Invoke(result, new object[1] { result });
            }

            return result;
        }

        /// <summary>
        /// Получение значения члена класса по его имени
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="memberName"></param>
        /// <returns></returns>
        /// <exception cref="IndexOutOfRangeException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static object? GetValue(this BaseMappedClass? obj, [CallerMemberName] string memberName = "")
        {
            // Property getters call this with CallerMemberName supplying their own name. The
            // member's byte offset is the object's base offset plus the summed lengths of the
            // mapped members declared before it, and the MapAttribute chooses how the bytes are
            // decoded. A null object, a name that matches no member or several members, or a
            // member without MapAttribute all yield null.
            object? result = null;
            if (IsNotNull(obj))
            {
                Type objType = obj.GetType();
                FieldInfo? objDataFieldInfo = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo? objOffsetFieldInfo = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);
                MappedToByteArray mappedData = (MappedToByteArray)objDataFieldInfo?.GetValue(obj)!;
                long objOffset = (long)objOffsetFieldInfo?.GetValue(obj)!;

                // Makes this object visible to named-length lookups while the member's offset and
                // length are resolved.
                trail = new Chain() { Obj = obj, Prev = trail };

                // получаем объект класса
                var objMember = objType.GetMember(memberName);
                //
                if (IsNotNull(objMember) && (objMember.Length == 1))
                {
                    // GetMember returns every member with the given name, so when the name matches
                    // more than one member nothing is decoded and the result stays null.
                    MemberInfo member = objMember[0];
                    Type? memberType = ReflectionHelpers.GetMemberType(member);
                    // The private GetOffsetByMemberName overload is chosen because obj is a
                    // BaseMappedClass. Example: a 2-byte and a 4-byte member declared before this
                    // one put it 6 bytes past the object's base offset, unless a SetAttribute
                    // moves the running offset.
                    long memberOffset = objOffset + obj.GetOffsetByMemberName(memberName);
                    //
                    if ((GetCustomAttribute(member, typeof(MapAttribute)) as MapAttribute) is MapAttribute attr)
                    {
                        string fullTypeName = IsNotNull(memberType) ? memberType.FullName ?? string.Empty : string.Empty;
                        bool isArray = IsNotNull(memberType) && memberType.IsArray;
                        //
                        long memberLen = 0;
                        // With neither a fixed Length nor a MapName, a slice starting at the
                        // member's offset is handed to DynamicCast, which picks a conversion by
                        // the member type, such as a constructor taking the slice; array members
                        // of this kind throw NotImplementedException.
                        if ((attr.Length == 0) && IsNullOrEmpty(attr.MapName))
                        {
                            if (isArray)
                            {
                                throw new NotImplementedException("MapperHelpers.GetValue isArray = true");
                            }
                            memberLen = GetTypeLength(objType);
                            result = DynamicCast(mappedData[new MyRange(memberOffset, mappedData.Bytes.Length - memberLen + memberOffset)], memberType, attr);
                        }
                        else
                        {
                            // GetMemberLength resolves the byte length from Length, from a MapName
                            // expression, or through the Choices table.
                            memberLen = memberType.GetMemberLength(attr);
                            // Ordinal members are decoded by shape: arrays through CreateArray,
                            // strings as ASCII with trailing NULs removed, one byte as a byte, two
                            // bytes as a word, and any other positive length by DynamicCast of the
                            // exact slice. Four-byte members throw, and a length of 0 leaves the
                            // result null.
                            if (attr.DataType == PDP11Type.Ordinal)
                            {
                                //
                                if (isArray)
                                {
                                    // массив значений - создаём
                                    result = CreateArray(member, memberLen, mappedData.Bytes, memberOffset, attr);
                                }
                                else if (IsCIEQ(fullTypeName, typeof(string).FullName))
                                {
                                    // Значение - строка ANSI-1252
                                    result = Encoding.ASCII.GetString(mappedData.Bytes.ToArray(), (int)memberOffset, (int)memberLen).TrimEnd('\0');
                                }
                                else
                                {
                                    // Другое значение
                                    if (memberLen == 1)
                                    {
                                        result = mappedData.Bytes[memberOffset];
                                    }
                                    else if (memberLen == 2)
                                    {
                                        // Only BigByteEndian selects GetBEWord; every other
                                        // DataOrder, BigWordEndian included, falls to GetLEWord.
                                        result = attr.DataOrder == ByteOrder.BigByteEndian ? BytesWordsGenericHelpers.GetBEWord(mappedData.Bytes, memberOffset) : BytesWordsGenericHelpers.GetLEWord(mappedData.Bytes, memberOffset);
                                        if (memberType != typeof(ushort))
                                        {
                                            // преобразуем к типу члена класса
                                            ushort word = (ushort)result!;
                                            // For a member whose type is not ushort, the boxed
                                            // word is converted through a static explicit operator
                                            // from ushort declared on the member type, and only
                                            // when that operator returns exactly the member type;
                                            // otherwise the boxed ushort is returned unchanged.
                                            MethodInfo? explicitOp = memberType.GetMethod("op_Explicit", new Type[] { typeof(ushort) });
                                            if (IsNotNull(explicitOp) && (explicitOp.ReturnType == memberType))
                                            {
                                                result = explicitOp.Invoke(null, new object[] { word })!;
                                            }
                                        }
                                    }
                                    else if (memberLen == 4)
                                    {
                                        // Four-byte members are rejected in this accessor, whereas
                                        // OneWayMapper reads four-byte int and uint members
                                        // directly.
                                        throw new ArgumentOutOfRangeException("MapperHelpers.GetValue need checking for len = 4 ");
                                    }
                                    else
                                    {
                                        if (memberLen > 0)
                                        {
                                            // Other lengths, such as a 6-byte member, go through
                                            // DynamicCast of the exact slice, where an IArray
                                            // member type gets a Bytes or Words view and an
                                            // integer of up to 8 bytes is assembled in the
                                            // attribute's byte order.
                                            result = mappedData[new MyRange(memberOffset, memberOffset + memberLen)].DynamicCast(memberType, attr);
                                        }
                                    }
                                }
                            }
                            else if (attr.DataType == PDP11Type.Radix50)
                            {
                                // Rounds the byte length up to whole 16-bit words, each holding
                                // three RADIX-50 characters: 6 bytes give 3 words, and 5 bytes
                                // also give 3. BigWordEndian selects InvertRadix50, and any other
                                // order selects Radix50.
                                long wordCount = (memberLen + 1) / 2;
                                result = attr.DataOrder == ByteOrder.BigWordEndian ? Converters.InvertRadix50(mappedData.Bytes.GetWords(memberOffset, wordCount)) : Converters.Radix50(mappedData.Bytes.GetWords(memberOffset, wordCount));
                            }
                            else
                            {
                                throw new ArgumentOutOfRangeException("MapperHelpers.GetValue Invalid DataType in Map Attribute");
                            }
                        }
                    }
                }

                trail.Obj = null;
                trail = trail.Prev!;
            }
            // Same parent wiring as the array accessor: a nested record read from a member gets
            // this object as its _Parent, so later named lookups made from the child can reach the
            // container's values.
            if (IsNotNull(result) && result.GetType().IsSubclassOf(typeof(BaseMappedClass)))
            {
                FieldInfo? fldParent = typeof(BaseMappedClass).GetField("_Parent", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo? updateParentMethod = typeof(BaseMappedClass).GetMethod("UpdateParent", BindingFlags.Static | BindingFlags.NonPublic, Type.DefaultBinder, new Type[] { typeof(BaseMappedClass) }, null);
                fldParent?.SetValue(result, obj);
                updateParentMethod?.Invoke(result, new object[1] { result });
            }

            return result;
        }

        /// <summary>
        /// Установка значения одного из членов массива
        /// </summary>
        /// <typeparam name="T">Тип значений в массиве</typeparam>
        /// <param name="obj">Массив куда значение устанавливается</param>
        /// <param name="elementIndex">Индекс в массиве</param>
        /// <param name="value">Значение устанавливаемое</param>
        /// <exception cref="FormatException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static void SetValue<T>(this MappedArray<T>? obj, long elementIndex, T? value)
        {
            // Writes one element of a mapped array. The value's runtime type must equal the
            // array's element type, so a null value or one of a derived type throws
            // ArgumentException. Nested records are copied byte by byte from their own buffer into
            // the element slot, and byte or ushort values go to the slot's first byte or word. A
            // null array is ignored.
            if (IsNotNull(obj))
            {
                FieldInfo? objDataFieldInfo = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo? objOffsetFieldInfo = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);
                MappedToByteArray mappedData = (MappedToByteArray)objDataFieldInfo?.GetValue(obj)!;
                long objOffset = (long)objOffsetFieldInfo?.GetValue(obj)!;

                trail = new Chain() { Obj = obj, Prev = trail };

                var objType = obj.GetType();


                // индекс в массиве - то значение, возвращаемое функцией
                long off = objOffset;

                // базовый тип массива
                Type? memberTypeBase = obj.GetType().BaseType?.GetGenericArguments()[0];

                Type? valType = value?.GetType();

                if (IsNotNull(memberTypeBase) && IsNotNull(valType) && (memberTypeBase == valType) && (memberTypeBase.IsSubclassOf(typeof(BaseMappedClass)) || (memberTypeBase == typeof(T))))
                {
                    if (valType.IsSubclassOf(typeof(BaseMappedClass)) || (valType == typeof(T)))
                    {
                        // получаем данные члена класса
                        FieldInfo? memDataFieldInfo = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                        FieldInfo? memOffsetFieldInfo = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);
                        MappedToByteArray memberData = (MappedToByteArray)memDataFieldInfo?.GetValue(obj)!;
                        long memberOffset = (long)memOffsetFieldInfo?.GetValue(obj)!;
                        //
                        long memberLen = memberTypeBase.GetTypeLength();

                        // The element length follows the same rule as the reader: GetTypeLength,
                        // overridden by a FullLengthAttribute on the element type.
                        if ((GetCustomAttribute(memberTypeBase!, typeof(FullLengthAttribute)) as FullLengthAttribute) is FullLengthAttribute fullLength)
                        {
                            memberLen = fullLength.SizeInBytes;
                        }

                        MappedToByteArray member = mappedData[new MyRange(off + elementIndex * memberLen, off + (elementIndex + 1) * memberLen)];
                        // если тип которого массив наследован от BaseMappedClass
                        if (valType.IsSubclassOf(typeof(BaseMappedClass)))
                        {
                            // получаем данные члена класса
                            FieldInfo? valDataFieldInfo = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                            FieldInfo? valOffsetFieldInfo = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);
                            MappedToByteArray valueData = (MappedToByteArray)valDataFieldInfo?.GetValue(value)!;
                            long valueOffset = (long)valOffsetFieldInfo?.GetValue(value)!;
                            //
                            long valueMemberLen = valType.GetTypeLength();
                            if ((GetCustomAttribute(memberTypeBase!, typeof(FullLengthAttribute)) as FullLengthAttribute) is FullLengthAttribute fullLengthVal)
                            {
                                valueMemberLen = fullLengthVal.SizeInBytes;
                            }

                            // The value record must occupy exactly as many bytes as an element
                            // slot; a mismatch throws FormatException before anything is written.
                            if (memberLen != valueMemberLen)
                            {
                                trail = trail.Prev!;
                                throw new FormatException($"Mismatch member's length - member length {memberLen} vs object length {valueMemberLen}");
                            }

                            // Same bound as in GetValue<T>: only whole elements after the base
                            // offset are addressable. Example: 50 bytes after offset 0 with 8-byte
                            // elements allow indexes 0 to 5.
                            long arrayLen = (mappedData.Bytes.Length - off) / memberLen;
                            if (elementIndex >= arrayLen)
                            {
                                trail = trail.Prev!;
                                throw new IndexOutOfRangeException();
                            }
                            //
                            for (int i = 0; i < valueMemberLen; i++)
                            {
                                // Copies starting at the value's own base offset, so a record that
                                // is itself a window into a larger buffer is read from the right
                                // place.
                                member.Bytes[i] = valueData.Bytes[valueOffset + i];
                            }
                        }
                        else if (typeof(T) == typeof(byte))
                        {
                            // Converted through IConvertible, which here keeps the number
                            // unchanged because the value's type already equals T.
                            member.Bytes[0] = ((IConvertible?)value)!.ToByte(null);
                        }
                        else if (typeof(T) == typeof(ushort))
                        {
                            member.Words[0] = ((IConvertible?)value)!.ToUInt16(null);
                        }
                        else
                        {
                            trail = trail.Prev!;
                            throw new ArgumentException(typeof(T).Name + " is not 'byte' of 'UInt16'");
                        }
                    }
                }
                else
                {
                    trail = trail.Prev!;
                    throw new ArgumentException(typeof(T).Name + " is not 'BaseMappedClass' child class, not 'byte' and not 'UInt16'");
                }

                trail.Obj = null;
                trail = trail.Prev!;
            }
        }

        /// <summary>
        /// Установка значения члена класса, имя которого - имя вызывающего свойства
        /// (memberName типа object, чтобы вызовы SetValue(obj, имя, строка) выбирали перегрузку ниже)
        /// </summary>
        public static void SetValue(this BaseMappedClass obj, object value, [CallerMemberName] object memberName = null!) => SetValue(obj, (string)memberName, value);

        /// <summary>
        /// Writes one mapped member, located as in GetValue by name and by the summed lengths of
        /// the members before it. A record value of exactly the member's type is copied in byte by
        /// byte; otherwise the member's MapAttribute decides the encoding. Names that match no
        /// member or several members, and members that have no MapAttribute and are not assigned a
        /// record of their own type, are left unchanged. A null obj does nothing.
        /// </summary>
        public static void SetValue(this BaseMappedClass obj, string memberName, object value)
        {
            if (IsNotNull(obj))
            {

                FieldInfo? objDataFieldInfo = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo? objOffsetFieldInfo = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);
                MappedToByteArray mappedData = (MappedToByteArray)objDataFieldInfo?.GetValue(obj)!;
                long objOffset = (long)objOffsetFieldInfo?.GetValue(obj)!;

                // Makes this object visible to named-length lookups while the member's offset and
                // length are resolved.
                trail = new Chain() { Obj = obj, Prev = trail };

                // получаем объект класса
                var objMember = obj.GetType().GetMember(memberName);
                //
                if (IsNotNull(objMember) && (objMember.Length == 1))
                {
                    MemberInfo member = objMember[0];
                    long memberOffset = objOffset + obj.GetOffsetByMemberName(memberName);
                    //
                    Type? memberType = ReflectionHelpers.GetMemberType(member);
                    Type valType = value.GetType();
                    bool isBaseMappedClassMember = memberType.IsSubclassOf(typeof(BaseMappedClass));
                    bool isBaseMappedClassValue = valType.IsSubclassOf(typeof(BaseMappedClass));
                    // Record-to-record assignment needs identical runtime types and equal
                    // GetTypeLength values; only then are the value's bytes, taken from its own
                    // base offset, copied over the member's bytes.
                    if ((memberType == valType) && isBaseMappedClassMember && isBaseMappedClassValue)
                    {
                        // получаем данные члена класса
                        FieldInfo? fldDataVal = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                        FieldInfo? fldOffsetVal = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);
                        MappedToByteArray mappedDataVal = (MappedToByteArray)fldDataVal?.GetValue(value)!;
                        long memberOffsetVal = (long)fldOffsetVal?.GetValue(value)!;
                        //
                        long memberTypeLen = memberType.GetTypeLength();
                        long valueTypeLen = valType.GetTypeLength();
                        if (memberTypeLen != valueTypeLen)
                        {
                            throw new FormatException($"Mismatch member's length - member length {memberTypeLen} vs object length {valueTypeLen}");
                        }
                        //
                        for (int i = 0; i < valueTypeLen; i++)
                        {
                            mappedData.Bytes[memberOffset + i] = mappedDataVal.Bytes[memberOffsetVal + i];
                        }
                    }
                    else if ((GetCustomAttribute(member, typeof(MapAttribute)) as MapAttribute) is MapAttribute attr)
                    {
                        //
                        string fullTypeName = IsNotNull(memberType) ? memberType.FullName ?? string.Empty : string.Empty;
                        bool isArray = IsNotNull(memberType) && memberType.IsArray;
                        //
                        long memberLen = memberType.GetMemberLength(attr);
                        //
                        if (attr.DataType == PDP11Type.Ordinal)
                        {
                            if (isArray)
                            {
                                // массив значений - создаём
                                Array arr = (Array)value;
                                // Array members accept only a byte[] of exactly the mapped length;
                                // anything else throws NotImplementedException before any byte
                                // changes.
                                if (arr.Length != memberLen)
                                {
                                    throw new NotImplementedException("MapperHelpers.SetValue length of array memeber and array value differ");
                                }
                                if (arr.GetType().FullName != typeof(byte[]).FullName)
                                {
                                    throw new NotImplementedException("MapperHelpers.SetValue array value is not byte[]");
                                }
                                for (int i = 0; i < memberLen; i++)
                                {
                                    mappedData.Bytes[memberOffset + i] = (byte)arr.GetValue(i)!;
                                }
                            }
                            else if (IsCIEQ(fullTypeName, typeof(string).FullName))
                            {
                                // Значение - строка ANSI-1252
                                byte filler = 0x00;
                                // The string is converted with ToBytes and then padded. Example: a
                                // 6-byte member given "AB", with no FillCharAttribute, receives
                                // 'A', 'B' and four zero bytes. Strings longer than the member are
                                // cut at the member length.
                                IArray<byte> strBytes = ((string)value).ToBytes();

                                if ((GetCustomAttribute(member, typeof(FillCharAttribute)) as FillCharAttribute) is FillCharAttribute fillChar)
                                {
                                    filler = (byte)fillChar.Filler;
                                }
                                //
                                for (int i = 0; i < memberLen; i++)
                                {
                                    // Stops at the end of the buffer instead of throwing, so a
                                    // member that overhangs the data is written only in part.
                                    if (memberOffset + i >= mappedData.Bytes.Length)
                                    {
                                        break;
                                    }
                                    if (i < strBytes.Length)
                                    {
                                        mappedData.Bytes[memberOffset + i] = strBytes[i];
                                    }
                                    else
                                    {
                                        mappedData.Bytes[memberOffset + i] = filler;
                                    }
                                }

                            }
                            else
                            {
                                // Другое значение
                                if (memberLen == 1)
                                {
                                    // The boxed value is unboxed directly, so it must be a byte; a
                                    // boxed int holding the same number throws
                                    // InvalidCastException.
                                    mappedData.Bytes[memberOffset] = (byte)value;
                                }
                                else if (memberLen == 2)
                                {
                                    ushort valU;
                                    // A value that is not a ushort is converted through a static
                                    // explicit operator found on the value's own type, taking that
                                    // type and returning ushort; without such an operator the
                                    // value is unboxed as ushort, which throws
                                    // InvalidCastException for a boxed int.
                                    if (valType != typeof(ushort))
                                    {
                                        MethodInfo? explicitOp = valType.GetMethod("op_Explicit", new Type[] { valType });
                                        if (IsNull(explicitOp) || (explicitOp.ReturnType != typeof(ushort)))
                                        {
                                            valU = (ushort)value;
                                        }
                                        else
                                        {
                                            valU = (ushort)explicitOp.Invoke(null, new object[] { value })!;
                                        }

                                    }
                                    else
                                    {
                                        valU = (ushort)value;
                                    }

                                    // Only BigByteEndian stores the high byte first; every other
                                    // order stores the word little-endian, matching the reader.
                                    if (attr.DataOrder == ByteOrder.BigByteEndian)
                                    {
                                        mappedData.Bytes.PutBEWord(memberOffset, valU);
                                    }
                                    else
                                    {
                                        mappedData.Bytes.PutLEWord(memberOffset, valU);
                                    }

                                }
                                else if (memberLen == 4)
                                {
                                    throw new ArgumentOutOfRangeException("MapperHelpers.SetValue vLen = 4");
                                }
                                else
                                {
                                    if (memberLen > 0)
                                    {
                                        // Other positive lengths are converted to byte[] with
                                        // DynamicCast and must match the member length exactly
                                        // before the member's bytes are overwritten.
                                        var castValue = value.DynamicCast(typeof(byte[]), attr);
                                        if (IsNull(castValue))
                                        {
                                            throw new NotImplementedException("MapperHelpers.SetValue array value can't cast to byte[]");
                                        }
                                        Array arr = (Array)castValue!;
                                        if (arr.Length != memberLen)
                                        {
                                            throw new NotImplementedException("MapperHelpers.SetValue length of array memeber and array value differ");
                                        }
                                        for (int i = 0; i < memberLen; i++)
                                        {
                                            mappedData.Bytes[memberOffset + i] = (byte)arr.GetValue(i)!;
                                        }
                                    }
                                }
                            }
                        }
                        else if (attr.DataType == PDP11Type.Radix50)
                        {
                            // RADIX-50 text is packed three characters per word into memberLen / 2
                            // words, starting at word index memberOffset / 2. Example: "ABCDE" in
                            // a 6-byte member fills word 0 from "ABC", word 1 from "DE", and word
                            // 2 with 0. A string rejected by IsRadix50 leaves the bytes unchanged.
                            string strVal = (string)value;
                            if (Converters.IsRadix50(strVal))
                            {
                                for (int i = 0; i < memberLen / 2; i++)
                                {
                                    int ls = i * 3; int le = i * 3 + 3;
                                    if (le > strVal.Length)
                                    {
                                        le = strVal.Length;
                                    }
                                    if (ls < strVal.Length)
                                    {
                                        mappedData.Words[memberOffset / 2 + i] = Converters.Rad50Encode(strVal[ls..le]);
                                    }
                                    else
                                    {
                                        mappedData.Words[memberOffset / 2 + i] = 0;
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException("Invalid DataType in Map Attribute");
                        }
                    }
                }

                trail.Obj = null;
                trail = trail.Prev!;
            }
        }

        /// <summary>
        /// Refreshes stored checksums of a BaseMappedClass by walking its mapped members in
        /// reflection order and tracking each member's buffer offset as OneWayMapper does. A
        /// CheckSummAttribute member takes no bytes itself. At that member, the words from the
        /// object's start up to the current offset are summed into a 16-bit value, and the marker
        /// member is set to true. The sum is then assigned to the next MapAttribute member, the one
        /// that holds the stored checksum word.
        /// </summary>
        public static void UpdateCheckSumms(this BaseMappedClass obj)
        {
            if (IsNotNull(obj))
            {
                Type objType = obj.GetType();

                FieldInfo? objDataFieldInfo = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo? objOffsetFieldInfo = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);
                MappedToByteArray mappedData = (MappedToByteArray)objDataFieldInfo?.GetValue(obj)!;
                long objOffset = (long)objOffsetFieldInfo?.GetValue(obj)!;

                var members = objType.GetMembers();
                // список членов
                long memberOffset = objOffset;
                // Carries the checksum from the marker member to the next mapped member; it is
                // cleared once that member has been assigned.
                bool partOfCheckSumFlag = false;
                ushort checkSum = 0;
                foreach (MemberInfo mi in members)
                {
                    if ((GetCustomAttribute(mi, typeof(SetAttribute)) as SetAttribute) is SetAttribute setAttribute)
                    {
                        // Absolute SetAttribute positions are relative to the object, so the
                        // object's base offset is added back to keep memberOffset in buffer
                        // coordinates.
                        UpdateOffset(ref memberOffset, setAttribute);
                        if (!setAttribute.IsOffset)
                        {
                            memberOffset += objOffset;
                        }
                    }
                    //
                    if ((GetCustomAttribute(mi, typeof(MapAttribute)) as MapAttribute) is MapAttribute mapAttribute)
                    {
                        if (partOfCheckSumFlag)
                        {
                            // Assigns the checksum through the member's field or property setter
                            // after converting it with DynamicCast.
                            obj.SetValue(mi, checkSum, null);
                            partOfCheckSumFlag = false;
                        }

                        Type? memberType = ReflectionHelpers.GetMemberType(mi);
                        memberOffset += memberType.GetMemberLength(mapAttribute);
                    }
                    else if ((GetCustomAttribute(mi, typeof(CheckSummAttribute)) as CheckSummAttribute) is CheckSummAttribute _)
                    {
                        checkSum = 0;
                        // Sums little-endian words in steps of 2 from the object's start. Example:
                        // with objOffset 0 and the marker at offset 6, the words at 0, 2 and 4 are
                        // added.
                        for (long memberOff = objOffset; memberOff < memberOffset; memberOff += 2)
                        {
                            checkSum += mappedData.Bytes.GetLEWord(memberOff);
                        }

                        partOfCheckSumFlag = true;
                        mappedData.Bytes.GetLEWord(memberOffset);
                        obj.SetValue(mi, true, null);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the mapped members of T from offset 0. Each static field or property whose
        /// MapAttribute has Length 0 receives the running byte offset at that point, converted to
        /// the member's type. Example: after a 2-byte and a 4-byte member, such a static marker
        /// receives 6. Every mapped member, static or not, then advances the offset by its resolved
        /// length, which is 0 for these markers unless a MapName gives one.
        /// </summary>
        public static void StaticFieldsValueUpdater<T>()
        {
            // все члены класса
            var members = typeof(T).GetMembers();
            //
            // список членов
            long memberOffset = 0;
            foreach (MemberInfo mi in members)
            {
                if ((GetCustomAttribute(mi, typeof(SetAttribute)) as SetAttribute) is SetAttribute setAttribute)
                {
                    UpdateOffset(ref memberOffset, setAttribute);
                }
                //
                if ((GetCustomAttribute(mi, typeof(MapAttribute)) as MapAttribute) is MapAttribute mapAttribute)
                {

                    FieldInfo? fld = mi as FieldInfo;
                    PropertyInfo? prp = mi as PropertyInfo;
                    Type? memberType = ReflectionHelpers.GetMemberType(mi);

                    if (((IsNotNull(fld) && fld!.IsStatic) || (IsNotNull(prp) && prp!.GetAccessors(true)[0].IsStatic)) && (mapAttribute.Length == 0))
                    {
                        if (IsNotNull(fld))
                        {
                            // The long offset is converted to the member's type by DynamicCast, so
                            // an int static receives ToInt32 of it.
                            fld.SetValue(null, memberOffset.DynamicCast(fld.FieldType, mapAttribute));
                        }
                        else if (IsNotNull(prp))
                        {
                            prp.SetValue(null, memberOffset.DynamicCast(prp.PropertyType, mapAttribute));
                        }
                    }

                    long memberLen = memberType.GetMemberLength(mapAttribute);
                    //
                    memberOffset += memberLen;
                }
            }
        }

        /// <summary>
        /// Дополнительный конструктор для класса
        /// </summary>
        /// <param name="obj">Объект к которому добавляется инициализация byte массива</param>
        public static void TwoWayMapper(this BaseMappedClass? obj, long size = 0)
        {
            // Gives a newly built record its own buffer: a new little-endian MappedToByteArray
            // over a SmartArray<byte> of size bytes, or of the type's mapped length when size is
            // 0, with base offset 0. GetValue and SetValue on the object then read and write that
            // buffer. A null object is ignored.
            if (IsNotNull(obj))
            {
                Type objType = obj.GetType();

                long len = size == 0 ? objType.GetTypeLength() : size;

                // получаем данные членов класса
                FieldInfo? fldData = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo? fldOffset = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);

                fldData?.SetValue(obj, new MappedToByteArray(new SmartArray<byte>(len), ByteOrder.LittleByteEndian));
                fldOffset?.SetValue(obj, 0L);
            }
        }

        /// <summary>
        /// Дополнительный конструктор, для игнорирования адресности и прочего.. читает данные из блока byte.
        /// Класс должен быть помечен атрибутом класса MapAttribute - тотоже самое, но установкой данных
        /// </summary>
        /// <param name="obj">Объект класса который создаётся</param>
        /// <param name="data">Массив байтов который будет "накладываться на объект</param>
        /// <param name="baseOffset">Смещение</param>
        public static void OneWayMapper(this object? obj, IArray<byte> data, long baseOffset = 0)
        {
            // Copies values from data into the object's fields and properties, walking members in
            // reflection order from baseOffset. The object is pushed onto the trail so that later
            // members can size themselves from values already stored in earlier ones. A
            // CheckSummAttribute member receives true when the word stored at the current offset
            // equals the sum of the words from baseOffset up to that offset.
            if (IsNotNull(obj))
            {
                trail = new Chain() { Obj = obj, Prev = trail };

                Type objType = obj.GetType();

                // все члены класса
                var members = objType.GetMembers();
                //
                // список членов
                long memberOffset = baseOffset;
                foreach (MemberInfo mi in members)
                {

                    // "игнорировать ошибки"
                    IgnoreErrorAttribute? ignoreErrors = IsNotNull(GetCustomAttribute(mi, typeof(IgnoreErrorAttribute))) ? GetCustomAttribute(mi, typeof(IgnoreErrorAttribute)) as IgnoreErrorAttribute : null;
                    bool ignoreErrorsFlag = IsNotNull(ignoreErrors);
                    // обработка - полям с условиями
                    bool isSetValue = true;
                    // OnlyIfGTAttribute gates the member on a value resolved from the expression
                    // in its Field; when CompareTo rejects it, neither its SetAttribute nor its
                    // length is applied, so the offset stays where it was.
                    if ((GetCustomAttribute(mi, typeof(OnlyIfGTAttribute)) as OnlyIfGTAttribute) is OnlyIfGTAttribute onlyIfGT)
                    {
                        long memberLen = ReflectionHelpers.GetMemberType(mi).GetMemberLength(onlyIfGT.Field);
                        isSetValue = onlyIfGT.CompareTo(memberLen);
                    }

                    //
                    if (isSetValue)
                    {
                        //
                        // смещение в карте
                        if ((GetCustomAttribute(mi, typeof(SetAttribute)) as SetAttribute) is SetAttribute setAttribute)
                        {
                            UpdateOffset(ref memberOffset, setAttribute);
                            // Absolute SetAttribute positions are relative to the object, so
                            // baseOffset is added; relative positions are already in buffer
                            // coordinates.
                            if (!setAttribute.IsOffset)
                            {
                                memberOffset += baseOffset;
                            }
                        }
                        //
                        if ((GetCustomAttribute(mi, typeof(MapAttribute)) as MapAttribute) is MapAttribute mapAttribute)
                        {
                            FieldInfo? fld = mi as FieldInfo;
                            PropertyInfo? prp = mi as PropertyInfo;
                            Type? memberType = ReflectionHelpers.GetMemberType(mi);

                            string fullTypeName = IsNotNull(memberType) ? memberType.FullName ?? string.Empty : string.Empty;
                            bool isArray = IsNotNull(memberType) && memberType.IsArray;
                            // Static members are written with a null target, and instance members
                            // with obj.
                            object? wObj = (IsNotNull(fld) && fld!.IsStatic) || (IsNotNull(prp) && prp!.GetAccessors(true)[0].IsStatic) ? null : obj;

                            //
                            long memberLen = memberType.GetMemberLength(mapAttribute);
                            //
                            int roundVal = 0;
                            // RoundAttribute pads the consumed length up to a multiple of
                            // RoundByBytes once the member has been read.
                            if ((GetCustomAttribute(mi, typeof(RoundAttribute)) as RoundAttribute) is RoundAttribute roundByte)
                            {
                                roundVal = roundByte.RoundByBytes;
                            }

                            // тип данных - порядковый номер
                            if (mapAttribute.DataType == PDP11Type.Ordinal)
                            {
                                // сбрасываем ошибки
                                MemberInfo[]? ignoreErrorsField = null;
                                FieldInfo? ignoreErrorsFieldFld = null;
                                PropertyInfo? ignoreErrorsFieldPrp = null;
                                //
                                if (ignoreErrorsFlag)
                                {
                                    // If the flag name matches no member, or the member is not a
                                    // bool, nothing is reset, and a later failure is rethrown by
                                    // the catch below.
                                    ignoreErrorsField = objType.GetMember(ignoreErrors!.Name);
                                    if (IsNotNull(ignoreErrorsField) && (ignoreErrorsField.Length > 0))
                                    {
                                        ignoreErrorsFieldFld = ignoreErrorsField[0] as FieldInfo;
                                        ignoreErrorsFieldPrp = ignoreErrorsField[0] as PropertyInfo;
                                        if (IsNotNull(ignoreErrorsFieldFld) && (ignoreErrorsFieldFld.FieldType == typeof(bool)))
                                        {
                                            ignoreErrorsFieldFld.SetValue(wObj, false);
                                        }
                                        else if (IsNotNull(ignoreErrorsFieldPrp) && (ignoreErrorsFieldPrp.PropertyType == typeof(bool)))
                                        {
                                            ignoreErrorsFieldPrp.SetValue(wObj, false);
                                        }
                                    }
                                }
                                // сбрасываем ошибки - конец
                                //
                                try
                                {
                                    if (isArray)
                                    {
                                        Type? arrayElementType = memberType!.GetElementType();

                                        // With a fixed length or a MapName, SetSet builds the
                                        // array from the data, and memberLen is then recomputed
                                        // from the element size so that the offset advances past
                                        // the elements.
                                        if ((memberLen != 0) || IsNotNullOrEmpty(mapAttribute.MapName))
                                        {
                                            //
                                            SetSet(wObj, mi, mapAttribute, data, memberOffset);
                                            // определим длину после заполнения

                                            if (IsNotNull(arrayElementType))
                                            {
                                                // The element stride is doubled for word fields. For
                                                // byte fields without a MapName the length is cut
                                                // down to whole elements: 7 bytes of 2-byte elements
                                                // give 3 elements and a length of 6. With a MapName
                                                // the resolved value is a count, so 5 elements of 4
                                                // bytes give 20. The length of a word field is left
                                                // unchanged.
                                                long arrayElementTypeSize = arrayElementType.GetTypeLength();
                                                if (mapAttribute.Field == FieldType.Word)
                                                {
                                                    arrayElementTypeSize *= 2;
                                                }
                                                long arrayElements = mapAttribute.Field switch
                                                {
                                                    FieldType.Byte => (string.IsNullOrEmpty(mapAttribute.MapName)) ? memberLen / arrayElementTypeSize : arrayElementTypeSize,
                                                    _ => arrayElementTypeSize != 0 ? arrayElementTypeSize / arrayElementTypeSize : 0,
                                                };

                                                if (mapAttribute.Field == FieldType.Byte)
                                                {
                                                    if (string.IsNullOrEmpty(mapAttribute.MapName))
                                                    {
                                                        memberLen = arrayElements * arrayElementTypeSize;
                                                    }
                                                    else
                                                    {
                                                        memberLen *= arrayElementTypeSize;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // неизвестно что читаем.. 
                                            object? elementList = Activator.CreateInstance(typeof(List<>).MakeGenericType(arrayElementType!));
                                            // Without any length, elements are read until the end
                                            // of data. Each element is converted from the
                                            // remaining bytes with DynamicCast, and the offset
                                            // moves on by the element's total mapped length, taken
                                            // from GetOffsetByMemberName with no name. The
                                            // elements are gathered in a List of the element type
                                            // and turned into an array by calling ToArray.
                                            // memberLen stays 0 here, so the next member starts at
                                            // the same offset as this one.
                                            MethodInfo? toArrayMethod = elementList!.GetType().GetMethod("ToArray");
                                            IList elements = (IList)elementList;
                                            List<long> elementsOffset = new List<long>();
                                            long offset = memberOffset;
                                            while (offset < data.Length)
                                            {
                                                object? element = data[new MyRange(offset, MyIndex.End)].DynamicCast(arrayElementType!, null!);
                                                elementsOffset.Add(offset);
                                                elements.Add(element);
                                                long elementLength = element.GetOffsetByMemberName();
                                                offset += elementLength;
                                            }
                                            object? arrayVal = toArrayMethod!.Invoke(elementList, new object?[] { });
                                            wObj.SetValue(mi, arrayVal!, mapAttribute);
                                        }

                                    }
                                    else if (IsCIEQ(fullTypeName, typeof(string).FullName))
                                    {
                                        // Decoded with Encoding.ASCII and trailing NULs trimmed,
                                        // as in GetValue.
                                        string valStr = Encoding.ASCII.GetString(data.ToArray(), (int)memberOffset, (int)memberLen).TrimEnd('\0');
                                        wObj.SetValue(mi, valStr, mapAttribute);

                                    }
                                    else if (IsCIEQ(fullTypeName, typeof(byte).FullName) && (memberLen == 1))
                                    {
                                        byte val = 0;
                                        // When the byte lies past the end of data, 0 is stored and
                                        // memberLen becomes 0, so the offset does not advance.
                                        if (memberOffset + 1 <= data.Length)
                                        {
                                            val = data[memberOffset];
                                        }
                                        else
                                        {
                                            memberLen = 0;
                                        }
                                        wObj.SetValue(mi, val, mapAttribute);
                                    }
                                    else if (IsCIEQ(fullTypeName, typeof(ushort).FullName) && (memberLen == 2))
                                    {
                                        ushort val = 0;
                                        // As in the byte case, a word that would cross the end of
                                        // data stores 0 and consumes no bytes; BigByteEndian
                                        // selects GetBEWord, and all other orders select
                                        // GetLEWord.
                                        if (memberOffset + 2 <= data.Length)
                                        {
                                            val = mapAttribute.DataOrder == ByteOrder.BigByteEndian ? BytesWordsGenericHelpers.GetBEWord(data, memberOffset) : BytesWordsGenericHelpers.GetLEWord(data, memberOffset);
                                        }
                                        else
                                        {
                                            memberLen = 0;
                                        }
                                        wObj.SetValue(mi, val, mapAttribute);
                                    }
                                    else if ((IsCIEQ(fullTypeName, typeof(uint).FullName) || IsCIEQ(fullTypeName, typeof(int).FullName)) && (memberLen == 4))
                                    {
                                        uint val = 0;
                                        if (memberOffset + 4 <= data.Length)
                                        {
                                            // DataOrder picks one of four double-word readers, and
                                            // unknown orders fall back to GetLBEDWord. A value
                                            // that does not fit in data stores 0 and consumes
                                            // nothing, and the uint result reaches an int member
                                            // through DynamicCast.
                                            val = mapAttribute.DataOrder switch
                                            {
                                                ByteOrder.LittleByteEndian => BytesWordsGenericHelpers.GetLBEDWord(data, memberOffset),
                                                ByteOrder.LittleByteEndianNoWordAlignment => BytesWordsGenericHelpers.GetLBEDWordNoWordRound(data, memberOffset),
                                                ByteOrder.BigByteEndian => BytesWordsGenericHelpers.GetBBEDWord(data, memberOffset),
                                                ByteOrder.BigWordEndian => BytesWordsGenericHelpers.GetBWEDWord(data, memberOffset),
                                                _ => BytesWordsGenericHelpers.GetLBEDWord(data, memberOffset),
                                            };
                                        }
                                        else
                                        {
                                            memberLen = 0;
                                        }
                                        wObj.SetValue(mi, val, mapAttribute);
                                    }
                                    else
                                    {
                                        // неизвестно что читаем.. 
                                        if (memberLen > 0)
                                        {
                                            // A member that overhangs data is not set; its length
                                            // is clipped to what remains, so the offset lands on
                                            // the end of data. Otherwise SetSet builds the value
                                            // from the bytes.
                                            if ((memberOffset + memberLen) > data.Length)
                                            {
                                                memberLen = data.Length - memberOffset; // обрезали сколько влезло.. 
                                            }
                                            else
                                            {
                                                SetSet(wObj, mi, mapAttribute, data, memberOffset);
                                            }

                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // On failure, the bool flag named by IgnoreErrorAttribute is
                                    // set to true and reading goes on with the next member;
                                    // without such a flag the exception propagates.
                                    if (ignoreErrorsFlag)
                                    {
                                        if (IsNotNull(ignoreErrorsFieldFld) && (ignoreErrorsFieldFld.FieldType == typeof(bool)))
                                        {
                                            ignoreErrorsFieldFld.SetValue(wObj, true);
                                        }
                                        else if (IsNotNull(ignoreErrorsFieldPrp) && (ignoreErrorsFieldPrp.PropertyType == typeof(bool)))
                                        {
                                            ignoreErrorsFieldPrp.SetValue(wObj, true);
                                        }
                                        else
                                        {
                                            throw;
                                        }
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }
                            else if (mapAttribute.DataType == PDP11Type.Radix50)
                            {
                                // The word count rounds an odd byte length up, as in GetValue, and
                                // the decoded text is trimmed of surrounding whitespace.
                                long wordCount = (memberLen + 1) / 2;
                                if (memberOffset + wordCount * 2 > data.Length)
                                {
                                    wordCount = 0; // не влезло - пустая строка
                                }
                                string value = mapAttribute.DataOrder == ByteOrder.BigWordEndian ? Converters.InvertRadix50(data.GetWords(memberOffset, wordCount)).Trim() : Converters.Radix50(data.GetWords(memberOffset, wordCount)).Trim();
                                wObj.SetValue(mi, value, mapAttribute);
                            }
                            else
                            {
                                throw new ArgumentOutOfRangeException("Invalid DataType in Map Attribute");
                            }

                            // Example: memberLen 5 becomes 6 with RoundByBytes 2 and 8 with
                            // RoundByBytes 4; lengths that are already a multiple stay as they
                            // are.
                            if ((roundVal != 0) && ((memberLen % roundVal) != 0))
                            {
                                memberLen = (memberLen / roundVal + 1) * roundVal;
                            }

                            memberOffset += memberLen;
                        }
                        else // условие проверки контрольных сумм
                        if ((GetCustomAttribute(mi, typeof(CheckSummAttribute)) as CheckSummAttribute) is CheckSummAttribute _)
                        {
                            // The marker consumes no bytes. The words from baseOffset up to the
                            // current offset are summed and compared with the little-endian word
                            // stored at that offset, and the next mapped member then reads that
                            // stored word itself.
                            ushort checkSum = 0;
                            for (long memberOff = baseOffset; memberOff < memberOffset; memberOff += 2)
                            {
                                checkSum += data.GetLEWord(memberOff);
                            }
                            ushort memberCheckSum = data.GetLEWord(memberOffset);
                            obj.SetValue(mi, checkSum == memberCheckSum, null!);
                        }
                    }
                }
                trail.Obj = null;
                trail = trail.Prev!;
            }
        }

        /// <summary>
        /// Decodes a packed record whose mapped members split one integer spanning the type's whole
        /// byte length. The bytes are read as a single ulong with GetBWEWord, and each mapped
        /// member, in reflection order, takes the next most significant thisMemberLen bytes. Each
        /// member receives an int converted to its type by DynamicCast, and only Ordinal data is
        /// accepted.
        /// </summary>
        public static void OneWayOrdinalMapper(this object obj, IArray<byte> data, long baseOffset = 0)
        {
            if (IsNotNull(obj))
            {
                trail = new Chain() { Obj = obj, Prev = trail };

                Type objType = obj.GetType();

                // длина в байтах
                long memberLen = objType.GetTypeLength();

                // считываем все входные данные..
                ulong wBytes = BytesWordsGenericHelpers.GetBWEWord(data, baseOffset, memberLen);

                // все члены класса
                var members = objType.GetMembers();
                //
                // список членов
                long memberOffset = baseOffset;
                foreach (MemberInfo mi in members)
                {
                    if ((GetCustomAttribute(mi, typeof(SetAttribute)) as SetAttribute) is SetAttribute setAttribute)
                    {
                        UpdateOffset(ref memberOffset, setAttribute);
                    }


                    if ((GetCustomAttribute(mi, typeof(MapAttribute)) as MapAttribute) is MapAttribute mapAttribute)
                    {
                        FieldInfo? fld = mi as FieldInfo;
                        PropertyInfo? prp = mi as PropertyInfo;
                        Type? memberType = ReflectionHelpers.GetMemberType(mi);

                        string fullTypeName = IsNotNull(memberType) ? memberType.FullName ?? string.Empty : string.Empty;
                        bool isStatic = (IsNotNull(fld) && fld!.IsStatic) || (IsNotNull(prp) && prp!.GetAccessors(true)[0].IsStatic);

                        long thisMemberLen = memberType.GetMemberLength(mapAttribute);

                        // Dividing by 256 raised to the number of bytes still left after this
                        // member isolates its high-order part, and the remainder keeps the rest.
                        // Example: a 3-byte record made of a 1-byte and then a 2-byte member uses
                        // divider 65536 for the first member and 1 for the second, which gets the
                        // low 16 bits.
                        ulong memberDivider = Pow(256, (memberLen - thisMemberLen));
                        int iVal = (int)(wBytes / memberDivider);
                        wBytes %= memberDivider;

                        //
                        if (mapAttribute.DataType == PDP11Type.Ordinal)
                        {
                            obj.SetValue(mi, iVal, mapAttribute);
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException("Invalid DataType in Map Attribute");
                        }
                        memberLen -= thisMemberLen;
                        memberOffset += thisMemberLen;

                    }
                }

                trail.Obj = null;
                trail = trail.Prev!;
            }
        }

        /// <summary>
        /// Builds a member's value from data at offset and stores it on wObj. Arrays go to
        /// CreateAndSetArray, and other members with a positive resolved length go to
        /// CreateAndSetValue; zero-length scalars are skipped. Static members throw
        /// NotImplementedException.
        /// </summary>
        private static void SetSet(this object? wObj, MemberInfo member, MapAttribute attr, IArray<byte> data, long offset)
        {
            Type? memberType = ReflectionHelpers.GetMemberType(member);
            bool isArr = ReflectionHelpers.IsArray(member);
            bool isStatic = ReflectionHelpers.IsStatic(member);

            // The length is resolved again from the attribute, so MapName expressions are
            // evaluated against the current trail.
            long len = memberType.GetMemberLength(attr);

            if (!isStatic)
            {
                if (isArr)
                {
                    CreateAndSetArray(wObj, member, len, data, offset, attr);
                }
                else
                {
                    if (len > 0)
                    {
                        CreateAndSetValue(wObj, member, data, offset, len, attr);
                    }
                }
            }
            else
            {
                throw new NotImplementedException("MapperHelpers.SetSet not implemented to static");
            }
        }

        /// <summary>
        /// Assigns the array built by CreateArray to the field or property; when the member has no
        /// array element type, nothing is assigned.
        /// </summary>
        private static void CreateAndSetArray(this object? obj, MemberInfo member, long len, IArray<byte> data, long offset, MapAttribute attr)
        {
            FieldInfo? fieldInfo = member as FieldInfo;
            PropertyInfo? propertyInfo = member as PropertyInfo;
            //
            Array? arrayValue = CreateArray(member, len, data, offset, attr);
            if (IsNotNull(ReflectionHelpers.GetArrayElementType(member)))
            {
                fieldInfo?.SetValue(obj!, arrayValue);
                if (IsNotNull(propertyInfo))
                {
                    propertyInfo?.SetValue(obj!, arrayValue, null);
                }
            }
        }

        /// <summary>
        /// Builds an array of the member's element type from consecutive slots in data starting at
        /// offset, each slot as wide as GetTypeLength of the element type. Elements are created by
        /// a constructor taking data's runtime type and an offset. Failing that, a constructor
        /// taking a MappedToByteArray and an offset is used over a wrapper of data. Otherwise one
        /// little-endian word or byte is read per slot and converted with DynamicCast. Returns null
        /// when the member has no array element type.
        /// </summary>
        private static Array CreateArray(MemberInfo member, long len, IArray<byte> data, long offset, MapAttribute attr)
        {
            Array? arrayValue = null;
            Type? arrayElementType = ReflectionHelpers.GetArrayElementType(member);
            if (IsNotNull(arrayElementType))
            {
                long arrayElementTypeSize = arrayElementType.GetTypeLength();
                if ((attr.Field == FieldType.Word) && IsNotNullOrEmpty(attr.MapName))
                {
                    len *= 2; // ?MAC у .BLKW - число слов; постоянная длина уже в байтах
                }
                // Element count: for byte fields a plain length is divided by the element size,
                // while a MapName result is already the count. Other field kinds divide the byte
                // length by the element size, or give 0 when that size is 0. Example: a word field
                // whose MapName resolves to 4, with ushort elements, has len 8 and 4 elements.
                long arrayElements = attr.Field switch
                {
                    FieldType.Byte => IsNullOrEmpty(attr.MapName) ? len / arrayElementTypeSize : len,
                    _ => arrayElementTypeSize != 0 ? len / arrayElementTypeSize : 0,
                };
                arrayValue = Array.CreateInstance(arrayElementType, arrayElements);
                //
                ConstructorInfo? elementCtor = arrayElementType.GetConstructor(new Type[] { data.GetType(), typeof(long) });
                if (IsNotNull(elementCtor))
                {
                    for (int i = 0; i < arrayValue.Length; i++)
                    {
                        object? element = elementCtor.Invoke(new object[] { data, offset });
                        arrayValue.SetValue(element, i);
                        offset += arrayElementTypeSize;
                    }
                }
                else
                {
                    elementCtor = arrayElementType.GetConstructor(new Type[] { typeof(MappedToByteArray), typeof(long) });
                    if (IsNotNull(elementCtor))
                    {
                        // Data given in another IArray form is wrapped as a little-endian
                        // MappedToByteArray so that such constructors can be used.
                        MappedToByteArray newData = new MappedToByteArray(data, ByteOrder.LittleByteEndian);
                        for (int i = 0; i < arrayValue.Length; i++)
                        {
                            object? element = elementCtor.Invoke(new object[] { newData, offset });
                            arrayValue.SetValue(element, i);
                            offset += arrayElementTypeSize;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < arrayValue.Length; i++)
                        {

                            // Word fields read one little-endian word per slot and byte fields one
                            // byte, and the value is converted to the element type with
                            // DynamicCast.
                            object? val = (attr.Field == FieldType.Word) ? data.GetLEWord(offset) : data[offset];
                            object? element = DynamicCast(val, arrayElementType, null!);
                            arrayValue.SetValue(element, i);
                            offset += arrayElementTypeSize;
                        }
                    }
                }
            }
            return arrayValue!;
        }

        /// <summary>
        /// Reads length bytes as a byte view for byte fields, or (length + 1) / 2 words for word
        /// fields, so a 3-byte word field reads 2 words. Array-typed members receive that view
        /// directly, and other members get it converted by DynamicCast. Properties are set through
        /// their setter, including a non-public one, and a null attr throws ArgumentNullException.
        /// </summary>
        private static void CreateAndSetValue(this object? obj, MemberInfo? member, IArray<byte> data, long offset, long length, MapAttribute? attr)
        {
            if (IsNull(attr))
            {
                throw new ArgumentNullException(nameof(attr));
            }
            FieldInfo? fieldInfo = member as FieldInfo;
            PropertyInfo? propertyInfo = member as PropertyInfo;
            object? fieldObj = attr!.Field switch { FieldType.Byte => data.GetBytes(offset, length), FieldType.Word => data.GetWords(offset, (length + 1) / 2), _ => null };
            if (IsNotNull(fieldInfo))
            {
                object? val = (fieldInfo.FieldType.IsArray) ? fieldObj : DynamicCast(fieldObj, fieldInfo.FieldType, attr);
                fieldInfo.SetValue(obj, val);
            }
            else if (IsNotNull(propertyInfo))
            {
                object? val = (propertyInfo.PropertyType.IsArray) ? fieldObj : DynamicCast(fieldObj, propertyInfo.PropertyType, attr);
                propertyInfo.GetSetMethod(true)?.Invoke(obj, new object?[] { val });
            }
        }

        /// <summary>
        /// Head of a stack of objects currently being mapped. Entry points push their object and
        /// pop it on exit, and GetValueByMacName walks the stack from newest to oldest to resolve
        /// names. Being static, it is shared by all calls into this class.
        /// </summary>
        private static Chain? trail = null;

        /// <summary>
        /// Resolves a slash-separated path of MacName values such as "A/B". On the newest trail
        /// object it finds the mapped member whose MacName matches the first part and reads it,
        /// then follows each further part on the value just read. If the first part is not found on
        /// an object, the search climbs that object's _Parent chain and then moves to older trail
        /// entries. Returns null when nothing matches, which Convert.ToInt32 turns into 0 for
        /// callers that size members.
        /// </summary>
        private static object? GetValueByMacName(string name)
        {
            object? result = null;
            // тут просто пытаюсь получить данные по имени MACNAME..
            string[] parts = name.Split('/');
            bool cont = true;
            // все члены класса
            var link = trail;
            while (cont && IsNotNull(link))
            {
                var obj = link!.Obj;
                while (cont && IsNotNull(obj))
                {
                    Type objType = obj!.GetType();
                    foreach (MemberInfo mi in objType.GetMembers())
                    {
                        if (((GetCustomAttribute(mi, typeof(MapAttribute)) as MapAttribute) is MapAttribute mapAttribute) && IsCIEQ(mapAttribute!.MacName, parts[0]))
                        {
                            FieldInfo? fld = mi as FieldInfo;
                            PropertyInfo? prp = mi as PropertyInfo;
                            // Static members are read with a null target.
                            object? newObj = (IsNotNull(fld) && fld!.IsStatic) || (IsNotNull(prp) && prp!.GetAccessors(true)[0].IsStatic) ? null : obj;
                            //
                            if (IsNotNull(fld))
                            {
                                result = fld!.GetValue(newObj);
                            }
                            else if (IsNotNull(prp))
                            {
                                result = prp!.GetGetMethod()?.Invoke(newObj, null);
                            }
                            cont = parts.Length > 1;
                            for (int i = 1; i < parts.Length; i++)
                            {
                                cont = true;
                                objType = result!.GetType();
                                foreach (MemberInfo mi2 in objType.GetMembers())
                                {
                                    if (((GetCustomAttribute(mi2, typeof(MapAttribute)) as MapAttribute) is MapAttribute mapAttribute2) && IsCIEQ(mapAttribute2!.MacName, parts[i]))
                                    {
                                        cont = false;
                                        fld = mi2 as FieldInfo;
                                        prp = mi2 as PropertyInfo;
                                        newObj = (IsNotNull(fld) && fld!.IsStatic) || (IsNotNull(prp) && prp!.GetAccessors(true)[0].IsStatic) ? null : result;
                                        if (IsNotNull(fld))
                                        {
                                            result = fld!.GetValue(newObj);
                                            break;
                                        }
                                        else if (IsNotNull(prp))
                                        {
                                            result = prp!.GetGetMethod()?.Invoke(newObj, null);
                                            break;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (cont)
                                {
                                    break;
                                }
                            }
                            break;
                        }
                    }
                    // Climbing uses the non-public _Parent field, which GetValue sets for nested
                    // records it returns.
                    if (cont && objType.IsSubclassOf(typeof(BaseMappedClass)))
                    {
                        obj = (typeof(BaseMappedClass).GetField("_Parent", BindingFlags.Instance | BindingFlags.NonPublic))!.GetValue(obj);
                    }
                    else
                    {
                        obj = null;
                    }
                }
                if (cont)
                {
                    link = link.Prev;
                }
            }
            return result;
        }

        /// <summary>
        /// Stores val into a field or property after converting it with DynamicCast to the member's
        /// type; obj is null for static members, and the checksum paths pass a null attribute.
        /// </summary>
        private static void SetValue(this object? obj, MemberInfo member, object? val, MapAttribute? attr)
        {
            FieldInfo? fieldInfo = member as FieldInfo;
            PropertyInfo? propertyInfo = member as PropertyInfo;
            fieldInfo?.SetValue(obj!, val.DynamicCast(fieldInfo.FieldType, attr!));
            if (IsNotNull(propertyInfo))
            {
                propertyInfo?.SetValue(obj!, val.DynamicCast(propertyInfo.PropertyType, attr!), null);
            }
        }

        /// <summary>
        /// Получение общей длины обрабатываемых данных - по формату MapAttribute
        /// </summary>
        private static long GetMemberLength(this Type memberType, MapAttribute attr)
        {
            // MapName forms: "@<LEN>" gives the full mapped length of the member's own type,
            // "@#NAME" gives the offset of NAME inside that type, and a plain NAME gives the value
            // of the member with that MacName, found through the trail. "<LEN>", "#NAME" and any
            // other form starting with "@" throw ArgumentException. Without a MapName, attr.Length
            // is returned unchanged.
            long memberLen = attr.Length;
            if (IsNotNullOrEmpty(attr.MapName))
            {
                if (attr.MapName[0] == '@')
                {
                    if (attr.MapName[1..] == "<LEN>")
                    {
                        if (IsNull(memberType))
                        {
                            throw new ArgumentNullException(nameof(memberType));
                        }
                        memberLen = memberType.GetTypeLength();
                    }
                    else if (attr.MapName[1] == '#')
                    {
                        if (IsNull(memberType))
                        {
                            throw new ArgumentNullException(nameof(memberType));
                        }
                        memberLen = memberType.GetOffsetByMacName(attr.MapName[2..]);
                    }
                    else
                    {
                        throw new ArgumentException("@MACNAME");
                    }
                }
                else
                {
                    if (attr.MapName == "<LEN>")
                    {
                        throw new ArgumentException("<LEN>");
                    }
                    else if (attr.MapName[0] == '#')
                    {
                        throw new ArgumentException("#MACNAME");
                    }
                    else
                    {
                        memberLen = Convert.ToInt32(GetValueByMacName(attr.MapName));
                    }
                }
                // поиск варианта
                if (IsNotNull(attr.Choices) && (attr.Choices.Length > 0))
                {
                    // Choices remap a MapName result: the first choice whose If equals the result
                    // supplies Then, and when none matches Else is used. Example: a NAME value of
                    // 3 with a choice If 3 Then 10 gives 10, while a value of 4 gives Else.
                    // Choices are not consulted for fixed lengths.
                    bool finded = false;
                    foreach (var ch in attr.Choices)
                    {
                        finded = ch.If == memberLen;
                        if (finded)
                        {
                            memberLen = ch.Then;
                            break;
                        }
                    }
                    if (!finded)
                    {
                        memberLen = attr.Else;
                    }
                }
            }
            //
            return memberLen;
        }

        /// <summary>
        /// Same MapName grammar as the attribute overload, applied to a bare expression such as the
        /// Field of an OnlyIfGTAttribute, without Choices; an empty name gives 0.
        /// </summary>
        private static long GetMemberLength(this Type memberType, string name)
        {
            long memberLen = 0;
            if (IsNotNullOrEmpty(name))
            {
                if (name[0] == '@')
                {
                    if (name[1..] == "<LEN>")
                    {
                        if (IsNull(memberType))
                        {
                            throw new ArgumentNullException(nameof(memberType));
                        }
                        memberLen = memberType.GetTypeLength();
                    }
                    else if (name[1] == '#')
                    {
                        if (IsNull(memberType))
                        {
                            throw new ArgumentNullException(nameof(memberType));
                        }
                        memberLen = memberType.GetOffsetByMacName(name[2..]);
                    }
                    else
                    {
                        throw new ArgumentException("@MACNAME");
                    }
                }
                else
                {
                    if (name == "<LEN>")
                    {
                        throw new ArgumentException("<LEN>");
                    }
                    else if (name[0] == '#')
                    {
                        throw new ArgumentException("#MACNAME");
                    }
                    else
                    {
                        memberLen = Convert.ToInt32(GetValueByMacName(name));
                    }
                }
            }
            //
            return memberLen;
        }

        /// <summary>
        /// Получение длины типа c учётом адресности и динамических параметров
        /// </summary>
        /// <param name="t">Тип выбираемый</param>
        /// <returns></returns>
        public static long GetTypeLength(this Type t)
        {
            // Sums resolved member lengths in reflection order, with each SetAttribute adding to
            // or replacing the running total before the member's own length is added. Example: a
            // 2-byte member, then a 4-byte member carrying an absolute Set of 10, gives 14. A type
            // with no mapped length, such as ushort, falls back to the typeLens table, and
            // unlisted types give 0.
            long len = 0;

            foreach (MemberInfo mi in t.GetMembers())
            {
                if ((GetCustomAttribute(mi, typeof(SetAttribute)) as SetAttribute) is SetAttribute setAttribute)
                {
                    UpdateOffset(ref len, setAttribute);
                }
                //
                if ((GetCustomAttribute(mi, typeof(MapAttribute)) as MapAttribute) is MapAttribute mapAttribute)
                {
                    Type? memberType = ReflectionHelpers.GetMemberType(mi);
                    len += memberType.GetMemberLength(mapAttribute);
                }
            }
            if (len == 0)
            {
                len = GetNETTypesLength(t);
            }
            return len;
        }

        /// <summary>
        /// Linear search of typeLens for an exact type match.
        /// </summary>
        private static int GetNETTypesLength(Type t)
        {
            int res = 0;
            for (uint i = 0; i < typeLens.Length; i++)
            {
                if (typeLens[i].type == t)
                {
                    res = typeLens[i].len;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Получение смещения байтов по имени макроса
        /// </summary>
        /// <param name="t"></param>
        /// <param name="macName"></param>
        /// <returns></returns>
        public static long GetOffsetByMacName(this Type t, string macName)
        {
            // Returns the running offset at which the mapped member with the given MacName starts,
            // computed as in GetTypeLength; when no MacName matches, the full length is returned.
            long offset = 0;

            foreach (MemberInfo mi in t.GetMembers())
            {
                if ((GetCustomAttribute(mi, typeof(SetAttribute)) as SetAttribute) is SetAttribute setAttribute)
                {
                    UpdateOffset(ref offset, setAttribute);
                }
                //
                if ((GetCustomAttribute(mi, typeof(MapAttribute)) as MapAttribute) is MapAttribute mapAttribute)
                {
                    if (IsCIEQ(mapAttribute!.MacName, macName))
                    {
                        break;
                    }
                    Type? memberType = ReflectionHelpers.GetMemberType(mi);

                    offset += memberType.GetMemberLength(mapAttribute);
                }
            }
            return offset;
        }

        /// <summary>
        /// Получение смещения из атрибутов доступа к члену класса
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static long GetOffsetByMemberName(this object? obj, string? name = null)
        {
            // Offset of the named mapped member from the object's start; with a null or empty name
            // it is the total mapped length, which is how OneWayMapper measures array elements of
            // variable size. Unlike the private overload, it honours OnlyIfGTAttribute and
            // RoundAttribute and sizes zero-length IArray members from their current element
            // count.
            if (IsNull(name))
            {
                name = string.Empty;
            }

            // Pushed so that MapName expressions of this object's members resolve against the
            // object's own values.
            trail = new Chain() { Obj = obj, Prev = trail };

            Type t = obj!.GetType();

            long offset = 0;

            foreach (MemberInfo mi in t.GetMembers())
            {
                // обработка - полям с условиями
                bool isOffset = true;
                if ((GetCustomAttribute(mi, typeof(OnlyIfGTAttribute)) as OnlyIfGTAttribute) is OnlyIfGTAttribute onlyIfGT)
                {
                    long memberOffset = ReflectionHelpers.GetMemberType(mi).GetMemberLength(onlyIfGT.Field);
                    isOffset = onlyIfGT.CompareTo(memberOffset);
                }
                //
                if (isOffset)
                {
                    if ((GetCustomAttribute(mi, typeof(SetAttribute)) as SetAttribute) is SetAttribute setAttribute)
                    {
                        UpdateOffset(ref offset, setAttribute);
                    }
                    //
                    if ((GetCustomAttribute(mi, typeof(MapAttribute)) as MapAttribute) is MapAttribute mapAttribute)
                    {
                        if (IsCIEQ(mi.Name, name))
                        {
                            break;
                        }
                        Type? memberType = ReflectionHelpers.GetMemberType(mi);
                        //
                        long memberLen = memberType.GetMemberLength(mapAttribute);
                        //
                        if (((GetCustomAttribute(memberType!, typeof(FullLengthAttribute)) as FullLengthAttribute) is FullLengthAttribute fullLength))
                        {
                            memberLen = fullLength.SizeInBytes;
                        }

                        // A member with no resolved length is sized from its current value. An
                        // IArray value counts Length times the element size from typeLens. A value
                        // whose base type's first generic argument is a mapped record counts the
                        // whole records that fit between its base offset and the end of its
                        // buffer. Example: a 100-byte buffer, offset 10 and 8-byte records give 90
                        // / 8 = 11 records, or 88 bytes.
                        if (memberLen == 0)
                        {
                            object? memberValue = obj is not null ? ReflectionHelpers.GetValue(obj, mi) : null;
                            if (IsNotNull(memberValue))
                            {
                                Type objType = memberValue.GetType();
                                // IArray is recognised by name, after the backtick and generic
                                // arity suffix are removed, either on the type itself or on one of
                                // its interfaces.
                                bool isIArray = IsCSEQ(objType.Name.Split('`')[0], "IArray") || objType.GetInterfaces().Where(x => IsCSEQ(x.Name.Split('`')[0], "IArray")).Any();
                                if (isIArray)
                                {
                                    var elementSize = GetNETTypesLength(objType.GetGenericArguments()[0]);
                                    long count = (long)objType.GetProperty("Length")!.GetValue(memberValue)!;
                                    memberLen = count * elementSize;
                                }
                                else
                                {
                                    Type elementType = objType.BaseType!.GetGenericArguments()[0];
                                    if (elementType.IsSubclassOf(typeof(BaseMappedClass)))
                                    {
                                        memberLen = elementType.GetTypeLength();

                                        FieldInfo? objDataFieldInfo = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                                        FieldInfo? objOffsetFieldInfo = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);
                                        MappedToByteArray mappedData = (MappedToByteArray)objDataFieldInfo?.GetValue(memberValue)!;
                                        long objOffset = (long)objOffsetFieldInfo?.GetValue(memberValue)!;

                                        memberLen = (mappedData.Bytes.Length - objOffset) / memberLen * elementType.GetTypeLength();
                                    }
                                }
                            }
                        }
                        long round = 0;
                        if ((GetCustomAttribute(mi, typeof(RoundAttribute)) as RoundAttribute) is RoundAttribute roundByte)
                        {
                            round = roundByte.RoundByBytes;
                        }
                        if ((round != 0) && ((memberLen % round) != 0))
                        {
                            memberLen = (memberLen / round + 1) * round;
                        }

                        offset += memberLen;
                    }
                }
            }
            trail.Obj = null;
            trail = trail.Prev!;

            return offset;
        }

        /// <summary>
        /// Offset used by the property accessors: SetAttribute moves plus MapAttribute lengths,
        /// with FullLengthAttribute overrides, summed up to the member whose name matches.
        /// Zero-length members are sized from their current value, which is expected to be a mapped
        /// array of records. There is no OnlyIfGT or Round handling and no trail push.
        /// </summary>
        private static long GetOffsetByMemberName(this BaseMappedClass obj, string name)
        {
            Type t = obj.GetType();

            long offset = 0;

            foreach (MemberInfo mi in t.GetMembers())
            {
                if ((GetCustomAttribute(mi, typeof(SetAttribute)) as SetAttribute) is SetAttribute setAttribute)
                {
                    UpdateOffset(ref offset, setAttribute);
                }
                //
                if ((GetCustomAttribute(mi, typeof(MapAttribute)) as MapAttribute) is MapAttribute mapAttribute)
                {
                    if (IsCIEQ(mi.Name, name))
                    {
                        break;
                    }
                    Type? memberType = ReflectionHelpers.GetMemberType(mi);
                    //
                    long memberLen = memberType.GetMemberLength(mapAttribute);
                    //
                    if (((GetCustomAttribute(memberType!, typeof(FullLengthAttribute)) as FullLengthAttribute) is FullLengthAttribute fullLength))
                    {
                        memberLen = fullLength.SizeInBytes;
                    }

                    if (memberLen == 0)
                    {
                        object? memberValue = ReflectionHelpers.GetValue(obj, mi);
                        Type elementType = memberValue!.GetType().BaseType!.GetGenericArguments()[0];
                        if (elementType.IsSubclassOf(typeof(BaseMappedClass)))
                        {
                            memberLen = elementType.GetTypeLength();

                            FieldInfo? objDataFieldInfo = typeof(BaseMappedClass).GetField("_Data", BindingFlags.Instance | BindingFlags.NonPublic);
                            FieldInfo? objOffsetFieldInfo = typeof(BaseMappedClass).GetField("_BaseOffset", BindingFlags.Instance | BindingFlags.NonPublic);
                            MappedToByteArray mappedData = (MappedToByteArray)objDataFieldInfo?.GetValue(memberValue)!;
                            long objOffset = (long)objOffsetFieldInfo?.GetValue(memberValue)!;

                            memberLen = (mappedData.Bytes.Length - objOffset) / memberLen * elementType.GetTypeLength();
                        }
                    }
                    offset += memberLen;
                }
            }

            return offset;
        }

        /// <summary>
        /// Динамическое преобразование типов
        /// </summary>
        /// <param name="source">Исходный объект</param>
        /// <param name="destType">Тип объект</param>
        /// <returns></returns>
        private static object? DynamicCast(this object? source, Type? destType, MapAttribute attr)
        {
            // Converts source to destType, trying in order: no change when the types match or
            // destType accepts source; a static explicit operator; the IConvertible To method
            // named after destType; Enum.ToObject for enums, from the first element of an IArray;
            // assembly of up to 8 bytes into an integer for byte, UInt16, Int16, UInt32 or Int32;
            // a Bytes or Words view of a MappedToByteArray for IArray destinations; and finally a
            // constructor taking the source.
            object? result = source;
            Type? sourceType = source!.GetType();

            if ((sourceType != destType) && !(destType?.IsAssignableFrom(sourceType) ?? false))
            {
                MethodInfo? explicitOp = ReflectionHelpers.MyGetMethod(sourceType, "op_Explicit", new Type[] { sourceType }, destType);
                if (IsNotNull(explicitOp))
                {
                    result = explicitOp.Invoke(null, new object[] { source });
                }

                else if (IsNotNull(sourceType?.GetInterface("IConvertible")?.GetMethod("To" + destType!.Name)))
                {
                    // The IConvertible method is found by the destination's type name, so Int32
                    // maps to ToInt32, and it is called with a null format provider.
                    result = sourceType?.GetInterface("IConvertible")?.GetMethod("To" + destType!.Name)!.Invoke(source, new object?[1] { null });
                }
                else if (destType!.IsEnum)
                {
                    if (source is IArray<ushort>)
                    {
                        result = Enum.ToObject(destType, ((IArray<ushort>)source)[0]);
                    }
                    else
                    if (source is IArray<byte>)
                    {
                        result = Enum.ToObject(destType, ((IArray<byte>)source)[0]);
                    }
                    else
                    {
                        result = Enum.ToObject(destType, source);
                    }
                }
                else
                {
                    // если источник массив или результат содержит такой конструктор - создаём объект этого типа
                    if (ArrayHelpers.Contains(sourceType.GetInterfaces(), typeof(IArray<byte>)) && (((IArray<byte>)source).Length <= 8) &&
                        (IsCIEQ(destType.Name, "byte") || IsCIEQ(destType.Name, "UInt16") || IsCIEQ(destType.Name, "Int16") || IsCIEQ(destType.Name, "UInt32") || IsCIEQ(destType.Name, "Int32")))
                    {
                        ulong res = 0;
                        // Little-endian orders fold the bytes from the last to the first. Example:
                        // 0x34, 0x12 gives 0x1234.
                        if ((attr.DataOrder == ByteOrder.LittleByteEndian) || (attr.DataOrder == ByteOrder.LittleByteEndianNoWordAlignment))
                        {
                            for (long i = ((IArray<byte>)source).Length - 1; i >= 0; i--)
                            {
                                res = res * 256 + ((IArray<byte>)source)[i];
                            }
                        }
                        else
                        if (attr!.DataOrder == ByteOrder.BigByteEndian)
                        {
                            // Big-endian orders are assembled by GetBBEWord or GetBWEWord; any
                            // other order leaves res at 0.
                            res = BytesWordsGenericHelpers.GetBBEWord((IArray<byte>)source, 0, ((IArray<byte>)source).Length);
                        }
                        else if (attr!.DataOrder == ByteOrder.BigWordEndian)
                        {
                            res = BytesWordsGenericHelpers.GetBWEWord((IArray<byte>)source, 0, ((IArray<byte>)source).Length);
                        }

                        // The assembled ulong is narrowed through IConvertible, which throws
                        // OverflowException when it does not fit, as with 70000 converted to
                        // UInt16.
                        MethodInfo? ulongConvert = typeof(ulong).GetInterface("IConvertible")?.GetMethod("To" + destType!.Name);
                        if (IsNotNull(ulongConvert))
                        {
                            result = ulongConvert.Invoke(res, new object?[1] { null });
                        }
                        else
                        {
                            ConstructorInfo? ulCons = destType.GetConstructor(new Type[] { typeof(ulong) });
                            if (IsNotNull(ulCons))
                            {
                                result = ulCons.Invoke(new object[] { res });
                            }
                            else
                            {
                                try
                                {
                                    result = Activator.CreateInstance(destType, new object?[] { res });
                                }
                                catch
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    else if (IsCSEQ(sourceType!.Name, typeof(MappedToByteArray).Name) && (IsCSEQ(destType.Name.Split('`')[0], "IArray")))
                    {
                        MappedToByteArray ms = (MappedToByteArray)source;
                        // An IArray destination takes its element size from typeLens. Elements of
                        // 1 byte, or an attribute Length of 1, give a Bytes slice of len bytes;
                        // elements of 2 bytes give a Words slice of len / 2 words; other sizes
                        // throw.
                        int argSize = GetNETTypesLength(destType.GetGenericArguments()[0]);
                        long len = destType.GetMemberLength(attr);
                        if ((attr.Length == 1) || (argSize == 1))
                        {
                            result = ms.Bytes[new MyRange(0, len)];
                        }
                        else if (argSize == 2)
                        {
                            result = ms.Words[new MyRange(0, len / 2)];
                        }
                        else
                        {
                            throw new NotImplementedException($"{nameof(MapperHelpers)}.{nameof(DynamicCast)} MappedToByteArray for {attr.Length} byte length not implemented");
                        }
                    }
                    else //creations with params
                    {
                        // As a last resort the destination is constructed from the source: a
                        // (source type, int) constructor called with 0, else any constructor
                        // Activator finds for (source), else one for (source, 0L).
                        if (IsNotNull(destType.GetConstructor(new Type[] { sourceType, typeof(int) })))
                        {
                            result = destType.GetConstructor(new Type[] { sourceType, typeof(int) })!.Invoke(new object[] { source, 0 });
                        }
                        else
                        {
                            try
                            {
                                result = Activator.CreateInstance(destType, new object?[] { source });
                            }
                            catch
                            {
                                try
                                {
                                    result = Activator.CreateInstance(destType, new object?[] { source, 0L });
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

            return result;
        }

        /// <summary>
        /// An indirect attribute takes the value of the member named by its MacName through the
        /// trail, doubled when IsWordOffset marks it as a word count; otherwise Adjust is used.
        /// IsOffset adds the value to the current offset, and otherwise the value replaces it.
        /// Example: a current offset of 6 and Adjust 4 give 10 as a relative move and 4 as an
        /// absolute position.
        /// </summary>
        private static void UpdateOffset(this ref long currentOffset, SetAttribute attr)
        {
            long memberOffset;
            if (attr.IsIndirectOffset)
            {
                memberOffset = Convert.ToInt64(GetValueByMacName(attr.MacName));
                if (attr.IsWordOffset)
                {
                    memberOffset *= 2;
                }
            }
            else
            {
                memberOffset = attr.Adjust;
            }
            currentOffset = attr.IsOffset ? currentOffset + memberOffset : memberOffset;
        }

        /// <summary>
        /// Integer power by repeated multiplication; a pow of 0 or less returns 1, so the last
        /// member in OneWayOrdinalMapper divides by 1.
        /// </summary>
        private static ulong Pow(long bas, long pow)
        {
            ulong res = 1;
            for (int i = 0; i < pow; i++)
            {
                res *= (ulong)bas;
            }
            return res;
        }

        /// <summary>
        /// Node of the trail stack: Obj is the object being mapped, and Prev is the node pushed
        /// before it.
        /// </summary>
        private class Chain
        {
            public object? Obj;
            public Chain? Prev;
        }

        private class TypeLen
        {
            public Type? type;
            public int len;
        }

        /// <summary>
        /// Byte sizes of the primitive types that GetTypeLength and DynamicCast fall back on; types
        /// not listed, such as char, get 0 from GetNETTypesLength.
        /// </summary>
        private static readonly TypeLen[] typeLens = new TypeLen[] {
                new() { type = typeof(bool), len = 1 },
                new() { type = typeof(byte), len = 1 },
                new() { type = typeof(short), len = 2 },
                new() { type = typeof(ushort), len = 2 },
                new() { type = typeof(int), len = 4 },
                new() { type = typeof(uint), len = 4 },
                new() { type = typeof(long), len = 8 },
                new() { type = typeof(ulong), len = 8}
        };
    }
}
