/*
 * Describes RT-11 directory entries and 1024-byte directory segments as layouts mapped onto byte
 * data. The _S classes expose each field as a property whose get and set go through MapperHelpers,
 * guided by the MACRO-style text in its Map attribute. Set attributes such as ".=.-6" step the
 * location back, so several views share the same words. DirectorySegment fills plain fields
 * through OneWayMapper. DirectorySegments and DirectorySegments_S split data into segments and
 * index them from 1.
 */
using System;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM
{
   #region MacroImplementation

   [Serializable, Macro(".DIEDF")]
   public class DirectoryEntry_S : BaseMappedClass
   {
      [Map("E.STAT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public F_ESTAT Status
      {
         get => (F_ESTAT)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      [Map("E.NAME: .BLKW 3", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
      public string FullName
      {
         get => (string)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      /// <summary>
      /// Stepping back 6 bytes makes the 2-word Name and the 1-word Extension overlay the 3 words
      /// of FullName.
      /// </summary>
      [Set(".=.-6")]
      [Map("E.FNAM: .BLKW 2", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
      public string Name
      {
         get => (string)MapperHelpers.GetValue(this); 
         set => MapperHelpers.SetValue(this, value);
      }

      [Map("E.FEXT: .BLKW 1", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
      public string Extension
      {
         get => (string)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      [Map("E.LENG: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public ushort FileSize
      {
         get => (ushort)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      [Map("E.TIME: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public ushort Time
      {
         get => (ushort)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      /// <summary>
      /// Stepping back 2 bytes makes Used share the word that holds Time.
      /// </summary>
      [Set(".=.-2")]
      [Map("E.USED: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public ushort Used
      {
         get => (ushort)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      /// <summary>
      /// Stepping back another 2 bytes makes Channel and JobNum the low and high bytes of that same
      /// word.
      /// </summary>
      [Set(".=.-2")]
      [Map("E.CHAN: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public byte Channel
      {
         get => (byte)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      [Map("E.JNUM: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public byte JobNum
      {
         get => (byte)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      [Map("E.DATE: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public RT11Date Date
      {
         get => (RT11Date)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      [Map("E.EXBT: .BLKB ?.DIHD/D.EXTR", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public ByteMappedArray ExtraBytes
      {
         get => (ByteMappedArray)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      /// <summary>
      /// As a static constructor, this runs once per type before the type is first used.
      /// </summary>
      static DirectoryEntry_S() => MapperHelpers.StaticFieldsValueUpdater<DirectoryEntry_S>();

      /// <summary>
      /// Views existing mapped data starting at baseOffset, while the parameterless constructor
      /// below sets the object up through TwoWayMapper.
      /// </summary>
      public DirectoryEntry_S(MappedToByteArray data, long baseOffset = 0L) : base(data, baseOffset)
      {
      }

      public DirectoryEntry_S() => MapperHelpers.TwoWayMapper(this);
   }

   public class DirectoryEntries_S : MappedArray<DirectoryEntry_S>
   {
      public DirectoryEntries_S(MappedToByteArray data) : base(data)
      {
      }
   }

   #endregion MacroImplementation

   #region NoMacroImplementation

   public class DirectorySegment
   {
      public const int SegmentSize = 1024;

      [Map(".DIHD: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public DirectoryHeader DirectoryHeader;
      [Map(".DIES: .BLKC ?", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public DirectoryEntry[] DirectoryEntries;
      [Map("E.STAT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public F_ESTAT Status;

      static DirectorySegment() => MapperHelpers.StaticFieldsValueUpdater<DirectorySegment>();

      public DirectorySegment(IArray<byte> data, long baseOffset = 0L)
      {
         MapperHelpers.OneWayMapper(this, data, baseOffset);
      }
   }

   /// <summary>
   /// Fixes the mapped length of a segment at 1024 bytes, the same size the parameterless
   /// constructor passes to TwoWayMapper.
   /// </summary>
   [FullLength(DirectorySegment.SegmentSize)]
   public class DirectorySegment_S : BaseMappedClass
   {
      static DirectorySegment_S() => MapperHelpers.StaticFieldsValueUpdater<DirectorySegment_S>();
      [Map(".DIHD: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public DirectoryHeader_S DirectoryHeader
      {
         get => (DirectoryHeader_S)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      [Map(".DIES: .BLKB ?", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public DirectoryEntries_S DirectoryEntries
      {
         get => (DirectoryEntries_S)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      [Map("E.STAT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
      public F_ESTAT Status
      {
         get => (F_ESTAT)MapperHelpers.GetValue(this);
         set => MapperHelpers.SetValue(this, value);
      }

      public DirectorySegment_S(MappedToByteArray data, long baseOffset = 0L) : base(data, baseOffset)
      {
      }

      public DirectorySegment_S() : base()
      {
         MapperHelpers.TwoWayMapper(this, DirectorySegment.SegmentSize);
      }
   }

   public class DirectorySegments
   {
      private readonly DirectorySegment[] segments;

      public DirectorySegments(IArray<byte> data)
      {
         // Integer division drops any trailing partial segment. For example, 2600 bytes give 2
         // segments, and the last 552 bytes are ignored.
         var numSegments = data.Length / DirectorySegment.SegmentSize;

         segments = new DirectorySegment[numSegments];
         for (var idx = 0; idx < numSegments; idx++)
         {
            // Segment idx covers bytes 1024*idx up to but not including 1024*(idx+1).
            segments[idx] = new DirectorySegment(data[new MyRange((MyIndex)(long)(DirectorySegment.SegmentSize * idx), (MyIndex)(long)(DirectorySegment.SegmentSize * (idx + 1)))]);
         }
      }

      public DirectorySegment this[int idx]
      {
         // Indexing starts at 1, so this[1] is the first segment and this[0] throws.
         get => segments[idx-1];
         set => segments[idx-1] = value;
      }

      public int Length => segments.Length;
   }

   public class DirectorySegments_S : MappedArray<DirectorySegment_S>
   {
      public DirectorySegments_S(MappedToByteArray data) : base(data)
      {
      }

      /// <summary>
      /// Allocates segmentCount*1024 little-endian bytes for the segments to map onto.
      /// </summary>
      public DirectorySegments_S(int segmentCount) : base(new MappedToByteArray(new SmartArray<byte>(segmentCount * DirectorySegment.SegmentSize), ByteOrder.LittleByteEndian))
      {
      }

      public override DirectorySegment_S this[long idx]
      {
         // Indexing starts at 1 here as well, shifting down to the zero-based base indexer.
         get => base[idx-1];
         set => base[idx-1] = value;
      }
   }
   #endregion NoMacroImplementation

}
