/*
 * Checks IsValid on the authentication provider configs. A default config passes, while an enabled
 * config with incomplete settings fails, either by returning false or by throwing.
 */
using System;
using inPoint.Web.Common.Config;
using Xunit;

namespace Basics.Tests
{
    public class ConfigValidationTests
    {
        [Fact]
        public void ProviderConfigsValidateOnlyWhenEnabled()
        {
            Assert.True(new AzureAuthenticationConfig().IsValid());
            Assert.False(new AzureAuthenticationConfig { Enabled = true, ClientId = "id", ClientSecret = "s" }.IsValid());
            // A secret of only whitespace counts as missing, and the exception's ParamName is
            // "ClientSecret".
            var missingSecret = Assert.Throws<ArgumentException>(() => new GoogleAuthenticationConfig { Enabled = true, ClientId = "id", ClientSecret = " " }.IsValid());
            Assert.Equal("ClientSecret", missingSecret.ParamName);
            // A null RedirectUrl throws, but an empty one only makes IsValid return false.
            Assert.Throws<ArgumentNullException>(() => new IPWebdavAuthenticationConfig().IsValid());
            Assert.False(new IPWebdavAuthenticationConfig { RedirectUrl = "" }.IsValid());
        }
    }
}
