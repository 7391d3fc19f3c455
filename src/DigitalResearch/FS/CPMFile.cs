/*
 * Holds one CP/M file: its flags, cluster list, length and sector count, with its data kept in the
 * base Streams collection.
 */
using System.Collections.Generic;

using Ru.RenleRen.Common.FS;

namespace Ru.RenleRen.DigitalResearch.FS
{
 /// <summary>
 /// CP/M File
 /// </summary>
 public class CPMFile : BFile
 {
  public CPMFile(BFileSystem parent) : base(parent)
  {
   IsGoodFile = true;

   Clusters = new List<ushort>();
  }

  public override bool IsReadonly { get; set; }
  public override bool IsPermanent { get; set; }
  public bool IsGoodFile { get; set; }
  public bool IsTruncated { get; set; }

  public List<ushort> Clusters;
  public long Length;
  public ushort SectorsCount;

  /// <summary>
  /// The getter casts the Data stream to BFixedBlocksSizeStream, and the setter hands the stream to
  /// Streams.AddStream.
  /// </summary>
  public BFixedBlocksSizeStream DataStream { get { return (BFixedBlocksSizeStream)Streams.GetStream(Stream.Data); } set { Streams.AddStream(value); } }
 }
}
