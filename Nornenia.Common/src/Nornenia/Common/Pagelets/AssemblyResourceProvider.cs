/*
 * Serves files under the application-relative ~/AR/ prefix from manifest resources of assemblies
 * in the bin directory. AssemblyResourceProvider recognises such paths, reports them as existing
 * and hands them out as AssemblyResourceFile objects with no cache dependency. Every other path
 * goes to the base provider. The file object reads the assembly and resource names out of the path
 * only when Open is called.
 */
namespace Nornenia.Common.Pagelets
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Reflection;
    using System.Web;
    using System.Web.Caching;
    using System.Web.Hosting;

    internal class AssemblyResourceFile : VirtualFile
    {
        private string virtualPath;

        public AssemblyResourceFile(string virtualPath)
            : base(virtualPath)
        {
            // Keeping the app-relative form lets Open split by fixed positions whether the caller
            // passed "~/AR/..." or a rooted "/app/AR/..." path.
            this.virtualPath = VirtualPathUtility.ToAppRelative(virtualPath);
        }

        public override Stream Open()
        {
            // For "~/AR/Lib.dll/Res.ascx" the parts are "~", "AR", "Lib.dll" and "Res.ascx". Fewer
            // than four segments makes the indexing throw, and only the fourth segment is used as
            // the resource name.
            string[] parts = this.virtualPath.Split(new[] { '/' });
            string assemblyName = parts[2];
            string resourceName = parts[3];
            string binDirectory = Path.GetFullPath(HttpRuntime.BinDirectory);
            // The trailing separator makes the prefix test below match only paths inside the
            // directory, not a sibling such as "bin2".
            if (!binDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                binDirectory += Path.DirectorySeparatorChar;
            }

            assemblyName = Path.GetFullPath(Path.Combine(binDirectory, assemblyName));
            // GetFullPath collapses ".." segments, so a name that resolves outside bin makes Open
            // return null instead of loading it.
            if (!assemblyName.StartsWith(binDirectory, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var asm = Assembly.LoadFile(assemblyName);
            if (asm != null)
            {
                return asm.GetManifestResourceStream(resourceName);
            }

            return null;
        }
    }

    public class AssemblyResourceProvider : VirtualPathProvider
    {
        #region Private Methods

        private bool IsAssemblyResourcePath(string virtualPath)
        {
            string appRelativePath = VirtualPathUtility.ToAppRelative(virtualPath);
            return appRelativePath.StartsWith("~/AR/", StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Any path under the prefix counts as existing without the assembly or resource being
        /// checked; a missing one only shows when Open runs.
        /// </summary>
        public override bool FileExists(string virtualPath)
        {
            if (this.IsAssemblyResourcePath(virtualPath))
            {
                return true;
            }

            return base.FileExists(virtualPath);
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            if (this.IsAssemblyResourcePath(virtualPath))
            {
                return new AssemblyResourceFile(virtualPath);
            }

            return base.GetFile(virtualPath);
        }

        /// <summary>
        /// No dependency is created for resource paths; other paths keep the base provider's
        /// dependency.
        /// </summary>
        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            if (this.IsAssemblyResourcePath(virtualPath))
            {
                return null;
            }

            return base.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
        }

        #endregion
    }
}
