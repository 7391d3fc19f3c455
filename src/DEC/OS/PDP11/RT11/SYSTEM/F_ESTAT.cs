namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM;

/// <summary>
/// Слово состояния элемента каталога RT-11 (E.STAT)
/// </summary>
[Flags]
public enum F_ESTAT : ushort
{
    /// <summary> у файла есть блоки префикса </summary>
    E_PRE = 0x0010,     // 000020
    /// <summary> временный (открытый) файл </summary>
    E_TENT = 0x0100,    // 000400
    /// <summary> свободная область </summary>
    E_EMPTY = 0x0200,   // 001000
    /// <summary> постоянный файл </summary>
    E_PERM = 0x0400,    // 002000
    /// <summary> конец сегмента каталога </summary>
    E_EOS = 0x0800,     // 004000
    /// <summary> файл только для чтения </summary>
    E_READ = 0x4000,    // 040000
    /// <summary> защищённый файл </summary>
    E_PROT = 0x8000,    // 100000
}
