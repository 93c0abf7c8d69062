/*
 * Moves values between the doc templates and a template's file. ParseDocument reads named values
 * out of a file, and ReplacePlaceholders writes placeholder values into a work file in place. Both
 * pick the format from an extension that NormalizeExtension brings to one lower-case dotted form.
 * Office Open XML packages are opened as zip archives; JSON, XML and other text files are read
 * whole. Both XML paths share Replace, which escapes the values it inserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace inPoint.FileParsers
{
    /// <summary>
    /// Reads values out of a template's file and writes placeholder values into it, for the doc
    /// templates. Office Open XML files (.docx, .xlsx, .pptx and their macro/template variants) are
    /// handled as zip packages: ParseDocument reads the core and custom document properties,
    /// ReplacePlaceholders replaces in every XML part. .json files are flattened ("a.b" keys), .xml
    /// files give their leaf elements by path, and other files count as text of "key=value" lines.
    /// </summary>
    public static partial class FileParser
    {
        private static readonly string[] OpenXmlExtensions = { ".docx", ".docm", ".dotx", ".dotm", ".xlsx", ".xlsm", ".xltx", ".pptx", ".pptm", ".potx" };

        public static Dictionary<string, object> ParseDocument(string filePath, string fileExt)
        {
            // Keys compare ignoring case, so two keys that differ only in case overwrite each
            // other, and the one read last wins.
            var result = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return result;
            }
            // An explicit fileExt takes precedence over the path's extension, so the parse format
            // can differ from the file's own name.
            string ext = NormalizeExtension(string.IsNullOrEmpty(fileExt) ? Path.GetExtension(filePath) : fileExt);
            if (IsOpenXml(ext))
            {
                ReadPackageProperties(filePath, result);
            }
            else if (ext == ".json")
            {
                // Invalid JSON is not caught here, so the parse exception reaches the caller.
                // Invalid XML below behaves the same way.
                Flatten(JToken.Parse(File.ReadAllText(filePath)), null, result);
            }
            else if (ext == ".xml")
            {
                XElement root = XDocument.Load(filePath).Root;
                if (root != null) FlattenXml(root, null, result);
            }
            else
            {
                foreach (string line in File.ReadAllLines(filePath))
                {
                    // The split is at the first '=', so "a=b=c" gives key "a" and value "b=c".
                    // Lines with no '=', lines starting with '=', and lines whose first non-blank
                    // character is '#' or ';' are skipped.
                    int eq = line.IndexOf('=');
                    string trimmed = line.TrimStart();
                    if (eq <= 0 || trimmed.StartsWith("#") || trimmed.StartsWith(";")) continue;
                    string key = line.Substring(0, eq).Trim();
                    if (key.Length > 0) result[key] = line.Substring(eq + 1).Trim();
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces every occurrence of each placeholder key by its value, in place. Keys are
        /// replaced as written (ordinal); in XML parts the value is XML-escaped.
        /// </summary>
        public static void ReplacePlaceholders(string filePath, Dictionary<string, string> placeholders)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));
            if (!File.Exists(filePath)) throw new FileNotFoundException("Template work file not found.", filePath);
            if (placeholders == null || placeholders.Count == 0) return;

            if (IsOpenXml(NormalizeExtension(Path.GetExtension(filePath))))
            {
                using (ZipArchive zip = ZipFile.Open(filePath, ZipArchiveMode.Update))
                {
                    // ToList fixes the entry list before the loop, because entries are deleted and
                    // created inside it. Only parts whose names end in .xml, in any case, are
                    // touched, so .rels and binary parts stay as they are.
                    foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList())
                    {
                        string text;
                        using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
                        {
                            text = reader.ReadToEnd();
                        }
                        // Keys are matched in the raw XML text, so a key matches only where it
                        // appears unbroken in the part, not where markup splits it.
                        string replaced = Replace(text, placeholders, true);
                        if (replaced == text) continue;
                        string name = entry.FullName;
                        // A changed part is replaced by deleting its entry and creating a new
                        // entry under the same name, written as UTF-8 without a byte order mark.
                        entry.Delete();
                        ZipArchiveEntry newEntry = zip.CreateEntry(name);
                        using (var writer = new StreamWriter(newEntry.Open(), new UTF8Encoding(false)))
                        {
                            writer.Write(replaced);
                        }
                    }
                }
                return;
            }

            Encoding encoding;
            string content;
            // The reader starts from UTF-8 but follows a byte order mark if one is present.
            // CurrentEncoding is read after ReadToEnd so that it reflects that detection, and the
            // file is written back in it.
            using (var reader = new StreamReader(filePath, Encoding.UTF8, true))
            {
                content = reader.ReadToEnd();
                encoding = reader.CurrentEncoding;
            }
            // Only .xml files get escaped values; other text files receive the values literally.
            bool xml = NormalizeExtension(Path.GetExtension(filePath)) == ".xml";
            File.WriteAllText(filePath, Replace(content, placeholders, xml), encoding);
        }

        private static string Replace(string text, Dictionary<string, string> placeholders, bool escapeXml)
        {
            var sb = new StringBuilder(text);
            foreach (KeyValuePair<string, string> p in placeholders)
            {
                // Empty keys are skipped because StringBuilder.Replace rejects an empty old value.
                // A null value counts as empty text, so its key is simply removed.
                if (string.IsNullOrEmpty(p.Key)) continue;
                string value = p.Value ?? string.Empty;
                if (escapeXml) value = System.Security.SecurityElement.Escape(value);
                // Keys are applied one after another in dictionary order, so a value inserted
                // earlier is itself searched by the keys that follow. With escaping on, "A&B" is
                // inserted as "A&amp;B".
                sb.Replace(p.Key, value);
            }
            return sb.ToString();
        }

        private static void ReadPackageProperties(string filePath, Dictionary<string, object> result)
        {
            using (ZipArchive zip = ZipFile.OpenRead(filePath))
            {
                // Core properties are taken from leaf elements by local name, so the title element
                // becomes key "title" whatever its namespace.
                ZipArchiveEntry core = zip.GetEntry("docProps/core.xml");
                if (core != null)
                {
                    using (Stream s = core.Open())
                    {
                        XElement root = XDocument.Load(s).Root;
                        foreach (XElement e in root.Elements())
                        {
                            if (!e.HasElements) result[e.Name.LocalName] = e.Value;
                        }
                    }
                }
                ZipArchiveEntry custom = zip.GetEntry("docProps/custom.xml");
                if (custom != null)
                {
                    using (Stream s = custom.Open())
                    {
                        XElement root = XDocument.Load(s).Root;
                        foreach (XElement prop in root.Elements())
                        {
                            // Each custom property carries its name in an attribute and its value
                            // in its first child element. Custom properties are read after the
                            // core ones, so a custom property overwrites a core key with the same
                            // name.
                            string name = (string)prop.Attribute("name");
                            XElement value = prop.Elements().FirstOrDefault();
                            if (!string.IsNullOrEmpty(name) && value != null) result[name] = value.Value;
                        }
                    }
                }
            }
        }

        private static void Flatten(JToken token, string prefix, Dictionary<string, object> result)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    foreach (JProperty p in ((JObject)token).Properties())
                    {
                        // Object members are joined with dots: {"a":{"b":1}} gives key "a.b" with
                        // value 1.
                        Flatten(p.Value, prefix == null ? p.Name : prefix + "." + p.Name, result);
                    }
                    break;
                case JTokenType.Array:
                    int i = 0;
                    foreach (JToken item in (JArray)token)
                    {
                        // Array items are keyed by index, so {"c":["x","y"]} gives "c.0" and
                        // "c.1". An array at the root yields keys ".0", ".1" and so on.
                        Flatten(item, (prefix ?? string.Empty) + "." + i++, result);
                    }
                    break;
                default:
                    // A JSON null is stored as a null value. A bare value at the root has no
                    // prefix, so it adds nothing.
                    if (prefix != null) result[prefix] = ((JValue)token).Value;
                    break;
            }
        }

        private static void FlattenXml(XElement element, string prefix, Dictionary<string, object> result)
        {
            // The root's own name starts every path: <r><a>1</a></r> gives "r.a" = "1". Repeated
            // siblings share one path, so the last one wins.
            string path = prefix == null ? element.Name.LocalName : prefix + "." + element.Name.LocalName;
            if (!element.HasElements)
            {
                result[path] = element.Value;
                return;
            }
            foreach (XElement child in element.Elements())
            {
                FlattenXml(child, path, result);
            }
        }

        private static bool IsOpenXml(string ext)
        {
            return OpenXmlExtensions.Contains(ext);
        }

        private static string NormalizeExtension(string ext)
        {
            if (string.IsNullOrEmpty(ext)) return string.Empty;
            ext = ext.Trim().ToLowerInvariant();
            // The part from the last dot is kept only when that dot is not the first character, so
            // "Report.DOCX" and "docx" both become ".docx".
            int dot = ext.LastIndexOf('.');
            if (dot > 0) ext = ext.Substring(dot);
            return ext.StartsWith(".") ? ext : "." + ext;
        }
    }
}
