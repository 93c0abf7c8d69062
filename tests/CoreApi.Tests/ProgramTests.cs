/*
 * Runs the service executable as a separate process through ServiceProgram.Run and checks its
 * console options. The -error option prints the usage lines and exits with 1. --s-file=All writes
 * the Swagger document to the path that follows it, and leaving the path out makes the program
 * exit with 1.
 */
using System.IO;
using Xunit;

namespace CoreApi.Tests
{
    /// <summary>The console options of inPoint.Core.API.Service.exe, run under mono as a process.</summary>
    public class ProgramTests
    {
        [Fact]
        public void ErrorOptionListsTheOptionsAndExitsWithOne()
        {
            Assert.Equal(1, ServiceProgram.Run("--console -error", out string output));
            // The spaces around each option make it match a whole usage entry, not part of a
            // longer option.
            foreach (string option in new[] { " -i ", " -u ", " --console ", " --s-file=<name> <path> " })
                Assert.Contains("inPoint.Core.API.Service.exe" + option, output);
        }

        [Fact]
        public void SwaggerExportWritesTheDocumentAndNeedsAnOutputPath()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The path is quoted so that a temporary path containing spaces stays a single
                // argument.
                Assert.Equal(0, ServiceProgram.Run("--console --s-file=All \"" + file + "\"", out string output));
                string doc = File.ReadAllText(file);
                foreach (string path in new[] { "/v{version}/folders", "/v{version}/search", "/admin/v{version}/users", "/v{version}/custom/{pluginName}" })
                    Assert.Contains("\"" + path + "\"", doc);
                Assert.Contains("\"ApiKey\"", doc);
            }
            finally
            {
                // The temporary file is deleted even if the export or its checks fail.
                File.Delete(file);
            }

            // Without the path after --s-file the document is made but not saved.
            Assert.Equal(1, ServiceProgram.Run("--console --s-file=All", out string error));
            // The error text is read from the combined standard output and standard error that Run
            // returns.
            Assert.Contains("Error on save configuration file", error);
        }
    }
}
