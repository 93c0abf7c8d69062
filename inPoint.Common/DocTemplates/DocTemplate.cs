using System;
using System.Runtime.Serialization;
using log4net;

namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// A document template: a document (or file) from which new documents are created, with its
    /// placeholders. New-style templates are stored in the hierarchy database and have a numeric id;
    /// old-style templates come from the plug-in template files and have the id "old_" + name.
    /// </summary>
    [DataContract]
    public partial class DocTemplate
    {
        /// <summary>Prefix of the ids of old-style (plug-in file) templates.</summary>
        public const string OldIdPrefix = "old_";

        /// <summary>Prefix of a template path that names an archived item.</summary>
        public const string ItemUriPrefix = "nornenia-item://";

        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Icon { get; set; }
        [DataMember] public bool IsDefault { get; set; }
        /// <summary>Where the template content is: an item URI (new style) or a file path (old style).</summary>
        [DataMember] public string TemplatePath { get; set; }
        /// <summary>Name given to the created document.</summary>
        [DataMember] public string DocumentName { get; set; }
        [DataMember] public PlaceHolder[] PlaceHolders { get; set; }
        /// <summary>Expression that computes the name of the target document (old-style templates).</summary>
        [DataMember] public string TargetDocumentName { get; set; }
        /// <summary>Item URI of a document whose values are offered to the template (old-style templates).</summary>
        [DataMember] public string DocumentToUse { get; set; }

        /// <summary>File path of the template content (the template path).</summary>
        public string Path
        {
            get { return TemplatePath; }
        }

        /// <summary>New-style templates (numeric id) are processed as Scriban templates.</summary>
        public bool IsScribanTemplate
        {
            get { return IsNewId(Id); }
        }

        /// <summary>Old-style templates (id "old_..."), processed by replacing placeholders in the file.</summary>
        public bool IsOldTemplate
        {
            get { return IsOldId(Id); }
        }

        /// <summary>True for the id of a template stored in the database: a whole number.</summary>
        public static bool IsNewId(string id)
        {
            long value;
            return !string.IsNullOrEmpty(id) && long.TryParse(id, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        /// <summary>True for the id of an old-style template: "old_" followed by the name.</summary>
        public static bool IsOldId(string id)
        {
            return !string.IsNullOrEmpty(id) && id.Length > OldIdPrefix.Length && id.StartsWith(OldIdPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// What the template path names: a <see cref="TemplatePathItemUri"/> for an item URI, a
        /// <see cref="TemplatePathFile"/> for anything else, null when there is no path.
        /// A path that starts like an item URI but holds nothing after the prefix is invalid: it is
        /// logged and gives null, or throws an <see cref="ArgumentException"/> when
        /// <paramref name="throwOnError"/> is set.
        /// </summary>
        public ITemplatePathInfo GetTemplatePathInfo(ILog log, bool throwOnError)
        {
            string path = TemplatePath == null ? null : TemplatePath.Trim();
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (path.StartsWith(ItemUriPrefix, StringComparison.OrdinalIgnoreCase))
            {
                if (path.Length == ItemUriPrefix.Length)
                {
                    string message = "Template " + Id + " has an empty item URI as template path";
                    if (throwOnError)
                    {
                        throw new ArgumentException(message);
                    }
                    if (log != null)
                    {
                        log.Warn(message);
                    }
                    return null;
                }
                return new TemplatePathItemUri(path);
            }
            return new TemplatePathFile(path);
        }

        /// <summary>What a template path names.</summary>
        public interface ITemplatePathInfo
        {
            /// <summary>The template path as stored.</summary>
            string TemplatePath { get; }
        }

        /// <summary>A template path that names an archived item.</summary>
        public partial class TemplatePathItemUri : ITemplatePathInfo
        {
            public TemplatePathItemUri(string itemUri)
            {
                ItemURI = itemUri;
            }

            /// <summary>The item URI (text form).</summary>
            public string ItemURI { get; private set; }

            public string TemplatePath
            {
                get { return ItemURI; }
            }
        }

        /// <summary>A template path that names a file (old-style templates).</summary>
        public partial class TemplatePathFile : ITemplatePathInfo
        {
            public TemplatePathFile(string path)
            {
                TemplatePath = path;
            }

            public string TemplatePath { get; private set; }
        }
    }
}
