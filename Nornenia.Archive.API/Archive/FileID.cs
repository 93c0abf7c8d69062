/*
 * Wraps the long id of a server file in a value type whose equality, hashing and text form all
 * come from that one number, so two FileIDs compare by value and print the same in any culture.
 */
using System;
using System.Globalization;

namespace Nornenia.Archive
{
    /// <summary>
    /// Id of a file stored on the archive server.
    /// </summary>
    [Serializable]
    public partial struct FileID : IEquatable<FileID>
    {
        public FileID(long id)
        {
            Id = id;
        }

        public long Id { get; }

        public bool Equals(FileID other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed FileID can match; a boxed long with the same number gives false.
            return obj is FileID && Equals((FileID)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Id.ToString(CultureInfo.InvariantCulture);
        }

        public static bool operator ==(FileID a, FileID b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(FileID a, FileID b)
        {
            return !a.Equals(b);
        }
    }
}
