/*
 * Switches the host to HTTP.sys only when the builder has no "IISPATH" setting; otherwise the
 * builder is returned unchanged.
 */
using inPoint.Core.Config;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.HttpSys;

namespace inPoint.Core.Shared
{
    public static class UseHttpSysOrIISIntegrationExtension
    {
        public static IWebHostBuilder UseHttpSysOrIISIntegration(this IWebHostBuilder builder)
        {
            if (builder.GetSetting("IISPATH") == null)
            {
                builder = builder.UseHttpSys(options =>
                {
                    // Offers Windows authentication through NTLM or Negotiate while still
                    // admitting anonymous requests. A null body size removes the request size
                    // limit.
                    options.Authentication.Schemes = AuthenticationSchemes.NTLM | AuthenticationSchemes.Negotiate;
                    options.Authentication.AllowAnonymous = true;
                    options.MaxConnections = 100;
                    options.MaxRequestBodySize = null;
                    options.EnableResponseCaching = false;
                });
            }
            return builder;
        }
    }
}
