namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Common.FS.Images;
    using Ru.RenleRen.Helpers;

    /// <summary>
    /// Поток файла: данные одного типа
    /// </summary>
    public class BFileStream
    {
        public Stream Type { get; set; } = Stream.Data;

        public BlocksImage Data { get; set; }

        public bool IsValid { get; set; }

        public bool IsChanged { get; set; }

        /// <summary>
        /// Окончание имени файла потока на хосте
        /// </summary>
        public string Name => this.Type.GetExternalName();

        public virtual void Init()
        {
            this.Data = null;
            this.IsValid = false;
            this.IsChanged = false;
        }
    }

    /// <summary>
    /// Поток из блоков одного размера
    /// </summary>
    public class BFixedBlocksSizeStream : BFileStream
    {
        public long BlkNum;

        public long BlkCount;

        public new FixedSizeBlocksImage Data { get => (FixedSizeBlocksImage)base.Data; set => base.Data = value; }
    }

    /// <summary>
    /// Поток из записей переменной длины
    /// </summary>
    public class BVariableBlocksSizeStream : BFileStream
    {
        public new VariableSizeBlocksImage Data { get => (VariableSizeBlocksImage)base.Data; set => base.Data = value; }
    }

    /// <summary>
    /// Поток, копируемый без изменений
    /// </summary>
    public class BSimpleBlocksStream : BFileStream
    {
        public new SimpleBlocksImage Data { get => (SimpleBlocksImage)base.Data; set => base.Data = value; }
    }

    /// <summary>
    /// Текстовый поток
    /// </summary>
    public class BTextStream : BFileStream
    {
        public BTextStream()
        {
            this.Init();
        }

        public new StringBlocksImage Data { get => (StringBlocksImage)base.Data; set => base.Data = value; }

        public override void Init()
        {
            base.Init();
            base.Data = new StringBlocksImage();
        }
    }
}
