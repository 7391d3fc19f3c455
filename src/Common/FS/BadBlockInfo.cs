namespace Ru.RenleRen.Common.FS
{
    /// <summary>
    /// Информация о сбойном блоке
    /// </summary>
    public struct BadBlockInfo
    {
        /// <summary>
        /// Номер блока
        /// </summary>
        public int BlockN;

        /// <summary>
        /// Номер дорожки
        /// </summary>
        public int TrackN;

        /// <summary>
        /// Номер головки
        /// </summary>
        public int HeadN;

        /// <summary>
        /// Номер сектора
        /// </summary>
        public int SectorN;
    }
}
