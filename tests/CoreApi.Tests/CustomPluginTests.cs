/*
 * Copies the built plug-in assemblies into a fresh temporary folder, writes their settings file
 * beside them and points PluginsConfig:Path at that folder, so the plug-in manager from the
 * service registration loads only from there. Each call goes through a new CustomController whose
 * DefaultHttpContext carries the query string. The test covers both enabled plug-ins: secureParams
 * builds a URL with encrypted parameters, which is checked by decrypting it with the right key and
 * with another key, and query runs a configured scalar query. Dispose removes the temporary
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using inPoint.Core;
using inPoint.Core.API.Custom;
using inPoint.Core.Plugins;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Web.Secure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using wpcommon;
using Xunit;

namespace CoreApi.Tests
{
    /// <summary>
    /// The custom plug-ins (inPoint.Core.Plugins) as the program runs them: PluginManager (registered by
    /// RegisterLocalServices from "PluginsConfig") loads them from a folder, CustomController reads the
    /// settings file beside the plug-in assembly ("&lt;dll&gt;.json") and executes them.
    /// </summary>
    public class CustomPluginTests : IDisposable
    {
        /// <summary>
        /// Each top-level section is keyed by a plug-in; the query text holds {schema} and {name}
        /// placeholders, and name is declared as a String parameter.
        /// </summary>
        private const string Settings = @"{
  ""secureParamsPlugin"": { ""Secret"": ""s3cret"" },
  ""QueryPlugin"": { ""Version"": ""1"", ""Queries"": { ""fullName"": { ""QueryType"": ""Scalar"", ""ArchiveName"": ""SYSTEM"",
    ""QueryText"": ""SELECT full_name FROM {schema}norneniauser WHERE lower(user_name) = lower({name})"", ""QueryParams"": { ""name"": ""String"" } } } }
}";

        /// <summary>
        /// xUnit creates a new instance for each test, so each run gets its own folder, and Dispose
        /// removes only that one.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "coreapi-plugins-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public async Task PluginsLoadFromTheFolderAndRunThroughTheCustomController()
        {
            Directory.CreateDirectory(_dir);
            foreach (string dll in Directory.GetFiles(Path.Combine(ServiceProgram.Folder, "plugins"), "*.dll"))
                File.Copy(dll, Path.Combine(_dir, Path.GetFileName(dll)));
            File.WriteAllText(Path.Combine(_dir, "inPoint.Core.Plugins.dll.json"), Settings);
            IConfiguration config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { { "PluginsConfig:Path", _dir } }).Build();
            IPluginManager manager = new ServiceCollection().RegisterLocalServices(config).BuildServiceProvider().GetRequiredService<IPluginManager>();
            // Only enabled plug-ins are kept, and their names are sorted so that the comparison
            // does not depend on load order.
            Assert.Equal(new[] { "query", "secureParams" }, manager.CustomPlugins.Where(p => p.Enabled).Select(p => p.Metadata.Name).OrderBy(n => n).ToArray());

            // secureParams "make": the parameters encrypted with the Secret; other query values are appended.
            var made = (ObjectResult)await Execute(manager, config, "secureParams", "?cmd=make&base=http://h/&view=v&secure-user=anna&uri=doc1&x=1", null);
            // The result value is an absolute URL string, and its query part is parsed to reach
            // the encrypted values.
            Dictionary<string, Microsoft.Extensions.Primitives.StringValues> url = QueryHelpers.ParseQuery(new Uri((string)made.Value).Query);
            Assert.Equal("1", url["x"]);
            // Constructing Crypto with a key is relied on here to set the key that the static
            // Decrypt uses; the instance itself is discarded.
            new Crypto("s3cret");
            // "sp" holds the SecureParams as encrypted JSON, and "du" holds the encrypted uri
            // value.
            Assert.Equal("anna", JsonConvert.DeserializeObject<SecureParams>(Crypto.Decrypt(url["sp"])).User);
            Assert.Equal("doc1", Crypto.Decrypt(url["du"]));
            new Crypto("another secret");
            string wrong = null;
            // With the wrong key, decryption may throw or may yield other text; either outcome
            // passes, as long as it is not the original value.
            try { wrong = Crypto.Decrypt(url["du"]); } catch (CryptographicException) { }
            Assert.NotEqual("doc1", wrong);
            // An unknown command gives no content; an unknown plug-in 404.
            Assert.Equal(204, ((StatusCodeResult)await Execute(manager, config, "secureParams", "?cmd=open", null)).StatusCode);
            Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => Execute(manager, config, "nothing", "?id=1", null))).StatusCode);

            // query: the configured query on the archive that the program's settings file names (local PostgreSQL).
            ConfigurationFileManagerOptions.ConfigFile = Path.Combine(ServiceProgram.Folder, "inPoint.Core.config");
            // The C# literal holds two backslashes, which the JSON reader turns into the single
            // backslash of the user name.
            var row = (ObjectResult)await Execute(manager, config, "query", "?id=fullName", "{\"name\":\"LOCAL\\\\apiadmin\"}");
            Assert.Equal("API administrator", row.Value);
            // Without a body the query's name parameter has no value, and the plug-in call fails
            // with 500.
            Assert.Equal(500, (await Assert.ThrowsAsync<ApiException>(() => Execute(manager, config, "query", "?id=fullName", null))).StatusCode);
        }

        /// <summary>
        /// Builds a fresh HTTP context and controller for each call, so no query string or state
        /// carries over between calls; the body object is handed to the plug-in.
        /// </summary>
        private static Task<IActionResult> Execute(IPluginManager manager, IConfiguration config, string plugin, string query, object body)
        {
            var http = new DefaultHttpContext();
            http.Request.QueryString = new QueryString(query);
            var controller = new CustomController(NullLogger<CustomController>.Instance, manager, config, null) { ControllerContext = new ControllerContext { HttpContext = http } };
            return controller.ExecutePluginParam(plugin, CancellationToken.None, null, body);
        }

        /// <summary>
        /// Removes the folder recursively; it runs even when the test fails.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }
    }
}
