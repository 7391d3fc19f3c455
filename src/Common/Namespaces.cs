// Пространства имён, которые файлы импортируют, но типов из которых пока не используют

namespace Ru.RenleRen.Common.Buffers { }

namespace Ru.RenleRen.Common.Storages { }

namespace Ru.RenleRen.Common.Facade { }

namespace Ru.RenleRen.Common.Devices.SmartDevices { }

namespace Ru.RenleRen.Common.FS.FSItems.BlockLists { }

namespace Ru.RenleRen.Common.FS.FSItems.Files { }

namespace Ru.RenleRen.Support.Bytes { }

namespace Ru.RenleRen.Support.Support { }

namespace Ru.RenleRen.Common.FS.FSItems.Directories { }
