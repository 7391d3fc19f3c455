/*
 * Gives each element type one shared zero-length array through a static readonly field.
 */
using System;

namespace Ru.RenleRen.Helpers;

public static class EmptyArray<T>
{
    #region fields

    /// <summary>
    /// Set once per T, so every read returns that same instance.
    /// </summary>
    public static readonly T[] Value = Array.Empty<T>();

    #endregion
}
