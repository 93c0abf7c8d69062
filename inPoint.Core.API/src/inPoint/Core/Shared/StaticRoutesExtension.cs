/*
 * Adds static file serving to an ASP.NET Core pipeline. A base directory is read from the local
 * machine registry. When it is found, two fixed folders under it are mounted at "/dist" and at a
 * subpath of it, each only if it exists, otherwise a warning is logged. Then each configured route
 * is resolved to a directory, checked and mounted in list order. A missing configured directory
 * stops startup with an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using inPoint.Core.Config;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace inPoint.Core.Shared
{
    public static class StaticRoutesExtension
    {
        public static IApplicationBuilder UseStaticRoutes(this IApplicationBuilder app, List<StaticRouteConfig> staticRoutes, ILogger logger)
        {
            string webDist = null;
            string programDataWebDist = null;

            // A null or empty result leaves both paths null, so both fixed mounts below are
            // skipped with warnings.
            string programFilesDir = GetProgramFilesFullNameFromRegistry();
            if (!String.IsNullOrEmpty(programFilesDir))
            {
                webDist = Path.Combine(programFilesDir, "pamdist", "dist");
                programDataWebDist = Path.Combine(programFilesDir, "NorneniaWelcome", "dist");
            }

            if (!String.IsNullOrEmpty(webDist) && Directory.Exists(webDist))
            {
                logger.LogDebug("UseStaticRoutes.programDataWebDist", webDist);

                var options = new FileServerOptions()
                {
                    FileProvider = new PhysicalFileProvider(webDist),
                    RequestPath = "/dist",
                };
                // Files whose extension has no known content type are served only by this mount;
                // the other mounts keep the default and do not serve them.
                options.StaticFileOptions.ServeUnknownFileTypes = true;

                app.UseFileServer(options);
            }
            else
            {
                logger.LogWarning("UseStaticRoutes.programDataWebDist not found:" + webDist + ".Use AutoDetect", Array.Empty<object>());
            }

            // Registered after "/dist", so requests under "/dist/NorneniaWelcome" also pass through the
            // first file server; a file with the same relative name in "pamdist\dist\NorneniaWelcome"
            // would be served from there first.
            if (!String.IsNullOrEmpty(programDataWebDist) && Directory.Exists(programDataWebDist))
            {
                logger.LogDebug("UseStaticRoutes.programDataWebDist", programDataWebDist);

                var options = new FileServerOptions()
                {
                    FileProvider = new PhysicalFileProvider(programDataWebDist),
                    RequestPath = "/dist/NorneniaWelcome",
                };

                app.UseFileServer(options);
            }
            else
            {
                logger.LogWarning("UseStaticRoutes.programDataWebDist not found:" + programDataWebDist + ".Use AutoDetect", Array.Empty<object>());
            }

            // Routes are mounted after the fixed mounts and in list order, so an earlier mount
            // with an overlapping request path answers first. A null list throws here.
            foreach (StaticRouteConfig staticRoute in staticRoutes)
            {
                string directoryPath = staticRoute.LocalPath;
                // Paths containing the volume separator, e.g. "C:\site", are kept as given. Others
                // are made relative to the current directory: "web\site" with current directory
                // "D:\app" becomes "D:\app\web\site". A rooted "\site" comes back unchanged from
                // Path.Combine.
                if (!directoryPath.StartsWith(Path.VolumeSeparatorChar.ToString()))
                {
                    if (!directoryPath.Contains(Path.VolumeSeparatorChar))
                    {
                        directoryPath = Path.Combine(Directory.GetCurrentDirectory(), directoryPath);
                    }
                }

                // Stops startup with an ArgumentException instead of mounting a missing folder;
                // the message includes both the configured path and the resolved path.
                if (!Directory.Exists(directoryPath))
                {
                    throw new ArgumentException($"Файл конфигурации недопустим. Каталог с файлами ресурсов сайта {staticRoute.RequestPath} расположен не по пути ({staticRoute.LocalPath}), а по пути ({directoryPath}). Укажите корректный путь в конфигурационном файле."); ;
                }

                logger.LogInformation(string.Format("UseStaticRoutes.mapping {0} => /{1}, enableDirectoryBrowsing={2}",
                    staticRoute.RequestPath, directoryPath, staticRoute.enableDirectoryBrowsing), Array.Empty<object>());

                app.UseFileServer(new FileServerOptions()
                {
                    FileProvider = new PhysicalFileProvider(directoryPath),
                    RequestPath = staticRoute.RequestPath,
                    EnableDirectoryBrowsing = staticRoute.enableDirectoryBrowsing,
                });
            }

            return app;
        }

        /// <summary>
        /// Tries the native HKLM key first, then the 32-bit Wow6432Node view. Returns the "Dir"
        /// string value with a fixed subfolder appended, or null when neither key exists or the
        /// value is not a non-empty string.
        /// </summary>
        static string GetProgramFilesFullNameFromRegistry()
        {
            string result = null;
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PortalAccessManager", false);
            if (key == null)
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\PortalAccessManager", false);
            }
            if (key != null)
            {
                string strKey = key.GetValue("Dir") as string;
                if (!String.IsNullOrEmpty(strKey))
                {
                    // E.g. a Dir of "C:\X" gives "C:\X\Program Files\NorneniaWelcome".
                    result = Path.Combine(strKey, "Program Files\\NorneniaWelcome");
                }
            }
            return result;
        }
    }
}
