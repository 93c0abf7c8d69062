/*
 * Tests how NameBuilder shortens names and handles extensions.
 */
using Nornenia.API;
using Xunit;

namespace Nornenia.API.Tests
{
    public class NameBuilderTests
    {
        [Fact]
        public void BuildNameCutsOnlyTheBaseAndKeepsTheSuffix()
        {
            var b = new NameBuilder();
            Assert.Equal("abc.txt", b.BuildName("abc", null, ".txt", 10));
            // With a limit of 8 and the four-character suffix ".txt", only 4 characters of the
            // base are kept: "abcd" plus ".txt" makes 8.
            Assert.Equal("abcd.txt", b.BuildName("abcdefghij", null, ".txt", 8));
            Assert.Null(b.BuildName(null, null, ".txt"));
        }

        [Fact]
        public void ExtensionRules()
        {
            var b = new NameBuilder();
            // With false, the extension is reported as empty even though the name has one.
            Assert.Equal("", b.GetExtension(false, "a.txt"));
            Assert.Null(b.GetExtension(true, null));
            Assert.Equal("a", b.GetFileNameWithoutExtension("a.txt", ".txt"));
            // An empty extension leaves the name unchanged.
            Assert.Equal("a.txt", b.GetFileNameWithoutExtension("a.txt", ""));
        }
    }
}
