/*
 * Checks that asking the settings controller for the Web service URL returns the WebUrl
 * configuration value, which is taken from an in-memory collection.
 */
using System.Collections.Generic;
using inPoint.Core.API.Settings;
using inPoint.Web.Common.Config;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CoreApi.Tests
{
    public class SettingsControllerTests
    {
        [Fact]
        public void WebAddressComesFromTheWebUrlSetting()
        {
            IConfiguration config = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { { "WebUrl", "http://web.example/inpoint/" } })
                .Build();
            var controller = new SettingsController(NullLogger<SettingsController>.Instance, config);

            // The action's Result must be an OkObjectResult whose value is the setting exactly as
            // configured, trailing slash included.
            var answer = Assert.IsType<OkObjectResult>(controller.GetServiceUrl(UrlsConfig.Service.Web).Result);
            Assert.Equal("http://web.example/inpoint/", answer.Value);
        }
    }
}
