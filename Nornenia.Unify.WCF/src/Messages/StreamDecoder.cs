/*
 * Turns a framed byte stream into a plain byte array. After skipping three header bytes it reads a
 * flag byte, and the complemented flags decide what happens next: the rest is DES-decrypted,
 * Deflate-decompressed, both in that order, or returned as read. The IV and key travel in the
 * stream right after the flag byte. The stages hand data along through inStream and outStream,
 * using two static MemoryStreams that every call reuses and clears. DecodeLocked holds SyncRoot
 * around DecodeStream, so calls made through it never use those buffers at the same time.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;

namespace Messages
{
    internal class StreamDecoder
    {

        const long _MagicJSON = 97;

        /// <summary>
        /// Serializes use of the shared static buffers; DecodeLocked is the only method here that
        /// takes it.
        /// </summary>
        static private readonly object SyncRoot = new object();
        static private readonly MemoryStream inOutData2 = null;
        static private readonly MemoryStream inOutData = null;
        static private readonly int MAX_SERIALIZED_DESERIALIZED_SIZE2 = Int32.MinValue;
        static private readonly int MAX_SERIALIZED_DESERIALIZED_SIZE = Int32.MaxValue;

        static StreamDecoder()
        {
            inOutData = null;
            inOutData2 = null;
            MAX_SERIALIZED_DESERIALIZED_SIZE = Int32.MaxValue;
            MAX_SERIALIZED_DESERIALIZED_SIZE2 = Int32.MinValue;

            // Both buffers are created once here and reused by every DecodeStream call, so their
            // contents belong to whichever call ran last.
            inOutData  = new MemoryStream(0);
            inOutData2 = new MemoryStream(0);
        }

        private static string GetAssemblyName(Assembly p)
        {
            string fullname = p.FullName;
            int comma = fullname.IndexOf(',');

            // if there is no comma, the name is corrupt, return the full name for info
            if (comma >= 0)
                fullname = fullname.Substring(0, comma);

            return fullname;
        }

        /// <summary>
        /// Reads the public key token out of the assembly's display name as 8 bytes, or returns
        /// null when there is no token, the token is null, or parsing fails.
        /// </summary>
        private static byte[] GetAssemblyPKT(Assembly p)
        {
            try
            {
                string fullname = p.FullName;
                int tokenIndex =
                    fullname.IndexOf("PublicKeyToken=");
                if (tokenIndex < 0)
                {
                    tokenIndex =
                        fullname.IndexOf("publickeytoken=");
                }
                if (tokenIndex < 0)
                    return null;
                // 15 is the length of "PublicKeyToken=", so the index now points at the token's
                // first character.
                tokenIndex += 15;

                // A display name spells a missing token as "null", so its first letter is enough
                // to tell.
                if ((fullname[tokenIndex] == 'n' ||
                    fullname[tokenIndex] == 'N'))
                {
                    // the PublicKeyToken is null
                    return null;
                }
                string token = fullname.Substring(tokenIndex, 16);
                // HexNumber parses all 16 digits as a 64-bit two's-complement value, so tokens
                // above 7fffffffffffffff come out negative but keep their bits. Fewer than 16
                // characters or non-hex text throws, and the catch turns that into null.
                long tk = Int64.Parse(token,
                    System.Globalization.NumberStyles.HexNumber);

                // BitConverter follows the machine's byte order, so on little-endian hardware the
                // reverse restores text order: "0123456789abcdef" becomes 01 23 45 67 89 ab cd ef.
                byte[] tkey = BitConverter.GetBytes(tk);
                Array.Reverse(tkey);
                return tkey;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Runs DecodeStream under SyncRoot so that the shared buffers hold only this call's data
        /// until ToArray copies them out.
        /// </summary>
        internal static byte[] DecodeLocked(Stream sr)
        {
            byte[] bCompressData;
            lock (SyncRoot)
            {
                bCompressData = DecodeStream(_MagicJSON, sr);
            }
            return bCompressData;
        }

        /// <summary>
        /// Tries the locked path and, on HostProtectionException, runs DecodeStream on the same
        /// stream without taking SyncRoot.
        /// </summary>
        internal static byte[] DecodeWithFallback(long type, Stream sr)
        {
            try
            {
                return DecodeLocked(sr);
            }
            catch(HostProtectionException)
            {
                return DecodeStream(_MagicJSON, sr);
            }
        }

        /// <summary>
        /// Reads from sr's current position, which is taken as the frame's first byte, and returns
        /// a new array holding the decoded payload.
        /// </summary>
        internal static byte[] DecodeStream(long type, Stream sr)
        {
            Stream inStream = sr;
            MemoryStream outStream = null;

            int i;
            //Skip header size
            for (i = 1; i < 4; i++)
            {
                int val = sr.ReadByte();
            }

            // The byte is complemented before testing, so a flag byte of 0xF5 becomes 0xFF0A: bit
            // 0x02 selects decryption and bit 0x08 selects decompression. A ReadByte of -1 at end
            // of stream becomes 0xFFFF, complements to 0, and sets neither flag.
            ushort flags = (ushort)sr.ReadByte();
            flags = (ushort)~flags;

            if ((flags & 0x0002) != 0)//encryption
            {

                System.Security.Cryptography.DESCryptoServiceProvider cryptKey = new DESCryptoServiceProvider();
                byte[] biv = new byte[8];

                // The IV takes the 8 bytes after the flag byte and the key the next 8, so the
                // encrypted payload starts at frame offset 20.
                sr.Read(biv, 0, 8);

                cryptKey.IV = biv;

                byte[] ultimateKey = new byte[8];

                int outLen = sr.Read(ultimateKey, 0, 8);

                bool allZeros = true;

                foreach (byte b in ultimateKey)
                {
                    if (b != 0)
                    {
                        allZeros = false;
                        break;
                    }

                }

                // If every key byte read is zero, the key comes from the executing assembly's
                // public key token instead.
                if (allZeros)
                {
                    ultimateKey = GetAssemblyPKT(Assembly.GetExecutingAssembly());
                }



                cryptKey.Key = ultimateKey;

                if (inOutData == null)
                {
                    if (MAX_SERIALIZED_DESERIALIZED_SIZE == Int32.MaxValue)
                    {
                        inOutData.Capacity = (int)sr.Length;
                    }
                    else
                    {
                        inOutData.Capacity = MAX_SERIALIZED_DESERIALIZED_SIZE;
                    }
                }
                // Resetting position and length empties the shared buffer, so nothing from an
                // earlier call ends up in this call's output.
                inOutData.Position = 0;
                inOutData.SetLength(0);

                System.Security.Cryptography.ICryptoTransform desDecrypt2 =
                    cryptKey.CreateDecryptor();

                int inputBlockSize2 = desDecrypt2.InputBlockSize; // = 8 (bytes)
                int dataBlockSize2 = desDecrypt2.OutputBlockSize;// = 8 (bytes)

                byte[] dataBlockOut2 = new byte[desDecrypt2.OutputBlockSize];
                byte[] dataBlockIn2 = new byte[desDecrypt2.InputBlockSize];
                int readSize2;

                // Whole blocks are decrypted only while one more block would still leave bytes
                // behind. For example, with length 44 and position 20, the blocks at 20 and 28 go
                // through the loop and the bytes at 36 to 43 go to the final block.
                int fromPositionY2 = (int)sr.Position;

                while (fromPositionY2 + inputBlockSize2 < sr.Length)
                {
                    int debugRead = sr.Read(dataBlockIn2, 0, inputBlockSize2);

                    readSize2 = desDecrypt2.TransformBlock(dataBlockIn2, 0,
                        inputBlockSize2, dataBlockOut2, 0);
                    inOutData.Write(dataBlockOut2, 0, readSize2);
                    fromPositionY2 = fromPositionY2 + inputBlockSize2;
                }

                // The last block goes through TransformFinalBlock, which also removes padding
                // (PKCS7 by default), so the plaintext can be shorter than the ciphertext.
                int readSize3 = sr.Read(dataBlockIn2, 0, (int)(sr.Length - fromPositionY2));

                byte[] arrayByteTemp  = desDecrypt2.TransformFinalBlock(dataBlockIn2, 0,
                    (int)(sr.Length - fromPositionY2));

                inOutData.Write(arrayByteTemp, 0, arrayByteTemp.Length);

                // Later steps now read the decrypted buffer rewound to 0; if compression is not
                // flagged, that buffer is also the result.
                inStream = inOutData;
                inStream.Position = 0;
                outStream = inOutData;
            }
            // The input here is either the decrypted buffer or sr, positioned just after the flag
            // byte.
            if ((flags & 0x0008) != 0) //compression - DeflateStream
            {
                if (inOutData2 == null)
                {
                    if (MAX_SERIALIZED_DESERIALIZED_SIZE2 == Int32.MinValue)
                    {
                        inOutData2.Capacity = (int)inStream.Length * 2;
                    }
                    else
                    {
                        inOutData2.Capacity = MAX_SERIALIZED_DESERIALIZED_SIZE2;
                    }
                }
                inOutData2.Position = 0;
                inOutData2.SetLength(0);

                DeflateStream cs = new DeflateStream(inStream, CompressionMode.Decompress);

                // Inflated data is copied 1000 bytes at a time until Read returns 0.
                int counter = 1000;
                int size;
                byte[] bufIn = new byte[counter];
                do
                {
                    size = cs.Read(bufIn, 0, counter);
                    if (size > 0)
                        inOutData2.Write(bufIn, 0, size);
                } while (size > 0);

                outStream = inOutData2;
            }

            // ToArray copies the buffer, so the returned array stays intact when later calls reuse
            // the shared streams.
            if (outStream != null)
            {
                return outStream.ToArray();
            }
            else
            {
                // With neither flag set, the bytes after the flag byte are returned as they are.
                byte[] b = new byte[sr.Length - sr.Position];
                int readSize2 = sr.Read(b, 0, b.Length);
                return b;
            }
        }
    }
}
