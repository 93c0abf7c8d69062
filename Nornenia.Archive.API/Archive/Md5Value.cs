using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Nornenia.Archive
{
    /// <summary>
    /// An MD5 checksum of a file (16 bytes), written as 32 lower-case hex digits.
    /// </summary>
    [Serializable]
    public partial class Md5Value : IEquatable<Md5Value>
    {
        private readonly byte[] hash;

        public Md5Value(byte[] hash)
        {
            if (hash == null || hash.Length != 16)
            {
                throw new ArgumentException("An MD5 value has 16 bytes.", nameof(hash));
            }
            this.hash = (byte[])hash.Clone();
        }

        /// <summary>
        /// Reads the stream from its current position to the end. With rewind set, the stream is put back
        /// at position 0 afterwards, so it can be sent on.
        /// </summary>
        public static Md5Value CreateMD5(Stream stream, bool rewind)
        {
            using (MD5 md5 = MD5.Create())
            {
                Md5Value value = new Md5Value(md5.ComputeHash(stream));
                if (rewind)
                {
                    stream.Position = 0;
                }
                return value;
            }
        }

        public static Md5Value CreateMD5(Stream stream)
        {
            return CreateMD5(stream, false);
        }

        public static Md5Value CreateMD5(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                return CreateMD5(fs, false);
            }
        }

        public static explicit operator Md5Value(byte[] hash)
        {
            return hash == null ? null : new Md5Value(hash);
        }

        public bool Equals(Md5Value other)
        {
            return !ReferenceEquals(other, null) && hash.SequenceEqual(other.hash);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Md5Value);
        }

        public override int GetHashCode()
        {
            return BitConverter.ToInt32(hash, 0);
        }

        /// <summary>The 32 lower-case hex digits.</summary>
        public string AsString
        {
            get { return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant(); }
        }

        public override string ToString()
        {
            return AsString;
        }
    }
}
