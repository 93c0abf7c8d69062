/*
 * Checks how CmdArguments reads named command-line values. Names match regardless of case, and a
 * name's value is the argument after it. A missing or unparsable value throws ArgumentException,
 * and arguments never asked for are reported as left over.
 */
using System;
using inPoint.Fulltext.API;
using Xunit;

namespace Basics.Tests
{
    public class CmdArgumentsTests
    {
        [Fact]
        public void NamedValuesAreReadAndLeftoversReported()
        {
            // "host.exe" is not among the leftovers reported below.
            var args = new CmdArguments(new[] { "host.exe", "/Name", "conv", "/PORT", "8080", "/Http", "/Extra" }, true);

            Assert.Equal("conv", args.GetArgumentMustStr("/name"));
            Assert.Equal(8080, args.GetArgumentMustInt("/Port"));
            Assert.True(args.HasArgument("/http"));
            Assert.Equal("def", args.GetArgumentStr("/ConfigFile", "def"));
            // /Extra is the only argument never read; /Http counts as read through HasArgument.
            Assert.Equal("/Extra", args.GetUnused());
            bool helpShown = false;
            // With /Extra left over, PrintHelpIfNeeded runs the given callback and returns true.
            Assert.True(args.PrintHelpIfNeeded(() => helpShown = true));
            Assert.True(helpShown);
        }

        [Fact]
        public void MissingOrBadValuesAreRefused()
        {
            var args = new CmdArguments(new[] { "/Port", "eighty", "/Name" }, false);

            Assert.Throws<ArgumentException>(() => args.GetArgumentMustInt("/Port"));
            // A name given as the last argument has no value.
            Assert.Throws<ArgumentException>(() => args.GetArgumentMustStr("/Name"));
            // The int.Parse failure on "eighty" also surfaces as ArgumentException, not as
            // FormatException.
            Assert.Throws<ArgumentException>(() => args.GetArgumentConverted("/Port", 0, int.Parse));
            Assert.Equal("/Port", args.FirstArgument());
        }
    }
}
