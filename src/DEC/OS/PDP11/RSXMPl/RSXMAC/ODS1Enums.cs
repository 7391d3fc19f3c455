namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;

/// <summary>
/// Формат записей (F.RTYP, младшие 4 бита)
/// </summary>
public enum RecordTypes : byte
{
    R_UND = 0,      // не определён
    R_FIX = 1,      // фиксированной длины
    R_VAR = 2,      // переменной длины
    R_SEQ = 3,      // переменной длины с управляющей частью (VFC)
    R_STM = 4,      // поток
    R_STMLF = 5,    // поток, конец записи LF
    R_STMCR = 6,    // поток, конец записи CR
    R_COM = R_STMCR, // наибольшее известное значение
}

/// <summary>
/// Организация файла RMS (F.RTYP, старшие 4 бита)
/// </summary>
public enum RecordOrganizations : byte
{
    R_RMS_SEQ = 0x00,
    R_RMS_REL = 0x10,
    R_RMS_IDX = 0x20,
    R_RMS_DIR = 0x30,
}

/// <summary>
/// Атрибуты записей (F.RATT)
/// </summary>
[Flags]
public enum RecordAttributes : byte
{
    NONE = 0,
    FD_FTN = 0x01,      // управление кареткой FORTRAN
    FD_CR = 0x02,       // подразумеваемый перевод строки
    FD_PRN = 0x04,      // управление печатью
    FD_BLK = 0x08,      // записи не пересекают границу блока
    FA_SP = 0x0F,       // все известные атрибуты
    FD_MSBRCW = 0x10,   // длина записи RMS-11 старшим байтом вперёд
    FD_UND = 0xFF,      // не определены
}

/// <summary>
/// Характеристики файла, управляемые пользователем (H.UCHA)
/// </summary>
[Flags]
public enum F_UCHA : byte
{
    NONE = 0,
    UC_RES = 0x01,      // файл был и должен остаться непрерывным
    UC_NBC = 0x02,      // без инкрементальной копии
    UC_WBC = 0x04,      // кэширование с отложенной записью
    UC_RCK = 0x08,      // контроль чтения
    UC_WCK = 0x10,      // контроль записи
    UC_CNB = 0x20,      // непрерывный по возможности
    UC_DLK = 0x40,      // закрыт неправильно
    UC_CON = 0x80,      // непрерывный
}

/// <summary>
/// Характеристики файла, управляемые системой (H.SCHA)
/// </summary>
[Flags]
public enum F_SCHA : byte
{
    NONE = 0,
    SC_CHK = 0x04,      // без контрольной суммы заголовка
    SC_ACL = 0x08,      // список доступа
    SC_SPL = 0x10,      // промежуточный файл спулинга
    SC_DIR = 0x20,      // каталог
    SC_BAD = 0x40,      // в файле плохой блок
    SC_MDL = 0x80,      // помечен к удалению
}

/// <summary>
/// Характеристики тома (H.VCHA)
/// </summary>
[Flags]
public enum F_VCHA : ushort
{
}
