namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC
{
   /// <summary>
   /// Constants describing ODS-1 disk definitions.
   /// </summary>
   public sealed class ODS1Definitions
   {
      /// <summary>
      /// Block size is in bytes. Block counts must fit in an unsigned 32-bit value.
      /// </summary>
      public const ushort ODS1BlockSize = 512;
      public const long ODS1MaxBlockCount = 4294967295L;   // (2**32)-1
   }
}
