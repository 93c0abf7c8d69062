/*
 * Checks content comparison across value types, placeholder filling in log and stopwatch text, and
 * removal of characters that names may not contain.
 */
using System.Collections.Generic;
using inPoint.Utils;
using Xunit;

namespace Framework.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void IsEqualComparesContent()
        {
            // Values are compared by content, so a long 42 equals a decimal 42.0 and an int list
            // equals a long array element by element, while a string and a char array with the
            // same letters differ.
            Assert.True(42L.IsEqual(42.0m));
            Assert.True(((object)null).IsEqual(null));
            Assert.True(new List<object> { 1, "a" }.IsEqual(new object[] { 1L, "a" }));
            Assert.False("ab".IsEqual(new[] { 'a', 'b' }));
            Assert.True(new Dictionary<string, object> { { "k", 1 } }.IsEqual(new Dictionary<string, object> { { "k", 1m } }));
        }

        [Fact]
        public void LogMessageFillsPlaceholdersInOrder()
        {
            // Named placeholders are filled by position, {ItemUri} with "x" and {Id} with 5, and
            // each doubled brace becomes one, so "{{{{" ends as "{{". A placeholder with no
            // argument left for it stays as written.
            Assert.Equal("Could not load x for 5 {{", FluentLoggerExtensions.FormatMessage("Could not load {ItemUri} for {Id} {{{{", new object[] { "x", 5 }));
            Assert.Equal("missing {Arg}", FluentLoggerExtensions.FormatMessage("missing {Arg}", new object[0]));
        }

        [Fact]
        public void StopWatchTextFormatsOrAppends()
        {
            Assert.Equal("Run for job1", Nornenia.NorneniaStopWatch.FormatMessage("Run for {0}", new object[] { "job1" }));
            // Text without a format item gets the arguments appended, separated by ", ", with null
            // written as "null".
            Assert.Equal("Load 3, null", Nornenia.NorneniaStopWatch.FormatMessage("Load", new object[] { 3, null }));
        }

        [Fact]
        public void InvalidNameCharsAreRemoved()
        {
            Assert.Equal("Purged 2020 req", Nornenia.Utils.PathHelper.RemoveInvalidNameChars("Purged 2020: re<q>?"));
        }
    }
}
