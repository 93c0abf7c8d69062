/*
 * Checks that the bytes returned by NorneniaFileHandleServer.Create deserialize as a
 * NorneniaFileHandle with the same cache file name.
 */
using System.IO;
using System.Runtime.Serialization;
using Nornenia.WCF;
using Xunit;

namespace NorneniaWCFDocuments.Tests
{
    /// <summary>The handle data of a created document (CreateDocumentResponse.NorneniaFileHandleData) reads back as the client's handle.</summary>
    public class FileHandleDataTests
    {
        [Fact]
        public void DataIsTheClientHandleOfTheCacheFile()
        {
            byte[] data = NorneniaFileHandleServer.Create("abc.tmp").Data;
            using (var stream = new MemoryStream(data))
            {
                // ReadObject throws when the root element does not match NorneniaFileHandle's data
                // contract, so reaching the asserts already proves the contract matches.
                var handle = (NorneniaFileHandle)new DataContractSerializer(typeof(NorneniaFileHandle)).ReadObject(stream);
                Assert.IsType<NorneniaFileHandle>(handle);
                Assert.Equal("abc.tmp", handle.Id);
            }
        }
    }
}
