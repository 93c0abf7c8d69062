/*
 * Walks ChunkingHelper through one cached upload in a temporary folder: start, append, overwrite
 * at an offset, ranged downloads, then one read with the flag that removes the file. The finally
 * block deletes the folder whatever the outcome.
 */
using System;
using System.IO;
using inPoint.Common;
using Xunit;

namespace Framework.Tests
{
    public class ChunkingHelperTests
    {
        [Fact]
        public void UploadThenDownloadInParts()
        {
            string dir = Path.Combine(Path.GetTempPath(), "chunktest-" + Guid.NewGuid().ToString("N"));
            try
            {
                var cache = new ChunkingHelper(dir, 30, 1);
                string id = cache.UploadStart(new byte[] { 1, 2 });
                cache.UploadChunk(id, new byte[] { 3 });
                // Writing 9 at offset 0 replaces the first byte, so the content becomes 9, 2, 3.
                cache.UploadChunkOffSet(id, new byte[] { 9 }, 0);
                // Offset 1 with a count of 10 returns only the two bytes that remain; an offset
                // past the end returns an empty array.
                Assert.Equal(new byte[] { 2, 3 }, cache.DownloadChunk(id, 1, 10));
                Assert.Empty(cache.DownloadChunk(id, 5, 10));
                // A count of 2048 is refused even though the data is short.
                Assert.Throws<ArgumentOutOfRangeException>(() => cache.DownloadChunk(id, 0, 2048));
                // An id that contains a path step is refused rather than resolved against the
                // cache folder.
                Assert.Throws<ArgumentException>(() => cache.Exists("../x"));
                // The first byte read is 9, which proves the offset write; passing true leaves the
                // file gone afterwards, so Exists and Clean both return false.
                using (Stream s = cache.GetFileStream(id, true)) { Assert.Equal(9, s.ReadByte()); }
                Assert.False(cache.Exists(id));
                Assert.False(cache.Clean(id));
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
