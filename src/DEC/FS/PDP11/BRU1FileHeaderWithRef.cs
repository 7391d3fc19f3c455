/*
 * An ODS-1 file header that also carries the BRU1Ufd entries referring to it; the base constructor
 * does all the parsing.
 */
using System;
using System.Collections.Generic;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    public class BRU1FileHeaderWithRef : ODS1FileHeader
    {
        /// <summary>
        /// Starts empty because the constructor never fills it, so callers add the references after
        /// construction.
        /// </summary>
        public List<BRU1Ufd> Refs = new List<BRU1Ufd>();

        public BRU1FileHeaderWithRef(IArray<Byte> data, Int32 baseOffset = 0)
            : base(data, baseOffset)
        {

        }
    }
}
