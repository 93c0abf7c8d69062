/*
 * Holds a read-only record of one item's purge outcome: its URI, file, size, modification time and
 * any error. One constructor records a failure together with the space needed. The other copies
 * its values from an archive PurgeFileInfo. ToString renders the record as one tab-separated line.
 */
using Nornenia.API;
using Nornenia.Archive;
using System;
using Nornenia.DB;
using workplace.server.usermodule;

namespace HierarchyModule
{
  #region class DocumentPurgeFileInfo

  public class DocumentPurgeFileInfo
  {
    protected readonly ItemURI uri; // hier muss ItemUri oder shortUri genommen werden
    protected readonly FileID? file;
    protected readonly string name;
    protected readonly Int64 size;
    protected readonly DateTime modified;
    protected readonly Exception error;

    /// <summary>
    /// Leaves file unset, so DocumentDone reports true for records built here.
    /// </summary>
    internal DocumentPurgeFileInfo(ItemURI uri, Int64 spaceNeeded, Exception ex)
    {
      this.uri = uri;
      this.error = ex;
      this.size = spaceNeeded;
    }

    internal DocumentPurgeFileInfo(ItemURI uri, PurgeFileInfo item)
    {
      this.uri = uri;
      this.file = item.File;
      this.size = item.Size;
      this.modified = item.Modified;
      this.error = item.Error;
    }

    public ItemURI Uri { get { return uri; } }
    public FileID? File { get { return file; } }
    public string Name { get { return name; } }
    public Int64 Size { get { return size; } }
    public DateTime Modified { get { return modified; } }
    public Exception Error { get { return error; } }

    public Boolean DocumentDone
    {
      get { return !this.file.HasValue; }
    }

    public override string ToString()
    {
      // When Error is null the last column is empty, because string.Format renders a null argument
      // as an empty string.
      return string.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                           Uri, Name, Size, Modified, Error == null ? null : Error.Message);
    }
  }

  #endregion
}
