/*
 * Bundles a block list with two boolean flag lists; the constructor creates all three empty, so
 * none starts out null.
 */
using System.Collections.Generic;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Список блоков формируемый для битмэпа.
/// </summary>
public class DOS11BitMapList
{
    public List<bool> Used;

    public List<bool> UsedAsBitMap;
    public DOS11BlockList BlockList;

    public DOS11BitMapList()
    {
        this.BlockList = new DOS11BlockList();
        this.Used = new List<bool>();
        this.UsedAsBitMap = new List<bool>();
    }
}
