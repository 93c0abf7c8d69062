/*
 * Moves a document both ways between the service form and the archive form. On the way in,
 * SetNorneniaDocumentToDocument copies description values, sets aside the O365_ values for the
 * caller, applies the call's storage options and hands each content to SetContent. SetContent
 * deletes, updates or adds archive contents, and OpenFile supplies the file streams. Every stream
 * OpenFile opens is recorded in _openStreams, so Dispose must run only after the archive has read
 * the document. On the way out, CreateNorneniaDocument builds the service document from a
 * description and, in its other overload, lists the contents without their file data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using inPoint.Common;
using Nornenia.API;
using Nornenia.Archive;

namespace Nornenia.WCF.Cloud
{
    /// <summary>
    /// Converts between the service's NorneniaDocument and the archive's IDocument for one archive
    /// session: the description values, the archive options of the call and the contents, whose
    /// files come inline with the call or from the service's file cache (uploaded in chunks, named
    /// by NorneniaFile.FileName). Streams opened for the archive stay open until Dispose, because
    /// the archive reads them when the document is archived.
    /// </summary>
    public partial class NorneniaArchiveWcf : IDisposable
    {
        private readonly ChunkingHelper _fileCache;
        private readonly INorneniaArchive _archive;
        private readonly List<Stream> _openStreams = new List<Stream>();

        public NorneniaArchiveWcf(ChunkingHelper fileCache, INorneniaArchive archive)
        {
            _fileCache = fileCache;
            _archive = archive ?? throw new ArgumentNullException(nameof(archive));
        }

        /// <summary>Fills the archive document from the service document (see the other overload).</summary>
        public void SetNorneniaDocumentToDocument(NorneniaDocument source, IDocument target, ArchiveOptions options)
        {
            // Cloud sync values collected here are dropped, so callers of this overload lose any
            // O365_ values the client sent.
            var ignored = new List<NameValue>();
            SetNorneniaDocumentToDocument(source, target, options, ref ignored);
        }

        /// <summary>
        /// Fills the archive document: description values (cloud sync values go to
        /// <paramref name="cloudValues"/> instead), storage scheme and retention of the options,
        /// and the contents by their file action (add, update, delete).
        /// </summary>
        public void SetNorneniaDocumentToDocument(NorneniaDocument source, IDocument target, ArchiveOptions options, ref List<NameValue> cloudValues)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (target == null) throw new ArgumentNullException(nameof(target));
            // A null list is replaced, so the caller always gets a list back through the ref
            // parameter.
            if (cloudValues == null) cloudValues = new List<NameValue>();

            foreach (NameValue nv in source.Desc ?? new List<NameValue>())
            {
                // Unnamed or null entries cannot be keyed into UserProps and are skipped.
                if (nv == null || string.IsNullOrEmpty(nv.Name))
                {
                    continue;
                }
                // The prefix test ignores case, so "o365_x" is also taken out of the description.
                if (CloudSyncO365.IsCloudAttribute(nv.Name))
                {
                    cloudValues.Add(nv);
                    continue;
                }
                IDescValue existing;
                // An existing value is changed in place and a missing one is added. Description
                // values the source does not mention are left as they are, so this never removes a
                // value.
                if (target.UserProps.TryGetValue(nv.Name, out existing) && existing != null)
                {
                    existing.Value = nv.Value;
                }
                else
                {
                    target.UserProps[nv.Name] = new DescValue(nv.Name, nv.Value);
                }
            }

            if (options != null)
            {
                // Zero means the call names no storage scheme, and the document keeps its own.
                if (options.ExplicitStorageSchemeId != 0)
                {
                    target.ExplicitStorageSchemeId = options.ExplicitStorageSchemeId;
                }
                if (options.ExplicitRetentionTimeMonths.HasValue)
                {
                    target.ExplicitRetentionTimeMonths = options.ExplicitRetentionTimeMonths;
                }
            }

            foreach (NorneniaContent content in source.Contents ?? new List<NorneniaContent>())
            {
                SetContent(content, target);
            }
        }

        private void SetContent(NorneniaContent content, IDocument target)
        {
            NorneniaFile file = content?.File;
            // Contents without a file or with action None are left untouched.
            if (file == null || file.Action == NorneniaFile.ActionFlag.None)
            {
                return;
            }
            // An empty Conid gives no existing content. An Update then falls through to default
            // and adds a new content.
            IContent existing = string.IsNullOrEmpty(content.Conid) ? null : target.GetContentByID(content.Conid);
            switch (file.Action)
            {
                case NorneniaFile.ActionFlag.Delete:
                    // Deleting a content the document does not have does nothing.
                    if (existing != null)
                    {
                        target.DeleteContentByID(existing.ConId);
                    }
                    break;
                // The file data is replaced. The stored name changes only when a name is sent, and
                // any path part is stripped.
                case NorneniaFile.ActionFlag.Update when existing != null:
                    {
                        long size;
                        Stream data = OpenFile(file, out size);
                        existing.File.ChangeClientFile(data, size, file.CheckSum);
                        if (!string.IsNullOrEmpty(file.FileName))
                        {
                            existing.File.ChangeClientFileName(Path.GetFileName(file.FileName));
                        }
                    }
                    break;
                // Reached for Add and for an Update whose content was not found. With no file
                // name, the new content is named "content".
                default:
                    {
                        long size;
                        Stream data = OpenFile(file, out size);
                        IContent added = _archive.ConTemplate(target.Archive, target.ArchiveUnit);
                        added.File.SetClientFile(data, Path.GetFileName(file.FileName ?? "content"), size, file.CheckSum);
                        // The content's client id goes into Order, so the caller can find the archived content
                        // of each NorneniaContent again (DocumentCreate with fetchConIds).
                        added.Order = content.Eid;
                        target.Contents.Add(added);
                    }
                    break;
            }
        }

        private Stream OpenFile(NorneniaFile file, out long size)
        {
            // Data sent inline with the call takes precedence over the file cache.
            Stream data = file.ExternalId?.InlineData;
            if (data == null)
            {
                // Without a cache, a name, or a cached file of that name, the content cannot be
                // read, and the whole fill fails.
                if (_fileCache == null || string.IsNullOrEmpty(file.FileName) || !_fileCache.Exists(file.FileName))
                {
                    throw new FileNotFoundException($"The file '{file.FileName}' of the content is neither sent along nor in the file cache.");
                }
                data = _fileCache.GetFileStream(file.FileName, false);
            }
            // The archive reads the stream later, when the document is archived, so it is kept
            // open here and closed in Dispose.
            _openStreams.Add(data);
            // The size the client sends wins when it is positive. Otherwise the rest of a seekable
            // stream counts: length 1000 at position 200 gives 800. A stream that cannot seek
            // gives 0.
            size = file.ExternalId != null && file.ExternalId.Size > 0 ? file.ExternalId.Size : (data.CanSeek ? data.Length - data.Position : 0);
            return data;
        }

        /// <summary>The service document of an archive document; withContentFiles is kept for the callers (content files are fetched separately).</summary>
        public NorneniaDocument CreateNorneniaDocument(IDocument document, bool withContentFiles)
        {
            // The cast picks the description overload, which returns null for a null document.
            NorneniaDocument result = CreateNorneniaDocument((IDocumentDescription)document);
            if (result == null)
            {
                return null;
            }
            // Contents are numbered 0, 1, 2… in document order, so a client can match them by
            // position.
            short index = 0;
            foreach (IContent content in document.Contents)
            {
                result.Contents.Add(new NorneniaContent
                {
                    Conid = content.ConId,
                    Eid = index++,
                    File = new NorneniaFile
                    {
                        Action = NorneniaFile.ActionFlag.None,
                        FileName = content.File?.Name,
                        CheckSum = content.File?.ClientMd5,
                        ExternalId = new NorneniaFile.NorneniaFileInfo { Size = content.File?.Size ?? 0 }
                    }
                });
            }
            // The actual number of contents replaces the count copied from the description.
            result.ContentCount = document.Contents.Count;
            return result;
        }

        /// <summary>The service document of an archive description (no contents).</summary>
        public NorneniaDocument CreateNorneniaDocument(IDocumentDescription description)
        {
            if (description == null)
            {
                return null;
            }
            var result = new NorneniaDocument
            {
                Eid = description.Eid,
                Name = description.GetUserValue<string>(DocumentDescriptionProperties.DocumentName, null),
                DeletedState = description.DeletedState,
                ContentCount = description.ContentCount,
                DocumentType = description.DocumentType,
                Version = description.Version,
                CreatorName = description.Creator,
                CreatorId = description.DocCreatorId ?? 0,
                CreationDate = description.CreationDate,
                LastModifiedDate = description.LastModifiedDate,
                LastModifiedUser = description.LastModifiedUser,
                LastModifiedMachine = description.LastModifiedMachine,
                CheckOutStatus = description.CheckOutStatus,
                CheckOutUser = description.CheckOutUser
            };
            foreach (var pair in description.UserProps)
            {
                // A value whose DescValue is null is still listed by name, with a null value.
                result.Desc.Add(new NameValue(pair.Key, pair.Value?.Value));
            }
            return result;
        }

        public void Dispose()
        {
            foreach (Stream s in _openStreams)
            {
                // A stream already closed elsewhere must not stop the others from being disposed.
                try { s.Dispose(); } catch (ObjectDisposedException) { }
            }
            // Clearing the list makes a second Dispose do nothing.
            _openStreams.Clear();
        }
    }
}
