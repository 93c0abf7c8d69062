using System;
using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Hosting;

namespace Nornenia.API
{
    // Nornenia.API.Extensions as UnifyWcf.DocTemplate_CreateOrGet calls it (MethodName() for the log lines,
    // Name() compared with SiteItem.ApplicationName). Internal to this project so that
    // 'Extensions.' stays unambiguous in projects that import Nornenia.API next to another Extensions.
    internal static partial class Extensions
    {
        /// <summary>Name of the calling member (for "method | class" log lines).</summary>
        public static string MethodName([CallerMemberName] string memberName = "")
        {
            return memberName;
        }

        /// <summary>
        /// Name of this application, as site items name the application that shows them: the
        /// appSetting "ApplicationName", else the IIS application (virtual path without slashes),
        /// else the entry assembly's name, else the app domain's name.
        /// </summary>
        public static string Name()
        {
            string name = ConfigurationManager.AppSettings["ApplicationName"];
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name.Trim();
            }
            if (HostingEnvironment.IsHosted)
            {
                name = (HostingEnvironment.ApplicationVirtualPath ?? string.Empty).Trim('/');
                if (name.Length > 0)
                {
                    return name;
                }
            }
            Assembly entry = Assembly.GetEntryAssembly();
            return entry != null ? entry.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
        }
    }
}
