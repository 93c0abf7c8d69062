/*
 * Maps one converter element of the configuration onto typed properties, each read and written
 * through the base element's indexer under its attribute name. A nested Parameter element holds
 * name/value pairs, and the converter itself is keyed by its fileTypes text. Extensions turns that
 * text into normalized extensions, while GetFilterParameter merges the parameters with the
 * temp-directory settings into one case-insensitive dictionary for the converter's initialisation.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Nornenia.Config;

namespace inPoint.Fulltext.Config
{
    /// <summary>
    /// One converter of a named converter: the file types it handles (";"-separated extensions,
    /// e.g. ".txt;.log"), its kind, the class for custom converters and its parameters
    /// (&lt;parameter name="..." value="..."/&gt;). With "remoteUri" set, the converter runs in a
    /// host program (FileToTextHostCmd) and is reached at that address.
    /// </summary>
    public class ConverterSetting : ConfigurationElementForCollection
    {
        public class Parameter : ConfigurationElementForCollection
        {
            [ConfigurationProperty("name", IsRequired = true)]
            public string Name
            {
                get { return (string)this["name"]; }
                set { this["name"] = value; }
            }

            [ConfigurationProperty("value", IsRequired = false, DefaultValue = "")]
            public string Value
            {
                get { return (string)this["value"]; }
                set { this["value"] = value; }
            }

            /// <summary>
            /// The collection identifies each parameter by its Name, so two entries with the same
            /// name share a key.
            /// </summary>
            public override object GetElementKey()
            {
                return Name;
            }
        }

        [ConfigurationProperty("fileTypes", IsRequired = true)]
        public string FileTypes
        {
            get { return (string)this["fileTypes"]; }
            set { this["fileTypes"] = value; }
        }

        [ConfigurationProperty("filterType", IsRequired = true)]
        public FileTypePredefined FilterType
        {
            get { return (FileTypePredefined)this["filterType"]; }
            set { this["filterType"] = value; }
        }

        [ConfigurationProperty("fullQualifiedName", IsRequired = false, DefaultValue = "")]
        public string FullQualifiedName
        {
            get { return (string)this["fullQualifiedName"]; }
            set { this["fullQualifiedName"] = value; }
        }

        [ConfigurationProperty("remoteUri", IsRequired = false, DefaultValue = "")]
        public string RemoteUri
        {
            get { return (string)this["remoteUri"]; }
            set { this["remoteUri"] = value; }
        }

        [ConfigurationProperty("parameter", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(ConfigurationElementCollection<Parameter>))]
        public ConfigurationElementCollection<Parameter> Parameters
        {
            get { return (ConfigurationElementCollection<Parameter>)this["parameter"]; }
            set { this["parameter"] = value; }
        }

        /// <summary>The extensions, lower case with a leading dot.</summary>
        public List<string> Extensions
        {
            get
            {
                // Splits on ';', ',' and spaces, dropping empty pieces, then adds a missing dot
                // and lower-cases each one: "TXT; log,.Csv" gives ".txt", ".log", ".csv". A null
                // FileTypes gives an empty list.
                return (FileTypes ?? "").Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(e => (e.StartsWith(".") ? e : "." + e).ToLowerInvariant()).ToList();
            }
        }

        /// <summary>
        /// The converter's Init arguments: the configured parameters plus TempDir and KeepTempFiles
        /// (KnownArguments), which the configured ones do not override.
        /// </summary>
        public IDictionary<string, string> GetFilterParameter(string tempDir, bool keepTempFiles)
        {
            // Keys compare case-insensitively, so "tempdir" and "TempDir" are the same entry and
            // the later assignment wins.
            var result = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (Parameters != null)
            {
                foreach (Parameter p in Parameters)
                {
                    // Environment variables such as %TEMP% in a value are expanded, and a null
                    // value becomes an empty string. If two parameters differ only in case, the
                    // later one overwrites the earlier.
                    result[p.Name] = Environment.ExpandEnvironmentVariables(p.Value ?? "");
                }
            }
            // Assigned after the loop, so these two always hold the method's arguments. The flag
            // is stored as "True" or "False" by bool.ToString.
            result[API.FileToText.KnownArguments.TempDir.ToString()] = tempDir;
            result[API.FileToText.KnownArguments.KeepTempFiles.ToString()] = keepTempFiles.ToString();
            return result;
        }

        public override object GetElementKey()
        {
            // The key is the raw fileTypes text, not the normalized Extensions, so ".txt" and
            // "TXT" are different keys.
            return FileTypes;
        }

        public override string ToString()
        {
            return $"ConverterSetting: FileTypes='{FileTypes}', FilterType='{FilterType}', FullQualifiedName='{FullQualifiedName}', RemoteUri='{RemoteUri}'";
        }
    }
}
