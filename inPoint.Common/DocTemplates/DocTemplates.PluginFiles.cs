using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using log4net;
using Nornenia.Unify.Common;

namespace inPoint.Common.DocTemplates
{
    // The old-style (plug-in file) template helpers that DocTemplates.Service calls as
    // DocTemplates.Load / GetDocumentToUse / GetCorePluginInstance / CopyDocumentToVariables /
    // FindPluginFolders.
    //
    // Plug-in folders follow the layout of UnifyWcf.GetPluginInfos: the shared
    // folder <app>/DataRoot/DEFAULT/Plugins, then in the version folder (<app>/DataRoot_<version>,
    // most specific existing prefix, else <app>/DataRoot) its DEFAULT folder and the tenant's
    // DataRoot_<tenantId> folder. The order is from general to specific: a later folder wins.
    public static partial class DocTemplates
    {
        /// <summary>Name of the old-style template list in a plug-in folder.</summary>
        public const string TemplatesFileName = "DocTemplates.xml";

        private static readonly ILog log = LogManager.GetLogger(typeof(DocTemplates));

        /// <summary>
        /// Fetches the document an old-style template names in DocumentToUse (item uri, tenant id).
        /// Set by the service that can read documents (UnifyWcf); null means none is available.
        /// </summary>
        public static Func<string, int, Task<HierarchyDocument>> DocumentResolver { get; set; }

        /// <summary>
        /// The plug-in folders for a client plug-in version and tenant that exist, from general to
        /// specific (a file in a later folder overrides the same relative path in an earlier one).
        /// </summary>
        public static IEnumerable<string> FindPluginFolders(string pluginVersion, int tenantId)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string versionDir = GetVersionDirectory(baseDir, pluginVersion);
            var candidates = new[]
            {
                Path.Combine(baseDir, "DataRoot", "DEFAULT", "Plugins"),
                Path.Combine(versionDir, "DEFAULT"),
                Path.Combine(versionDir, "DataRoot_" + tenantId.ToString(CultureInfo.InvariantCulture)),
            };
            return candidates.Distinct(StringComparer.OrdinalIgnoreCase).Where(Directory.Exists).ToList();
        }

        /// <summary>
        /// The old-style templates of the plug-in folders: every <see cref="TemplatesFileName"/>
        /// found is read, a template of a later (more specific) folder replaces one of the same name
        /// (ignoring case). Null when no folder holds a template file.
        /// </summary>
        [Obsolete("Only used by old style templates")]
        public static TemplateCollection Load(string pluginVersion, int tenantId)
        {
            var byName = new Dictionary<string, Template>(StringComparer.OrdinalIgnoreCase);
            var order = new List<string>();
            bool found = false;
            var serializer = new XmlSerializer(typeof(TemplateCollection));
            foreach (string folder in FindPluginFolders(pluginVersion, tenantId))
            {
                string file = Path.Combine(folder, TemplatesFileName);
                if (!File.Exists(file))
                {
                    continue;
                }
                found = true;
                TemplateCollection list;
                using (var stream = File.OpenRead(file))
                {
                    list = (TemplateCollection)serializer.Deserialize(stream);
                }
                foreach (Template t in list?.Template ?? new Template[0])
                {
                    if (t == null)
                    {
                        continue;
                    }
                    string key = t.name ?? string.Empty;
                    if (!byName.ContainsKey(key))
                    {
                        order.Add(key);
                    }
                    byName[key] = t;
                }
                log.Debug("old style templates read from " + file);
            }
            if (!found)
            {
                return null;
            }
            return new TemplateCollection { Template = order.Select(k => byName[k]).ToArray() };
        }

        /// <summary>
        /// The document named by a template's DocumentToUse; null when the template names none.
        /// Fails when a document is named but no <see cref="DocumentResolver"/> is set.
        /// </summary>
        public static Task<HierarchyDocument> GetDocumentToUse(string documentToUse, int tenantId)
        {
            if (string.IsNullOrWhiteSpace(documentToUse))
            {
                return Task.FromResult<HierarchyDocument>(null);
            }
            var resolver = DocumentResolver;
            if (resolver == null)
            {
                throw new InvalidOperationException("no document resolver is set to fetch the template document " + documentToUse);
            }
            return resolver(documentToUse.Trim(), tenantId);
        }

        /// <summary>The script evaluator of the plug-in version and tenant (old-style target names).</summary>
        public static InPoint.CorePlugin.Script GetCorePluginInstance(string pluginVersion, int tenantId)
        {
            return new InPoint.CorePlugin.Script(pluginVersion, tenantId);
        }

        /// <summary>
        /// Adds every field of the document that has a value as a variable named like the
        /// <see cref="DocumentField"/> (invariant text). Variables already set (e.g. "target") stay.
        /// </summary>
        public static void CopyDocumentToVariables(HierarchyDocument document, Dictionary<string, string> variables)
        {
            if (document == null || variables == null)
            {
                return;
            }
            foreach (string name in Enum.GetNames(typeof(DocumentField)))
            {
                if (variables.ContainsKey(name))
                {
                    continue;
                }
                object value;
                try
                {
                    value = document[(DocumentField)Enum.Parse(typeof(DocumentField), name)];
                }
                catch (Exception ex)
                {
                    log.Debug("field " + name + " not readable: " + ex.Message);
                    continue;
                }
                if (value != null)
                {
                    variables[name] = value is DateTime dt
                        ? dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                        : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
        }

        // The folder of a plug-in version: DataRoot_<v> for the longest existing prefix of a dotted
        // version without wildcard, else DataRoot (as UnifyWcf.GetPluginDirectory).
        private static string GetVersionDirectory(string baseDir, string pluginVersion)
        {
            string parent = Path.Combine(baseDir, "DataRoot");
            if (!string.IsNullOrEmpty(pluginVersion) && pluginVersion.Contains('.') && !pluginVersion.Contains("*") && pluginVersion.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) < 0)
            {
                string[] parts = pluginVersion.Split('.');
                for (int i = parts.Length; i > 0; i--)
                {
                    string path = parent + "_" + string.Join(".", parts.Take(i));
                    if (Directory.Exists(path))
                    {
                        return path;
                    }
                }
            }
            return parent;
        }
    }
}
