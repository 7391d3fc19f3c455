/*
 * Base for file systems created from a host path rather than a block image. It keeps that root
 * path and declares a Save whose target path is optional.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Support.Interfaces;
    using Ru.RenleRen.Support.Std;

    public abstract class PathBasedFileSystem : BFileSystem
    {
        protected string RootPath;

        public abstract StatusCode Save(string pathName = null);

        protected PathBasedFileSystem(IInformator pInformator, string rootPath, bool pIsReadonly) : base(pInformator, pIsReadonly)
        {
            this.RootPath = rootPath;
        }
    }
}
