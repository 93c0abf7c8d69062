/*
 * Tests that a login name is split into domain and user at the first backslash, and that
 * authentication refuses an empty user name.
 */
using System;
using workplace.server.usermodule;
using Xunit;

namespace UserModule.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Only the first backslash splits. A name without one, such as a UPN, gives an empty
        /// domain and keeps the whole name as the user.
        /// </summary>
        [Theory]
        [InlineData(@"CORP\alice", "CORP", "alice")]
        [InlineData(@"CORP\a\b", "CORP", @"a\b")]
        [InlineData("alice@corp", "", "alice@corp")]
        public void TheDomainIsThePartBeforeTheFirstBackslash(string fullName, string domain, string user)
        {
            workplace.server.usermodule.UserModule.GetUserNameWithoutDomain(fullName, out string d, out string u);
            Assert.Equal(domain, d);
            Assert.Equal(user, u);
        }

        [Fact]
        public void AnEmptyUserNameIsRejectedBeforeAnyDirectoryCall()
        {
            var ad = new ActiveDirectory(new Manager());
            Assert.Throws<ArgumentException>(() => ad.authenticate("", "secret", "CORP"));
        }
    }
}
