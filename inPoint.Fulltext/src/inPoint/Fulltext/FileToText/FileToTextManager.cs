/*
 * Extract copies an archived file to a temporary file and passes it to ExtractFile, which picks a
 * setting by extension, gets or creates a cached converter and recurses into the parts that the
 * converter unpacked, up to MaxNesting levels deep. Converters are shared by all calls of one
 * manager under a lock, keyed by converter name and file types; Shutdown closes them and empties
 * the cache. Helper processes registered with AddProcessToJob are killed when the process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using inPoint.Fulltext.API;
using inPoint.Fulltext.API.FileToText;
using inPoint.Fulltext.Config;
using inPoint.Fulltext.FileToText.Plugins;
using log4net;
using Nornenia.Archive;

namespace inPoint.Fulltext.FileToText
{
    /// <summary>
    /// Turns files into text with the named converters of the fulltext section: for each named
    /// converter and file extension it creates the configured converter (in this process, or in a
    /// converter host program reached at the converter's remoteUri), initialises it once and keeps
    /// it until Shutdown. Files that a converter unpacks (archives) are converted in turn, and
    /// their text is appended.
    /// </summary>
    public partial class FileToTextManager
    {
        static readonly ILog log = LogManager.GetLogger("inPoint.Fulltext.FileToText.FileToTextManager");
        /// <summary>
        /// Depth limit for unpacked parts: a file reached at this level is given an empty list of
        /// supported extensions.
        /// </summary>
        const int MaxNesting = 5;

        private readonly FulltextIndexer config;
        private readonly bool keepTempFiles;
        /// <summary>
        /// Initialised converters keyed "name|fileTypes", compared ignoring case; every access
        /// locks the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, IFileToText> converters = new Dictionary<string, IFileToText>(StringComparer.InvariantCultureIgnoreCase);
        private readonly List<Process> childProcesses = new List<Process>();
        /// <summary>
        /// Shared by all managers in the process; an Add to the empty list hooks ProcessExit so
        /// that the listed processes are killed.
        /// </summary>
        private static readonly List<Process> jobProcesses = new List<Process>();

        public FileToTextManager(string configFile, bool keepTempFiles)
        {
            // The configuration is read once here, so later changes to the file are not seen by
            // this instance.
            this.config = FulltextIndexer.LoadFromFile(configFile);
            this.keepTempFiles = keepTempFiles;
        }

        /// <summary>Reads a stored file of the archive; by default through the fulltext user's archive connection.</summary>
        public Func<FileID, FileOut> FileReader { get; set; }

        /// <summary>The names of the configured converters.</summary>
        public ICollection<string> ConverterNames
        {
            get
            {
                var names = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                // With no converter collection in the section, the result is an empty set.
                if (config.Converter != null)
                {
                    foreach (NamedConverterSettings n in config.Converter)
                        names.Add(n.Name);
                }
                return names;
            }
        }

        /// <summary>Converts a stored file: it is copied to the temp folder under its extension first.</summary>
        public ExtractInfo Extract(string converterName, FileID fileId, string extension)
        {
            // The random suffix keeps concurrent extractions of the same file apart. The caller's
            // extension is kept because ExtractFile chooses the converter by it. Example: id 42
            // and ".pdf" give ft_42_ followed by 32 hex digits and ".pdf".
            string tempFile = Path.Combine(config.TempDir, "ft_" + fileId.Id + "_" + Guid.NewGuid().ToString("N") + (extension ?? ""));
            try
            {
                // FileReader is used when set; otherwise the archive is read as the fulltext
                // system user. Both streams are closed, and the temp file is fully written, before
                // the converter reads it.
                using (FileOut file = (FileReader ?? ReadFromArchive)(fileId))
                using (var target = File.Create(tempFile))
                {
                    file.File.CopyTo(target);
                }
                return ExtractFile(converterName, tempFile);
            }
            finally
            {
                // Runs even when reading or conversion throws, unless keepTempFiles is set.
                if (!keepTempFiles)
                    TryDelete(tempFile);
            }
        }

        /// <summary>Converts a file with the named converter chosen by the file's extension.</summary>
        public ExtractInfo ExtractFile(string converterName, string filePath)
        {
            return ExtractFile(converterName, filePath, 0);
        }

        private ExtractInfo ExtractFile(string converterName, string filePath, int level)
        {
            string ext = Path.GetExtension(filePath).ToLowerInvariant();
            ConverterSetting setting = FindSetting(converterName, ext);
            // A missing setting is not an error: the file counts as converted, with empty text.
            if (setting == null)
            {
                log.Info($"No converter of '{converterName}' for '{ext}', the file '{filePath}' is not converted");
                return new ExtractInfo(FulltextStatus.OK, string.Empty, null);
            }
            // Exclude and Empty settings also give empty text with status OK, and no converter is
            // created for them.
            if (setting.FilterType == FileTypePredefined.Exclude || setting.FilterType == FileTypePredefined.Empty)
            {
                return new ExtractInfo(FulltextStatus.OK, string.Empty, null);
            }

            IFileToText converter = GetConverter(converterName, setting);
            // Example: the top file is level 0 and its parts are level 1; below level 5 the
            // converter gets every extension of this named converter except ".*" and those of
            // excluded settings, and at level 5 it gets an empty list.
            List<string> supported = level < MaxNesting ? AllExtensions(converterName) : new List<string>();
            ExtractInfo info = converter.Extract(filePath, supported);
            // A null result from the converter is reported as Error with empty text.
            if (info == null)
            {
                return new ExtractInfo(FulltextStatus.Error, string.Empty, null);
            }

            // Each unpacked part is converted recursively with the same named converter. Its text
            // is appended on its own line, and its metadata and hashes are merged. A part that
            // throws or is not OK lowers the whole result to Warning instead of failing it. Each
            // part is deleted afterwards unless keepTempFiles is set.
            if (info.HasExtractedFiles)
            {
                var body = new System.Text.StringBuilder(info.Body ?? string.Empty);
                foreach (string part in info.ExtractedFiles)
                {
                    try
                    {
                        ExtractInfo inner = ExtractFile(converterName, part, level + 1);
                        body.AppendLine(inner.Body);
                        info.AppendFileMetaData(inner.FileMetaData, inner.FileHashes);
                        if (inner.Status != FulltextStatus.OK)
                            info.Status = FulltextStatus.Warning;
                    }
                    catch (Exception ex)
                    {
                        log.Warn($"The part '{part}' of '{filePath}' could not be converted", ex);
                        info.Status = FulltextStatus.Warning;
                    }
                    finally
                    {
                        if (!keepTempFiles)
                            TryDelete(part);
                    }
                }
                info.Body = body.ToString();
                // The parts are now folded into the body, so the list is cleared.
                info.ExtractedFiles = null;
            }
            return info;
        }

        private ConverterSetting FindSetting(string converterName, string ext)
        {
            // Names are compared ignoring case. An unknown name, or a section with no converter
            // collection, ends in KeyNotFoundException.
            NamedConverterSettings named = config.Converter?.FirstOrDefault(n => string.Equals(n.Name, converterName, StringComparison.InvariantCultureIgnoreCase));
            if (named == null)
            {
                throw new KeyNotFoundException($"The converter '{converterName}' is not configured!");
            }
            // An exact extension match wins over a ".*" catch-all; among several matches, the
            // first in configuration order is used.
            return named.Converter.FirstOrDefault(c => c.Extensions.Contains(ext))
                ?? named.Converter.FirstOrDefault(c => c.Extensions.Contains(".*"));
        }

        private List<string> AllExtensions(string converterName)
        {
            // First throws if the name is absent; ExtractFile calls this only after FindSetting
            // has found the name.
            NamedConverterSettings named = config.Converter.First(n => string.Equals(n.Name, converterName, StringComparison.InvariantCultureIgnoreCase));
            // The ".*" wildcard and the extensions of excluded settings are left out; Empty
            // settings are kept.
            return named.Converter.Where(c => c.FilterType != FileTypePredefined.Exclude).SelectMany(c => c.Extensions).Where(e => e != ".*").Distinct().ToList();
        }

        private IFileToText GetConverter(string converterName, ConverterSetting setting)
        {
            // Settings of one named converter with the same FileTypes share one converter
            // instance.
            string key = converterName + "|" + setting.FileTypes;
            lock (converters)
            {
                // Creation and Init run inside the lock, so each key is initialised once, but a
                // slow Init blocks every other lookup meanwhile.
                if (converters.TryGetValue(key, out IFileToText existing))
                    return existing;

                IFileToText converter;
                // A remoteUri gives a WCF channel to a converter host; the channel receives the
                // same parameters through Init as a local converter does.
                if (!string.IsNullOrEmpty(setting.RemoteUri))
                {
                    converter = FileToTextHost.CreateChannelFactory(setting.RemoteUri).CreateChannel();
                    converter.Init(setting.GetFilterParameter(config.TempDir, keepTempFiles));
                }
                else
                {
                    converter = CreateConverterLocal(setting.FilterType, setting.FullQualifiedName, setting.GetFilterParameter(config.TempDir, keepTempFiles));
                }
                converters[key] = converter;
                return converter;
            }
        }

        /// <summary>Creates and initialises a converter of the given kind in this process.</summary>
        public static IFileToText CreateConverterLocal(FileTypePredefined filterType, string fullQualifiedName, IDictionary<string, string> filterParameter)
        {
            IFileToText converter;
            switch (filterType)
            {
                case FileTypePredefined.Text:
                    converter = new PlainText();
                    break;
                case FileTypePredefined.XmlClean:
                    converter = new XmlClean();
                    break;
                case FileTypePredefined.XPath:
                    converter = new XPath();
                    break;
                case FileTypePredefined.Zip:
                    converter = new ZipDotNet();
                    break;
                case FileTypePredefined.SevenZip:
                    converter = new SevenZipWrapper();
                    break;
                case FileTypePredefined.PdfBox:
                    converter = new PdfBox();
                    break;
                case FileTypePredefined.Custom:
                    // Passing true makes Type.GetType throw when the type cannot be found, instead
                    // of returning null.
                    Type type = Type.GetType(fullQualifiedName, true);
                    converter = (IFileToText)Activator.CreateInstance(type);
                    break;
                case FileTypePredefined.Remote:
                    string uri;
                    // A Remote filter type takes its address from the "Uri" parameter, not from
                    // the setting's remoteUri that GetConverter uses.
                    if (filterParameter == null || !filterParameter.TryGetValue("Uri", out uri))
                    {
                        throw new ArgumentException("A remote converter needs the parameter 'Uri'.");
                    }
                    converter = FileToTextHost.CreateChannelFactory(uri).CreateChannel();
                    break;
                default:
                    // iFilter, iFilterHS, iFilterIntraFind and Msg load Windows COM filters.
                    throw new PlatformNotSupportedException($"The converter type '{filterType}' needs Windows COM filters and is not available here.");
            }
            // Every kind created here, including a Remote channel, is initialised before it is
            // returned.
            converter.Init(filterParameter);
            return converter;
        }

        /// <summary>
        /// Ties a helper process to this process: it is ended when the converters shut down or this
        /// process exits (the Windows job object's role).
        /// </summary>
        public static void AddProcessToJob(Process process)
        {
            lock (jobProcesses)
            {
                // The handler is added whenever the list is empty, so after KillJobProcesses has
                // cleared it, the next Add hooks another handler.
                if (jobProcesses.Count == 0)
                {
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => KillJobProcesses();
                }
                jobProcesses.Add(process);
            }
        }

        private static void KillJobProcesses()
        {
            lock (jobProcesses)
            {
                foreach (Process p in jobProcesses)
                {
                    try
                    {
                        // Processes that have already exited, or that fail to be killed, are
                        // skipped, and the rest are still handled.
                        if (!p.HasExited)
                            p.Kill();
                    }
                    catch (Exception) { }
                }
                jobProcesses.Clear();
            }
        }

        /// <summary>
        /// Each cached converter is shut down and then closed if it is a WCF channel. Failures are
        /// logged and the loop goes on. The cache is emptied, so a later ExtractFile creates new
        /// converters.
        /// </summary>
        public void Shutdown()
        {
            lock (converters)
            {
                foreach (IFileToText c in converters.Values)
                {
                    try
                    {
                        c.Shutdown();
                        (c as ICommunicationObject)?.Close();
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Shutdown of a converter failed", ex);
                    }
                }
                converters.Clear();
            }
        }

        private static FileOut ReadFromArchive(FileID fileId)
        {
            // Each call looks up the fulltext user and opens a new raw connection under the
            // machine name.
            var user = NorneniaArchiveAccessInt.Single.GetUserByName("sysfulltext@ip");
            INorneniaArchive archive = NorneniaArchiveAccessInt.Single.ConnectRaw(user, Environment.MachineName);
            return archive.GetFile(fileId);
        }

        private static void TryDelete(string path)
        {
            try
            {
                // Files that are missing or cannot be deleted are ignored.
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception) { }
        }
    }
}
