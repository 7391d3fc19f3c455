/*
 * Represents a CP/M directory by a single flat name, and turns a null or empty name into an empty
 * string so that DirectoryName never returns null.
 */
using Ru.RenleRen.Common.FS;

using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.DigitalResearch.FS
{
 /// <summary>
 /// CP/M File Directory
 /// </summary>
 public class CPMFilesDirectory : BDirectory
 {
  private string directoryName;

  public CPMFilesDirectory(BFileSystem parent) : base(parent)
  {
   this.directoryName = string.Empty;
  }

  public CPMFilesDirectory(BFileSystem parent, string directoryName) : base(parent)
  {
   this.directoryName = directoryName;
  }

  public override string DirectoryName
  {
   get
   {
    if (!StringHelpers.IsNullOrEmpty(this.directoryName))
    {
     return this.directoryName;
    }

    return string.Empty;
   }
   set
   {
    if (StringHelpers.IsNotNullOrEmpty(value))
    {
     this.directoryName = value;
    }
    else
    {
     this.directoryName = string.Empty;
    }
   }
  }

  /// <summary>
  /// Unlike DirectoryName, this returns the raw field, which is null if a constructor was given
  /// null.
  /// </summary>
  public override string SimpleDirectoryName
  {
   get
   {
    return this.directoryName;
   }
  }

  public override string[] DirectoryParts
  {
   get
   {
    // Always a one-element array holding the raw name.
    return new[] { this.directoryName };
   }
  }

 }
}
