namespace Ru.RenleRen.DEC.OS.PDP11.DOS11
{
    /// <summary>
    /// Константы контрольной информации
    /// </summary>
    [Serializable]
    public static class CILConsts
    {
        /// <summary>
        /// Код контрольной информации COMD
        /// </summary>
        public const byte COMDCode = 1;
        /// <summary>
        /// Длина для набора контрольной информации, включая кодовое число и  контрольные суммы +2
        /// </summary>
        public const byte COMDLength = 12;
        /// <summary>
        /// Код контрольной информации для области пере-использования EMT
        /// </summary>
        public const byte EMTreservationCode = 2;
        /// <summary>
        /// Длина для набора контрольной информации, включая кодовое число и контрольные суммы
        /// </summary>
        public const byte EMTreservationLength = 0;
        /// <summary>
        /// Код контрольной информации для заголовка
        /// </summary>
        public const byte HeaderCode = 3;
        /// <summary>
        /// Длина для набора контрольной информации, включая кодовое число и  контрольные суммы +2
        /// </summary>
        public const byte HeaderLength = 10;
    }
}
