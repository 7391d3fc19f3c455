/*
 * Wraps a list of 16-bit block numbers. BlockNums hands out the same list instance, so callers
 * edit it in place and Count follows their changes.
 */
using System.Collections.Generic;
using Ru.RenleRen.Support.Converters;

namespace Ru.RenleRen.DEC.FS.PDP11;

public class DOS11BlockList
{
    #region public
        public int Count => blockNums.Count;

        public List<ushort> BlockNums => blockNums;
    #endregion

    #region private
        private readonly List<ushort> blockNums = new List<ushort>();
    #endregion
}
