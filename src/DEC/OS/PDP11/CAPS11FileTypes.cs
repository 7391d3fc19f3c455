/*
 * Recognised CAPS-11 file types stored in one byte, values 0 to 12, each with a Name display
 * string; Unknown is 0, the default for unset fields.
 */
using Ru.RenleRen.Attributes.CommonAttributes;

namespace Ru.RenleRen.DEC.OS.PDP11
{
    /// <summary>
    /// Опознанные типы файлов
    /// </summary>
    [Serializable]
    public enum CAPS11FileTypes:byte
    {
        [Name("Unknown")]          Unknown = 0,
        [Name("Ascii")]            Ascii = 1,
        [Name("Paper Tape")]       PaperTape = 2,
        /// <summary>
        /// The eight core image formats take consecutive values 3 to 10, so format n has value n +
        /// 2.
        /// </summary>
        [Name("Core Image Format 1")] CoreImageFormat1 = 3,
        [Name("Core Image Format 2")] CoreImageFormat2 = 4,
        [Name("Core Image Format 3")] CoreImageFormat3 = 5,
        [Name("Core Image Format 4")] CoreImageFormat4 = 6,
        [Name("Core Image Format 5")] CoreImageFormat5 = 7,
        [Name("Core Image Format 6")] CoreImageFormat6 = 8,
        [Name("Core Image Format 7")] CoreImageFormat7 = 9,
        [Name("Core Image Format 8")] CoreImageFormat8 = 10,
        [Name("Boootstrap File")]     BoootstrapFile = 11,
        [Name("Bad File")]            BadFile = 12,

    }

}
