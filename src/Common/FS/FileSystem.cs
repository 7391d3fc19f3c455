using Ru.RenleRen.Attributes.CommonAttributes;

namespace Ru.RenleRen.Common.FS
{
    /// <summary>
    /// Перечисление поддерживаемых файловых систем
    /// </summary>
    public enum FileSystem
    {
        /// <summary>
        /// No explicit values, so members are numbered from 0 in declaration order. NONE is 0, the
        /// default of an unset field, and inserting a member renumbers every one after it.
        /// </summary>
        [Name("none")] NONE,        //!< Не определена
        [Name("WinFS")] WinFS,      //!< Виртуальная файловая система Windows в заданном каталоге
        [Name("CPM")] CPM,          //!< Диск формата CP/M 2.2 
        [Name("CAPS11")] CAPS11,    //!< Диск для операционной системы CAPS-11
        [Name("DOS11")] DOS11,      //!< Диск для операционной системы DOS-11
        [Name("XXDP")] XXDP,        //!< Диск для набора тестов XXDP
        [Name("RT11")] RT11,        //!< Диск для операционной система семейства PDP-11 RT-11
        /// <summary>
        /// ODS1 and ODS2 can also be found by their synonyms "RSX" and "VMS".
        /// </summary>
        [Name("ODS1"),Synonyms("RSX")] ODS1,        //!< Диск для операционной системы семейства PDP-11 ODS-1 (RSX-11)
        [Name("ODS2"), Synonyms("VMS")] ODS2,        //!< Диск для операционной системы семейства PDP-11 ODS-2 (VMS/RSX-11M 4.6/M+)
        [Name("BRU1")] BRU1,        //!< резервное копирование от Альта (v.1)
        [Name("BRU2")] BRU2         //!< резервное копирование от Альта (v.2)
    }
}
