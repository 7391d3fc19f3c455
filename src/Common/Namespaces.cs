// Пространства имён, которые файлы импортируют, но типов из которых пока не используют

namespace Ru.RenleRen.Common.Buffers { }

namespace Ru.RenleRen.Common.Storages { }

namespace Ru.RenleRen.Common.Facade { }

namespace Ru.RenleRen.Common.Devices.SmartDevices { }

namespace Ru.RenleRen.Common.FS.FSItems.BlockLists { }

namespace Ru.RenleRen.Common.FS.FSItems.Files { }

namespace Ru.RenleRen.Support.Bytes { }

namespace Ru.RenleRen.Support.Support { }

namespace Ru.RenleRen.Common.FS.FSItems.Directories
{
    using System.Collections.Generic;
    using System.Linq;

    public static class DirectoriesHelpers
    {
        /// <summary>
        /// Каталоги как каталоги заданного типа
        /// </summary>
        public static IEnumerable<T> MyCast<T>(this IEnumerable<BDirectory> directories) where T : BDirectory => directories.Cast<T>();
    }
}
