/*
 * Defines shared PDP-11 constants: a block size of 512 and the lowest and highest addresses of the
 * vector area and the I/O page.
 */
using System;
using Ru.RenleRen.Support.Converters;

namespace Ru.RenleRen.DEC.Common.PDP11
{
    public static class Consts
    {
        #region public and internal constants, fields, enums

        public const UInt16        BlockSize            = 512;

        /// <summary>
        /// The octal strings are parsed once at type initialization; 000777 is 511 and 177777 is
        /// 65535.
        /// </summary>
        public static readonly UInt16
                                   VectorsLowAddress    = OctalConverters.Octal("000000")
          ,                        VectorsHighAddress   = OctalConverters.Octal("000777")
          ,                        IOPageLowAddress     = OctalConverters.Octal("160000")
          ,                        IOPageHighAddress    = OctalConverters.Octal("177777")
            ;

        #endregion
    }

}
