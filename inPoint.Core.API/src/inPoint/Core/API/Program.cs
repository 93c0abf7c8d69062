/*
 * Starts the API either as a Windows service or as a console host, and also handles one-shot
 * command-line jobs: printing usage, installing or uninstalling the service, and writing a Swagger
 * document to a file. Main reads a "parentId=" argument into the API_PARENT_ID environment
 * variable, and CreateWebHostBuilder later uses it to choose an extra JSON settings file.
 * Console-only switches are checked first and end the process through Environment.Exit. Otherwise
 * control falls through to building the web host. GetSwaggerDocument builds a separate host in
 * "Build" application mode only to resolve the Swagger provider and serialize its document.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.Extensions.Configuration;
using Microsoft.OpenApi.Writers;
using inPoint.Core.API;
using inPoint.Core.Properties;
using inPoint.Core.Shared;
using inPoint.Web.Common.Config.Registry;
using Serilog;
using Serilog.Sinks.SystemConsole.Themes;
using System.Diagnostics;
using System.ServiceProcess;
using System.Collections;
using System.Collections.Generic;
using Serilog.Context;
using System.Data;
using Microsoft.Extensions.Configuration.Memory;
using log4net;
using log4net.Config;
using log4net.Repository;

namespace inPoint.Core.API
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Service mode needs all three conditions: no debugger attached, no "--console"
            // switch, and a non-interactive session.
            bool isService = !(Debugger.IsAttached || args.Contains("--console")) && !Environment.UserInteractive;

            // Only the last "parentId=" argument counts, and the prefix is matched
            // case-insensitively; for "parentId=42" the variable becomes "42" and every argument
            // equal to that text is dropped from args.
            string parentId = args.LastOrDefault(s => s.StartsWith("parentId=", StringComparison.InvariantCultureIgnoreCase));
            if (parentId != null)
            {
                Environment.SetEnvironmentVariable("API_PARENT_ID", parentId.Substring("parentId=".Length));
                args = args.Where(x => x != parentId).ToArray();
            }

            if (!isService)
            {
                Console.Title = "Api.Core";
                Console.WriteLine("AppDomain: " + GetShortAssemblyName(typeof(Program).AssemblyQualifiedName));

                // "-error" is tried before "-er"; either one prints the switch list and exits with
                // code 1 before any other switch is looked at.
                string errorArg = args.FirstOrDefault(x => x == "-error");
                if (errorArg == null) errorArg = args.FirstOrDefault(x => x == "-er");
                string installArg = args.FirstOrDefault(x => x == "-i");
                string uninstallaArg = args.FirstOrDefault(x => x == "-u");
                // For "--s-file=v1 out.json", startupArgFile is "--s-file=v1" and GetArg returns
                // "out.json", the argument that follows it.
                string startupArgFile = args.FirstOrDefault(x => x.StartsWith("--s-file="));
                string startupErrorFile = GetArg(args, startupArgFile);

                if (errorArg != null)
                {
                    Console.WriteLine();
                    Console.WriteLine("    inPoint.Core.API.Service.exe -er       - Disable crush dump");
                    Console.WriteLine("    inPoint.Core.API.Service.exe -i        - Install Windows service and exit");
                    Console.WriteLine("    inPoint.Core.API.Service.exe -u        - Uninstall Windows service and exit");
                    Console.WriteLine("    inPoint.Core.API.Service.exe --console - Start console app");
                    Console.WriteLine("    inPoint.Core.API.Service.exe --s-file=<name> <path> - Save swagger document and exit");

                    Environment.Exit(1);
                }


                Console.WriteLine("Using crush dump");
                string varPath = Environment.GetEnvironmentVariable("API_PARENT_ID");
                if (string.IsNullOrEmpty(varPath))
                    Console.WriteLine("Env API_PARENT_ID is not set");
                else
                    Console.WriteLine("Env API_PARENT_ID is: " + varPath);


                // Only one job runs, with precedence -i, then -u, then --s-file; each ends the
                // process instead of returning to Main.
                if (installArg != null)
                {
                    ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });

                    Environment.Exit(0);
                }
                else if (uninstallaArg != null)
                {
                    ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });

                    Environment.Exit(0);
                }
                else if (startupArgFile != null)
                {
                    string arg = "--";
                    int eq = startupArgFile.IndexOf('=');
                    // The prefix "--s-file=" always contains '=', so arg becomes the text after
                    // it, which is the Swagger document name ("v1" in the example).
                    if (eq > 0) arg = startupArgFile.Substring(eq + 1);
                    Console.WriteLine("Create configuration file: " + arg + ".");


                    // This path is used only in the console and log messages; the document is
                    // written to the output argument instead.
                    string path = @"configs\" + arg + ".json";
                    string configText = string.Empty;
                    try
                    {
                        configText = GetSwaggerDocument(arg);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error on create configuration file: " + path);
                        Console.WriteLine(ex.Message);
                        Serilog.Log.Error(ex, "Error on create configuration file: " + path);
                        Environment.Exit(1);
                    }
                    // An exception and an empty serialized document both end with exit code 1, so
                    // no empty file is ever written.
                    if (string.IsNullOrEmpty(configText))
                    {
                        Console.WriteLine("Error on create configuration file: " + path);
                        Environment.Exit(1);
                    }

                    // A missing next argument, or one that looks like another "--" switch, counts
                    // as no output file.
                    if (startupErrorFile == null || startupErrorFile.StartsWith("--"))
                    {
                        Console.WriteLine("Error on save configuration file: " + path);
                        Serilog.Log.Error("Error on save configuration file: " + path + " - output file is not set");
                        Environment.Exit(1);
                    }

                    Console.WriteLine("Save config file to: " + startupErrorFile + ".");
                    try
                    {
                        // An existing output file is removed first, and a failed delete stops the
                        // job with exit code 1 before anything is written.
                        if (File.Exists(startupErrorFile))
                            File.Delete(startupErrorFile);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error on delete file: " + startupErrorFile + ".");
                        Console.WriteLine(e.Message);
                        Serilog.Log.Error(e, "Error on delete file: " + startupErrorFile + ".");
                        Environment.Exit(1);
                    }
                    try
                    {
                        File.WriteAllText(startupErrorFile, configText);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error on save file: " + startupErrorFile + ".");
                        Console.WriteLine(e.Message);
                        Serilog.Log.Error(e, "Error on save file: " + startupErrorFile + ".");
                        Environment.Exit(1);
                    }

                    Console.WriteLine("Configuration file: " + path + " to: " + startupErrorFile + " - created");
                    Environment.Exit(0);
                }
            }

            inPoint.Web.Common.Utils.Config.ConfigSecurityProtocols.Setup();

            try
            {
                // "--console" is stripped so the switch is not passed on to the host's
                // command-line configuration.
                var host = CreateWebHostBuilder(args.Where(x => x != "--console").ToArray());
                // When an "applicationName" setting other than the startup assembly's name is
                // present, the host runs in the foreground even in service mode.
                string applicationName = host.GetSetting("applicationName");
                bool runAsApplication = applicationName != null && applicationName != typeof(Startup).Assembly.GetName().Name;

                if (isService && !runAsApplication)
                {
                    // In service mode the content root becomes the executable's folder, so content
                    // files are resolved next to the program rather than from the process's
                    // working directory.
                    string pathToExe = Process.GetCurrentProcess().MainModule.FileName;
                    string pathToContentRoot = Path.GetDirectoryName(pathToExe);
                    host.UseContentRoot(pathToContentRoot);
                }

                // Run and RunAsService block until the host shuts down, and only then is 0
                // returned; any exception from building or running the host is logged as fatal and
                // returns 1.
                var webHost = host.Build();
                if (isService && !runAsApplication)
                    webHost.RunAsService();
                else
                    webHost.Run();
                return 0;
            }
            catch (Exception ex)
            {
                Serilog.Log.Fatal(ex, "Host terminated unexpectedly");
                return 1;
            }
            finally
            {
                // Flushes buffered Serilog events on every return path from the try block.
                Serilog.Log.CloseAndFlush();
            }
        }

        private static string GetArg(string[] args, string startupArgFile)
        {
            // Returns the argument right after startupArgFile, or null when that argument is
            // absent or is the last one.
            int ind = Array.IndexOf(args, startupArgFile);
            if (ind < 0) return null;

            int nextInd = ind + 1;
            if (nextInd  < args.Length) return args[nextInd];
            return null;
        }

        /// <summary>
        /// Get swagger JSON document
        /// </summary>
        /// <param name="sectionName">Swagger document name</param>
        private static string GetSwaggerDocument(string sectionName = "v1")
        {
            // ApplicationMode=Build is supplied as host configuration so that Startup receives it
            // while this throwaway host is being built.
            var env = new Microsoft.Extensions.Configuration.ConfigurationBuilder()
                .AddInMemoryCollection(new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("ApplicationMode", "Build") })
                .Build();

            var webHostBuilder = WebHost.CreateDefaultBuilder(Array.Empty<string>())
                .ConfigureAppConfiguration((hostingContext, config) => {
                    // The configuration root built here is never stored or returned.
                    IConfigurationRoot config2 = config
                    .AddInMemoryCollection(new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("ApplicationMode", "Build") })
                    .Build();
                })
                .UseConfiguration(env)
                .UseStartup<Startup>();

            // The host is built but never started; it serves only as a service container from
            // which the Swagger provider is resolved.
            var builtHost = webHostBuilder.Build();
            var swaggerProvider = (Swashbuckle.AspNetCore.Swagger.ISwaggerProvider)builtHost
                .Services.GetService(typeof(Swashbuckle.AspNetCore.Swagger.ISwaggerProvider));


            // The document is generated for host "localhost" with base path "/api" and serialized
            // as OpenAPI v3 JSON into an in-memory string.
            var doc = swaggerProvider.GetSwagger(sectionName, "localhost", "/api");
            var sw = new StringWriter();
            var writer = new OpenApiJsonWriter(sw);
            doc.SerializeAsV3(writer);
            return sw.ToString();
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args)
        {
            // Later sources override earlier ones: 32-bit registry key, then appsettings.json,
            // then "RTMP_PIPE<API_PARENT_ID>.json", then environment variables, then command-line
            // arguments. Both JSON files are optional and are not reloaded on change.
            IConfigurationRoot loggerSettings = new Microsoft.Extensions.Configuration.ConfigurationBuilder()
                .AddRegistry32Bit(@"SOFTWARE\inPoint\Api.Core", "Api.Core") //local reg
                .AddJsonFile($"appsettings.json", true, false) //local cfg-line
                .AddJsonFile("RTMP_PIPE" + Environment.GetEnvironmentVariable("API_PARENT_ID") + ".json", true, false)
                .AddEnvironmentVariables() //env-line
                .AddCommandLine(args)
                .Build(); //global cfg-line

            // CaptureStartupErrors(true) keeps startup exceptions inside the host pipeline rather
            // than letting them surface directly from Build.
            return WebHost.CreateDefaultBuilder(args)
                .CaptureStartupErrors(true)
                .UseConfiguration(loggerSettings)
                .UseSerilog(
                (hostingContext, loggerConfiguration) =>
                    {
                        // log4net is configured from "log4net.config" in the entry assembly's
                        // repository each time this callback runs, alongside Serilog.
                        var logRepository = log4net.LogManager.GetRepository(Assembly.GetEntryAssembly());
                        var fileInfo = new FileInfo("log4net.config");
                        ICollection appenders = XmlConfigurator.Configure(logRepository, fileInfo);
                        // Serilog settings come from the host configuration assembled above, and
                        // the console template prints the ProcessName and ThreadId properties
                        // pushed below.
                        loggerConfiguration
                            .ReadFrom.Configuration(hostingContext.Configuration)
                            .Enrich.FromLogContext()
                            .WriteTo.Console(
                                outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {ProcessName} {ThreadId} {Message:lj}{NewLine}{Exception}",
                                theme: ConsoleTheme.None);

                        var logProperty1 = LogContext.PushProperty("ProcessName", "Api.Core");
                        // ThreadId is not a thread number: it holds the first seven characters of
                        // a new GUID. The pushed properties are never disposed, so they stay on
                        // the log context.
                        var logProperty2 = LogContext.PushProperty("ThreadId", Guid.NewGuid().ToString().Substring(0, 7));
                    })
                .UseHttpSysOrIISIntegration()
                .UseStartup<Startup>();
        }

        private static string GetShortAssemblyName(string givenName)
        {
            // Takes the text that begins eight characters after the first "Name=" match and ends
            // before the next comma.
            string shortName = givenName.Substring(givenName.IndexOf("Name=") + 8);
            return shortName.Substring(0, shortName.IndexOf(','));
        }
    }
}
