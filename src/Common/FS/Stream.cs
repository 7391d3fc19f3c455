using Ru.RenleRen.Attributes.CommonAttributes;

namespace Ru.RenleRen.Common.FS
{
    /// <summary>
    /// Тип потока
    /// </summary>
    [Flags]
    public enum Stream
    {
        /// <summary>
        /// This is a flags enum: each member is one bit and values combine, e.g. Text | Prefix =
        /// 0x21. There is no zero member. Text through Data have an empty ExternalName; from Prefix
        /// on each name is a dot suffix.
        /// </summary>
        [ExternalName("")] Text = 0x01, //!< Текст. В тексте используется перевод строки и конец файла (EOL, EOF). Для PDP возможна битность потока на 6 бит
        [ExternalName("")] Simple = 0x02, //!< Бинарный поток - файл просто копируется без изменений
        [ExternalName("")] Variable = 0x04, //!< Бинарный поток: записи переменной длины
        [ExternalName("")] Fixed = 0x08, //!< Бинарный поток: записи фиксированной длины
        [ExternalName("")] Data = 0x10, //!< В отдельном файле лежат данные
        [ExternalName(".prefix")] Prefix = 0x20, //!< Префикс
        [ExternalName(".dirext")] DirectoryExtension = 0x40, //!< Расширенное описание элемента каталога
        [ExternalName(".header")] Header = 0x80, //!< Описание файловой системы диска/устройства
        [ExternalName(".image")]  Image = 0x100,//!< Для блочных устройств данные, дополненные информацией о форме данных на диске
        [ExternalName(".binary")] Binary = 0x200, //!< Бинарный поток без определенной структуры
    }

}
