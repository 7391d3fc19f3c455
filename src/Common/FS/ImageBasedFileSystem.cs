/*
 * Base for file systems backed by a block image. It keeps the image, the per-block changed flags
 * and the bad-block list passed at construction for subclasses to use.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Common.FS.Images;
    using Ru.RenleRen.Support.Interfaces;
    using Ru.RenleRen.Support.SupportLibs;


    public abstract class ImageBasedFileSystem : BFileSystem
    {
        protected BadBlockInfo[] BadBlocks;

        protected BoolArray ChangedData;

        private BlocksImage image;

        protected ImageBasedFileSystem(IInformator pInformator, BlocksImage pImageData, BoolArray pChangedBlocks, bool pIsReadonly, BadBlockInfo[] badBlocks) : base(pInformator, pIsReadonly)
        {
            this.BadBlocks = badBlocks;

            this.ChangedData = pChangedBlocks;
            this.image = pImageData;
        }

        /// <summary>
        /// Virtual, so a subclass can return a different image than the one stored at construction.
        /// </summary>
        protected virtual BlocksImage Image { get => this.image; }
    }
}
