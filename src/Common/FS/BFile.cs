/*
 * Models one file of a file system: its name, extension and version are kept apart, along with the
 * directories that list it, its typed streams, its flags and three timestamps. FullName reads only
 * Directories[0], the main directory. BFileStreams holds at most one stream of each Stream type,
 * because AddStream replaces a stream of the same type instead of adding a second.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Helpers;

    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Файл файловой системы
    /// </summary>
    public abstract class BFile
    {
        /// <summary>
        /// Set only by the constructor, so a file stays with the file system it was created for.
        /// </summary>
        public BFileSystem Parent { get; private set; }

        /// <summary>
        /// Имя без расширения
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Расширение вместе с точкой
        /// </summary>
        public string Extension { get; set; } = string.Empty;

        /// <summary>
        /// Версия вместе с разделителем (";1")
        /// </summary>
        public string Version { get; set; } = string.Empty;

        public virtual string FileName => this.Name + this.Extension;

        /// <summary>
        /// The first directory's DirectoryName comes first, then name, extension and version. With
        /// no directory the prefix is empty, so "A" + ".TXT" + ";1" gives "A.TXT;1".
        /// </summary>
        public virtual string FullName => (this.Directories.Count > 0 ? this.Directories[0].DirectoryName : string.Empty) + this.FileName + this.Version;

        /// <summary>
        /// 0 - имя уникально, иначе номер повтора (2, 3, ...)
        /// </summary>
        public int DoubleCount { get; set; }

        /// <summary>
        /// Каталоги файла, [0] - основной
        /// </summary>
        public BList<BDirectory> Directories { get; private set; } = new BList<BDirectory>();

        /// <summary>
        /// Потоки файла
        /// </summary>
        public BFileStreams Streams { get; private set; } = new BFileStreams();

        public virtual bool IsReadonly { get; set; }

        public virtual bool IsPermanent { get; set; } = true;

        public bool IsFixed { get; set; }

        public bool IsChanged { get; set; }

        public bool IsContiguous { get; set; }

        public WDateTime CreationDateTime { get; set; }

        public WDateTime ModifyDateTime { get; set; }

        public WDateTime ExpirationDateTime { get; set; }

        protected BFile(BFileSystem parent)
        {
            this.Parent = parent;
        }

        public BFileStream GetStream(Stream type) => this.Streams.GetStream(type);

        public void AddStream(BFileStream stream) => this.Streams.AddStream(stream);

        /// <summary>
        /// Both collections are replaced with new empty ones rather than cleared, so a directory
        /// list or stream set fetched before the call keeps its contents.
        /// </summary>
        public virtual void Destroy()
        {
            this.Streams = new BFileStreams();
            this.Directories = new BList<BDirectory>();
        }
    }

    /// <summary>
    /// Список, Add которого возвращает позицию добавленного элемента
    /// </summary>
    public class BList<T> : List<T>
    {
        /// <summary>
        /// Hides List.Add, so the index is returned only when the call goes through a BList
        /// reference. The third item added to an empty list returns 2.
        /// </summary>
        public new int Add(T item)
        {
            base.Add(item);

            return this.Count - 1;
        }
    }

    /// <summary>
    /// Потоки файла, не более одного каждого типа
    /// </summary>
    public class BFileStreams : IEnumerable<BFileStream>
    {
        private readonly List<BFileStream> streams = new List<BFileStream>();

        /// <returns>Поток заданного типа или null</returns>
        public BFileStream GetStream(Stream type)
        {
            // Linear search: the first stream whose Type matches is returned, and null means the
            // file has no stream of that type.
            for(int i = 0; i < this.streams.Count; i++)
            {
                if(this.streams[i].Type == type)
                {
                    return this.streams[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Добавляет поток, заменяя поток того же типа
        /// </summary>
        public void AddStream(BFileStream stream)
        {
            if(stream.IsNull())
            {
                return;
            }

            // A replaced stream keeps its slot, so enumeration follows the order in which each
            // type was first added.
            for(int i = 0; i < this.streams.Count; i++)
            {
                if(this.streams[i].Type == stream.Type)
                {
                    this.streams[i] = stream;

                    return;
                }
            }

            this.streams.Add(stream);
        }

        public IEnumerator<BFileStream> GetEnumerator() => this.streams.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
