// Stand-in for the archive server (stubs/ArchiveServer): one logged-in session (INorneniaArchive).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Nornenia.Archive;
using Nornenia.Archive.API;
using static Nornenia.DB.DBAccess;

namespace Nornenia.ArchiveServer.Stub
{
    /// <summary>
    /// A session of <see cref="User"/> (null: the anonymous server session) on the stand-in server. Each call
    /// runs in its own transaction, or in the caller's connection and transaction after SetDbConnection.
    /// </summary>
    public partial class ArchiveSession : INorneniaArchive
    {
        private readonly ArchiveServer server;
        private readonly DocumentStore store;
        private readonly Dictionary<short, KeyValuePair<NorneniaDBConnection, IDbTransaction>> external = new Dictionary<short, KeyValuePair<NorneniaDBConnection, IDbTransaction>>();

        public ArchiveSession(ArchiveServer server, PAUser user, string userMachine, bool rawMode)
        {
            this.server = server;
            store = new DocumentStore(server);
            User = user;
            UserMachine = userMachine;
            RawMode = rawMode;
        }

        public PAUser User { get; private set; }

        public string UserMachine { get; private set; }

        public short Location
        {
            get { return server.Location; }
        }

        public bool RawMode { get; set; }

        public short DefaultArchive
        {
            get
            {
                object id = Run(0, false, (c, t) => Db.Scalar(c, t, "SELECT min(archive_id) FROM " + server.T("archive")));
                if (id == null)
                {
                    throw new InvalidOperationException("The archive server has no archives.");
                }
                return Convert.ToInt16(id);
            }
        }

        private T Run<T>(short archiveId, bool write, Func<NorneniaDBConnection, IDbTransaction, T> work)
        {
            KeyValuePair<NorneniaDBConnection, IDbTransaction> ext;
            if (external.TryGetValue(archiveId, out ext))
            {
                return work(ext.Key, ext.Value);
            }
            using (NorneniaDBConnection con = server.OpenConnection())
            {
                if (!write)
                {
                    return work(con, null);
                }
                using (IDbTransaction trans = con.BeginTransaction())
                {
                    T result = work(con, trans);
                    trans.Commit();
                    return result;
                }
            }
        }

        private void Run(short archiveId, Action<NorneniaDBConnection, IDbTransaction> work)
        {
            Run(archiveId, true, (c, t) => { work(c, t); return 0; });
        }

        // ---------------------------------------------------------------- archives and units

        public IList<ArchiveInfo> ListArchives()
        {
            return ListArchives(true);
        }

        public IList<ArchiveInfo> ListArchives(bool includeUnits)
        {
            return Run(0, false, (c, t) =>
            {
                List<ArchiveInfo> result = new List<ArchiveInfo>();
                foreach (Dictionary<string, object> row in Db.Rows(c, t, "SELECT * FROM " + server.T("archive") + " ORDER BY archive_id"))
                {
                    short id = Db.Sh(row, "archive_id");
                    ArchiveInfo info = new ArchiveInfo(id, Db.S(row, "name"), Db.I(row, "tenant_id"), includeUnits ? Units(c, t, id) : null);
                    info.Status = (Nornenia.ComponentStatus)Db.I(row, "status");
                    result.Add(info);
                }
                return (IList<ArchiveInfo>)result;
            });
        }

        public IList<ArchiveInfo.UnitInfo> ListArchivesUnit(short archiveId)
        {
            return Run(archiveId, false, (c, t) =>
            {
                ArchiveRow(c, t, archiveId);
                return Units(c, t, archiveId);
            });
        }

        private IList<ArchiveInfo.UnitInfo> Units(NorneniaDBConnection c, IDbTransaction t, short archiveId)
        {
            return Db.Rows(c, t, "SELECT unit_id, name, status FROM " + server.T("unit") + " WHERE archive_id = @a ORDER BY unit_id", P.Short("a", archiveId))
                .Select(r => new ArchiveInfo.UnitInfo(Db.Sh(r, "unit_id"), Db.S(r, "name")) { Status = (Nornenia.ComponentStatus)Db.I(r, "status") }).ToList();
        }

        private Dictionary<string, object> ArchiveRow(NorneniaDBConnection c, IDbTransaction t, short archiveId)
        {
            List<Dictionary<string, object>> rows = Db.Rows(c, t, "SELECT * FROM " + server.T("archive") + " WHERE archive_id = @a", P.Short("a", archiveId));
            if (rows.Count == 0)
            {
                throw new ArgumentException(string.Format("The archive {0} does not exist.", archiveId), nameof(archiveId));
            }
            return rows[0];
        }

        public short GetArchiveID(string archiveName)
        {
            object id = Run(0, false, (c, t) => Db.Scalar(c, t, "SELECT archive_id FROM " + server.T("archive") + " WHERE lower(name) = lower(@n)", P.Str("n", archiveName)));
            if (id == null)
            {
                throw new ArgumentException(string.Format("The archive '{0}' does not exist.", archiveName), nameof(archiveName));
            }
            return Convert.ToInt16(id);
        }

        public string GetArchiveName(short archiveId)
        {
            return Run(archiveId, false, (c, t) => Db.S(ArchiveRow(c, t, archiveId), "name"));
        }

        public void GetArchiveAndUnitID(string archiveName, string archiveUnitName, out short archiveId, out short archiveUnitId)
        {
            short a = GetArchiveID(archiveName);
            object unit = Run(a, false, (c, t) => Db.Scalar(c, t, "SELECT unit_id FROM " + server.T("unit") + " WHERE archive_id = @a AND lower(name) = lower(@n)",
                P.Short("a", a), P.Str("n", archiveUnitName)));
            if (unit == null)
            {
                throw new ArgumentException(string.Format("The archive '{0}' has no unit '{1}'.", archiveName, archiveUnitName), nameof(archiveUnitName));
            }
            archiveId = a;
            archiveUnitId = Convert.ToInt16(unit);
        }

        /// <summary>The stand-in keeps all units in shared tables (rows carry archive_id and unit_id): Desc, Cont, Ext and Info name them.</summary>
        public TableNames GetTableName(short archiveId, short archiveUnitId)
        {
            Run(archiveId, false, (c, t) => { store.CheckUnit(c, t, archiveId, archiveUnitId); return 0; });
            return new TableNames(server.T("document"), server.T("content"), server.T("extension"), server.T("version"));
        }

        /// <summary>The schema prefix of the archive's tables, with its dot ("nornenia.").</summary>
        public string GetDBSchemeForArchive(short archiveId)
        {
            return Run(archiveId, false, (c, t) => Db.S(ArchiveRow(c, t, archiveId), "db_schema") + ".");
        }

        public IList<StorageSchemeInfo> ListStorageSchemes(short archiveId, short archiveUnitId)
        {
            return Run(archiveId, false, (c, t) =>
            {
                store.CheckUnit(c, t, archiveId, archiveUnitId);
                return (IList<StorageSchemeInfo>)Db.Rows(c, t, "SELECT scheme_id, name FROM " + server.T("storage_scheme") + " WHERE archive_id = @a AND unit_id = @u ORDER BY scheme_id",
                    P.Short("a", archiveId), P.Short("u", archiveUnitId)).Select(r => new StorageSchemeInfo { Id = Db.I(r, "scheme_id"), Name = Db.S(r, "name") }).ToList();
            });
        }

        public IList<Stamp> AvailableStampsForAll(short archiveId, short archiveUnitId)
        {
            return Stamps(archiveId, archiveUnitId, false);
        }

        public IList<Stamp> AvailableStampsForUser(short archiveId, short archiveUnitId)
        {
            return Stamps(archiveId, archiveUnitId, true);
        }

        private IList<Stamp> Stamps(short archiveId, short archiveUnitId, bool forUser)
        {
            return Run(archiveId, false, (c, t) =>
            {
                store.CheckUnit(c, t, archiveId, archiveUnitId);
                string filter = forUser ? " AND (user_id IS NULL OR user_id = @user)" : " AND user_id IS NULL";
                return (IList<Stamp>)Db.Rows(c, t, "SELECT stamp_id, name FROM " + server.T("stamp") + " WHERE archive_id = @a AND unit_id = @u" + filter + " ORDER BY stamp_id",
                    P.Short("a", archiveId), P.Short("u", archiveUnitId), P.Int("user", User == null ? (int?)null : User.Id))
                    .Select(r => new Stamp { Id = Db.I(r, "stamp_id"), Name = Db.S(r, "name") }).ToList();
            });
        }

        /// <summary>False when the file is larger than the unit's limit or its extension is blocked in the unit.</summary>
        public bool IsFileAllowed(short archiveId, short archiveUnitId, string fileName, long fileSize)
        {
            List<Dictionary<string, object>> rows = Run(archiveId, false, (c, t) => Db.Rows(c, t, "SELECT max_file_size, blocked_extensions FROM " + server.T("unit")
                + " WHERE archive_id = @a AND unit_id = @u", P.Short("a", archiveId), P.Short("u", archiveUnitId)));
            if (rows.Count == 0)
            {
                throw new ArgumentException(string.Format("The archive unit {0}.{1} does not exist.", archiveId, archiveUnitId));
            }
            object max = rows[0]["max_file_size"];
            if (max != null && fileSize > Convert.ToInt64(max))
            {
                return false;
            }
            string blocked = Db.S(rows[0], "blocked_extensions");
            string extension = Path.GetExtension(fileName ?? string.Empty);
            if (!string.IsNullOrEmpty(blocked) && extension.Length > 0)
            {
                return !blocked.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Any(b => string.Equals(b.StartsWith(".") ? b : "." + b, extension, StringComparison.OrdinalIgnoreCase));
            }
            return true;
        }

        // ---------------------------------------------------------------- reading

        public IDocument Retrieve(EID eid)
        {
            return Retrieve(eid, 0);
        }

        public IDocument Retrieve(EID eid, int version)
        {
            return Run(eid.Archive, false, (c, t) => store.Load(c, t, eid, version, true, User));
        }

        public IDocumentDescription RetrieveDesc(EID eid)
        {
            return RetrieveDesc(eid, 0);
        }

        public IDocumentDescription RetrieveDesc(EID eid, int version)
        {
            return Run(eid.Archive, false, (c, t) => store.Load(c, t, eid, version, false, User));
        }

        public IDocument RetrieveByDesc(short archiveId, short archiveUnitId, DescValue[] descValues)
        {
            bool truncated;
            IList<EID> eids = SearchEids(archiveId, archiveUnitId, ToParams(descValues), 1, out truncated);
            if (eids.Count == 0)
            {
                throw new DocumentNotFoundException(this, string.Join(", ", (descValues ?? new DescValue[0]).Select(v => v.ToString())));
            }
            return Retrieve(eids[0]);
        }

        public IList<IDocumentDescription> SearchDocumentsDesc(short archiveId, short archiveUnitId, DescValue[] descValues)
        {
            bool truncated;
            return SearchEids(archiveId, archiveUnitId, ToParams(descValues), -1, out truncated).Select(e => RetrieveDesc(e)).ToList();
        }

        private static SearchParam[] ToParams(DescValue[] descValues)
        {
            return (descValues ?? new DescValue[0]).Select(v => new SearchParam(v.Name, false, v.HasValue ? SearchOperator.Equal : SearchOperator.IsNull, v.Value)).ToArray();
        }

        /// <summary>
        /// Documents of the unit whose current version matches every parameter (DocID or an index field), in
        /// document order. Supported: Equal, NotEquals, Like (* and % as wildcards), IsNull, In, NotIn,
        /// Greater, GreaterOrEqual, Less, LessOrEqual, Between (two values); Not negates.
        /// </summary>
        public IList<EID> SearchEids(short archiveId, short archiveUnitId, SearchParam[] searchParams, int maxCount, out bool truncated)
        {
            List<P> ps = new List<P> { P.Short("a", archiveId), P.Short("u", archiveUnitId) };
            List<string> conditions = new List<string>();
            int i = 0;
            foreach (SearchParam sp in searchParams ?? new SearchParam[0])
            {
                conditions.Add(Condition(sp, i++, ps, server.T("value")));
            }
            string sql = "SELECT d.docid FROM " + server.T("document") + " d WHERE d.archive_id = @a AND d.unit_id = @u"
                + string.Concat(conditions.Select(c => " AND " + c)) + " ORDER BY length(d.docid), d.docid";
            if (maxCount >= 0)
            {
                sql += " LIMIT " + (maxCount + 1).ToString(CultureInfo.InvariantCulture);
            }
            List<EID> eids = Run(archiveId, false, (c, t) =>
            {
                store.CheckUnit(c, t, archiveId, archiveUnitId);
                return Db.Rows(c, t, sql, ps.ToArray()).Select(r => new EID(Location, archiveId, archiveUnitId, Db.S(r, "docid"))).ToList();
            });
            truncated = maxCount >= 0 && eids.Count > maxCount;
            return truncated ? eids.Take(maxCount).ToList() : eids;
        }

        private static string Condition(SearchParam sp, int i, List<P> ps, string valueTable)
        {
            if (sp == null || string.IsNullOrEmpty(sp.Name))
            {
                throw new ArgumentException("A search parameter needs a field name.");
            }
            string expr;
            if (string.Equals(sp.Name, "docid", StringComparison.OrdinalIgnoreCase))
            {
                expr = "d.docid";
            }
            else
            {
                ps.Add(P.Str("n" + i, sp.Name));
                expr = "(SELECT v.value FROM " + valueTable + " v WHERE v.archive_id = d.archive_id AND v.unit_id = d.unit_id AND v.docid = d.docid"
                    + " AND v.version = d.current_version AND v.con_id = '' AND lower(v.name) = lower(@n" + i + "))";
            }
            object value = sp.Value;
            bool numeric = value is int || value is long || value is short || value is decimal || value is double || value is float;
            Func<object, int, string> param = (v, k) =>
            {
                string name = "v" + i + "_" + k;
                if (numeric)
                {
                    ps.Add(new P(name, DbType.Decimal, Convert.ToDecimal(v, CultureInfo.InvariantCulture)));
                }
                else
                {
                    ps.Add(P.Str(name, ValueCodec.Encode(v)));
                }
                return "@" + name;
            };
            string left = numeric ? "CAST(" + expr + " AS numeric)" : expr;
            string cond;
            switch (sp.SearchOp)
            {
                case SearchOperator.Equal: cond = left + " = " + param(value, 0); break;
                case SearchOperator.NotEquals: cond = left + " IS DISTINCT FROM " + param(value, 0); break;
                case SearchOperator.Like:
                    cond = expr + " LIKE " + param(Convert.ToString(value, CultureInfo.InvariantCulture).Replace('*', '%'), 0);
                    break;
                case SearchOperator.IsNull: cond = expr + " IS NULL"; break;
                case SearchOperator.Greater: cond = left + " > " + param(value, 0); break;
                case SearchOperator.GreaterOrEqual: cond = left + " >= " + param(value, 0); break;
                case SearchOperator.Less: cond = left + " < " + param(value, 0); break;
                case SearchOperator.LessOrEqual: cond = left + " <= " + param(value, 0); break;
                case SearchOperator.In:
                case SearchOperator.NotIn:
                case SearchOperator.Between:
                    List<object> items = value is IEnumerable && !(value is string) ? ((IEnumerable)value).Cast<object>().ToList() : new List<object> { value };
                    if (items.Count > 0)
                    {
                        numeric = items[0] is int || items[0] is long || items[0] is short || items[0] is decimal || items[0] is double;
                        left = numeric ? "CAST(" + expr + " AS numeric)" : expr;
                    }
                    if (sp.SearchOp == SearchOperator.Between)
                    {
                        if (items.Count != 2)
                        {
                            throw new ArgumentException(string.Format("Between on '{0}' needs two values.", sp.Name));
                        }
                        cond = left + " BETWEEN " + param(items[0], 0) + " AND " + param(items[1], 1);
                    }
                    else
                    {
                        string list = items.Count == 0 ? "NULL" : string.Join(", ", items.Select((v, k) => param(v, k)));
                        cond = left + (sp.SearchOp == SearchOperator.NotIn ? " NOT IN (" : " IN (") + list + ")";
                    }
                    break;
                default:
                    throw new NotSupportedException(string.Format("The archive server stand-in does not support the search operator {0}.", sp.SearchOp));
            }
            return sp.Not ? "NOT (" + cond + ")" : cond;
        }

        public IContent RetrieveContent(short archiveId, short archiveUnitId, string conId)
        {
            return Run(archiveId, false, (c, t) =>
            {
                EID owner;
                int version;
                StubContent content = store.LoadLatestContent(c, t, archiveId, archiveUnitId, conId, out owner, out version);
                if (content == null)
                {
                    throw new DocumentNotFoundException(this, string.Format("{0}.{1} content {2}", archiveId, archiveUnitId, conId));
                }
                return (IContent)content;
            });
        }

        /// <summary>The index values of the document's current version, overlaid by those of the content.</summary>
        public IDictionary<string, object> RetrieveMetaData(EID eid, string conId)
        {
            IDocument doc = Retrieve(eid);
            IContent content = doc.GetContentByID(conId);
            if (content == null)
            {
                throw new ArgumentException(string.Format("Document {0} has no content '{1}'.", eid, conId), nameof(conId));
            }
            Dictionary<string, object> result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, IDescValue> pair in doc.UserProps.Concat(content.UserProps))
            {
                result[pair.Key] = pair.Value == null ? null : pair.Value.Value;
            }
            return result;
        }

        /// <summary>The stored file; read through the caller's connection when one was set, so files of its open transaction are found.</summary>
        public FileOut GetFile(FileID id)
        {
            if (external.Count > 0)
            {
                KeyValuePair<NorneniaDBConnection, IDbTransaction> ext = external.Values.First();
                return store.OpenFile(ext.Key, ext.Value, id);
            }
            using (NorneniaDBConnection con = server.OpenConnection())
            {
                return store.OpenFile(con, null, id);
            }
        }

        public IList<IDocumentDescription> VersionListDesc(EID eid)
        {
            return Run(eid.Archive, false, (c, t) => store.LoadVersions(c, t, eid, false, User).Cast<IDocumentDescription>().ToList());
        }

        public IList<IDocument> VersionListAll(EID eid)
        {
            return Run(eid.Archive, false, (c, t) => store.LoadVersions(c, t, eid, true, User).Cast<IDocument>().ToList());
        }

        public bool HasExtension(EID eid, ExtensionType type)
        {
            return Retrieve(eid).Contents.Any(c => c.FindExtByType(type) != null);
        }

        // ---------------------------------------------------------------- writing

        public IDocument DocTemplate(short archiveId, short archiveUnitId)
        {
            Run(archiveId, false, (c, t) => { store.CheckUnit(c, t, archiveId, archiveUnitId); return 0; });
            StubDocument doc = new StubDocument(new EID(Location, archiveId, archiveUnitId));
            doc.ContentsLoaded = true;
            return doc;
        }

        public IContent ConTemplate(short archiveId, short archiveUnitId)
        {
            Run(archiveId, false, (c, t) => { store.CheckUnit(c, t, archiveId, archiveUnitId); return 0; });
            return new StubContent();
        }

        public IExtension ExtTemplate()
        {
            return new StubExtension();
        }

        public EID Archive(IDocument document)
        {
            StubDocument doc = AsStub(document);
            return Run(doc.Archive, true, (c, t) => store.Store(c, t, doc, User, UserMachine, RawMode));
        }

        private static StubDocument AsStub(IDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            StubDocument doc = document as StubDocument;
            if (doc == null)
            {
                throw new ArgumentException("Documents must come from DocTemplate or Retrieve of this archive server.", nameof(document));
            }
            return doc;
        }

        /// <summary>
        /// Stores a new version of the document with the index values (and retention) of
        /// <paramref name="changedDescription"/> (may be null) and the contents replaced as listed.
        /// </summary>
        public void ChangeDoc(EID eid, IDocument changedDescription, ContentChange[] contentChanges)
        {
            Run(eid.Archive, (c, t) =>
            {
                StubDocument doc = store.Load(c, t, eid, 0, true, User);
                if (changedDescription != null)
                {
                    foreach (KeyValuePair<string, IDescValue> pair in changedDescription.UserProps)
                    {
                        IDescValue v = pair.Value;
                        doc.Fields[pair.Key] = new DescValue(pair.Key, v == null ? null : v.Value, v == null ? typeof(object) : v.Type);
                    }
                    doc.ExplicitRetentionTimeMonths = changedDescription.ExplicitRetentionTimeMonths;
                    doc.ExplicitRetentionDate = changedDescription.ExplicitRetentionDate;
                    doc.ExplicitStorageSchemeId = changedDescription.ExplicitStorageSchemeId;
                }
                foreach (ContentChange change in contentChanges ?? new ContentChange[0])
                {
                    StubContent content = doc.GetContentByID(change.ConId) as StubContent;
                    if (content == null)
                    {
                        throw new ArgumentException(string.Format("Document {0} has no content '{1}'.", eid, change.ConId), nameof(contentChanges));
                    }
                    INorneniaFileInfo file = change.Content == null ? null : change.Content.ContentFile;
                    if (file == null)
                    {
                        throw new ArgumentException(string.Format("The change of content '{0}' carries no file.", change.ConId), nameof(contentChanges));
                    }
                    content.StubFile.SetServerFile(file);
                }
                store.Store(c, t, doc, User, UserMachine, RawMode);
            });
        }

        public void SetExtension(short archiveId, short archiveUnitId, string conId, IExtension extension)
        {
            StubExtension ext = extension as StubExtension;
            if (ext == null)
            {
                throw new ArgumentException("Extensions must come from ExtTemplate of this archive server.", nameof(extension));
            }
            Run(archiveId, (c, t) =>
            {
                EID owner;
                int version;
                StubContent content = store.LoadLatestContent(c, t, archiveId, archiveUnitId, conId, out owner, out version);
                if (content == null)
                {
                    throw new DocumentNotFoundException(this, string.Format("{0}.{1} content {2}", archiveId, archiveUnitId, conId));
                }
                DocumentStore.CheckNotLockedByOther(store.RequireDocRow(c, t, owner, true), owner, User);
                store.SaveExtension(c, t, archiveId, archiveUnitId, conId, content.ConVersion, ext);
            });
        }

        /// <summary>A new content for the unit with the file, fields and (if asked) extensions of <paramref name="content"/>; stored files are shared, not copied.</summary>
        public IContent CopyContent(IContent content, short archiveId, short archiveUnitId, bool copyExtensions)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            StubContent copy = (StubContent)ConTemplate(archiveId, archiveUnitId);
            copy.StubFile.SetServerFile(content.File);
            copy.ContentType = content.ContentType;
            copy.EformType = content.EformType;
            copy.ColdformFile = content.ColdformFile;
            copy.OcrReference = content.OcrReference;
            copy.Action = content.Action;
            copy.ActionParam = content.ActionParam;
            copy.Fields.CopyFrom(content.UserProps);
            if (copyExtensions && content.Extensions != null)
            {
                foreach (IExtension ext in content.Extensions)
                {
                    StubExtension e = new StubExtension();
                    e.ExType = ext.ExType;
                    e.StubFile.SetServerFile(ext.File);
                    copy.Extensions.Add(e);
                }
            }
            return copy;
        }

        public EID CopyDocument(EID source, short archiveId, short archiveUnitId, IEnumerable<DescValue> descValues, DocumentArchiveOptions options)
        {
            IDocument src = Retrieve(source);
            StubDocument doc = (StubDocument)DocTemplate(archiveId, archiveUnitId);
            doc.Fields.CopyFrom(src.UserProps);
            foreach (DescValue v in descValues ?? Enumerable.Empty<DescValue>())
            {
                doc.Fields[v.Name] = new DescValue(v.Name, v.Value, v.Type);
            }
            foreach (IContent content in src.Contents)
            {
                doc.Contents.Add(CopyContent(content, archiveId, archiveUnitId, true));
            }
            doc.ExplicitRetentionTimeMonths = options != null && options.ExplicitRetentionTimeMonths.HasValue ? options.ExplicitRetentionTimeMonths : src.ExplicitRetentionTimeMonths;
            doc.ExplicitRetentionDate = src.ExplicitRetentionDate;
            doc.ExplicitStorageSchemeId = options != null ? options.ExplicitStorageSchemeId : src.ExplicitStorageSchemeId;
            return Archive(doc);
        }

        /// <summary>
        /// Sets the document's retention (when given) and storage scheme, writes <paramref name="additions"/>
        /// into its current version and, when <paramref name="versions"/> is given, keeps only those versions.
        /// </summary>
        public EID RewriteDocument(EID eid, IList<int> versions, int? retentionTimeMonths, int storageSchemeId, IEnumerable<DescValue> additions)
        {
            Run(eid.Archive, (c, t) =>
            {
                Dictionary<string, object> row = store.RequireDocRow(c, t, eid, true);
                DocumentStore.CheckNotLockedByOther(row, eid, User);
                int current = Db.I(row, "current_version");
                Db.Execute(c, t, "UPDATE " + server.T("document") + " SET retention_months = COALESCE(@rm, retention_months), storage_scheme = @ss"
                    + " WHERE archive_id = @a AND unit_id = @u AND docid = @d",
                    P.Int("rm", retentionTimeMonths), P.Int("ss", storageSchemeId), P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID));
                foreach (DescValue v in additions ?? Enumerable.Empty<DescValue>())
                {
                    Type type = v.Type == typeof(object) && v.Value != null ? v.Value.GetType() : v.Type;
                    Db.Execute(c, t, "INSERT INTO " + server.T("value") + " (archive_id, unit_id, docid, version, con_id, name, type_name, value) VALUES (@a, @u, @d, @v, '', @n, @tn, @val)"
                        + " ON CONFLICT (archive_id, unit_id, docid, version, con_id, name) DO UPDATE SET type_name = EXCLUDED.type_name, value = EXCLUDED.value",
                        P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID), P.Int("v", current), P.Str("n", v.Name),
                        P.Str("tn", ValueCodec.NameOf(type)), P.Str("val", ValueCodec.Encode(v.Value)));
                }
                if (versions != null)
                {
                    RemoveVersions(c, t, eid, current, versions);
                }
            });
            return eid;
        }

        public void CleanVersion(EID eid, IEnumerable<int> keepVersions)
        {
            Run(eid.Archive, (c, t) =>
            {
                Dictionary<string, object> row = store.RequireDocRow(c, t, eid, true);
                DocumentStore.CheckNotLockedByOther(row, eid, User);
                RemoveVersions(c, t, eid, Db.I(row, "current_version"), keepVersions ?? Enumerable.Empty<int>());
            });
        }

        /// <summary>Removes every version except the current one and those listed (0 = current), with the files only they used.</summary>
        private void RemoveVersions(NorneniaDBConnection c, IDbTransaction t, EID eid, int current, IEnumerable<int> keepVersions)
        {
            HashSet<int> keep = new HashSet<int>(keepVersions.Select(v => v == 0 ? current : v)) { current };
            List<int> drop = Db.Rows(c, t, "SELECT version FROM " + server.T("version") + " WHERE archive_id = @a AND unit_id = @u AND docid = @d",
                P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID)).Select(r => Db.I(r, "version")).Where(v => !keep.Contains(v)).ToList();
            if (drop.Count == 0)
            {
                return;
            }
            List<long> files = store.DocumentFiles(c, t, eid, drop).Select(r => Db.L(r, "file_id")).ToList();
            List<P> ps = new List<P> { P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID) };
            Db.Execute(c, t, "DELETE FROM " + server.T("version") + " WHERE archive_id = @a AND unit_id = @u AND docid = @d AND version IN ("
                + Db.InList("v", drop.Select(v => (long)v), ps) + ")", ps.ToArray());
            store.RemoveUnusedFiles(c, t, files);
        }

        // ---------------------------------------------------------------- check-out and life cycle

        /// <summary>
        /// Checks the document out to the session user: CheckedOutToMe when it was free or already the user's,
        /// CheckedOutBy (and no change) when another user holds it. The anonymous session cannot check out.
        /// </summary>
        public CheckOutStatus CheckOut(EID eid)
        {
            if (User == null)
            {
                throw new InvalidOperationException("The anonymous server session cannot check documents out.");
            }
            return Run(eid.Archive, true, (c, t) =>
            {
                Dictionary<string, object> row = store.RequireDocRow(c, t, eid, true);
                CheckOutStatus status = DocumentStore.StatusFor(row, User);
                if (status == CheckOutStatus.CheckedIn)
                {
                    Db.Execute(c, t, "UPDATE " + server.T("document") + " SET checkout_user = @cu, checkout_user_id = @ci, checkout_machine = @cm, checkout_date = @cd"
                        + " WHERE archive_id = @a AND unit_id = @u AND docid = @d",
                        P.Str("cu", User.Name), P.Int("ci", User.Id), P.Str("cm", UserMachine), P.Date("cd", DateTime.Now),
                        P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID));
                    status = CheckOutStatus.CheckedOutToMe;
                }
                return status;
            });
        }

        /// <summary>Releases the check-out; only its holder or the anonymous server session may. A free document stays as it is.</summary>
        public void CheckIn(EID eid)
        {
            Run(eid.Archive, (c, t) =>
            {
                Dictionary<string, object> row = store.RequireDocRow(c, t, eid, true);
                if (DocumentStore.StatusFor(row, User) == CheckOutStatus.CheckedIn)
                {
                    return;
                }
                DocumentStore.CheckNotLockedByOther(row, eid, User);
                Db.Execute(c, t, "UPDATE " + server.T("document") + " SET checkout_user = NULL, checkout_user_id = NULL, checkout_machine = NULL, checkout_date = NULL"
                    + " WHERE archive_id = @a AND unit_id = @u AND docid = @d", P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID));
            });
        }

        public void DeleteLogical(EID eid)
        {
            SetDeletedState(eid, 1);
        }

        public void RestoreLogical(EID eid)
        {
            SetDeletedState(eid, 0);
        }

        private void SetDeletedState(EID eid, short state)
        {
            Run(eid.Archive, (c, t) =>
            {
                DocumentStore.CheckNotLockedByOther(store.RequireDocRow(c, t, eid, true), eid, User);
                Db.Execute(c, t, "UPDATE " + server.T("document") + " SET deleted_state = @s WHERE archive_id = @a AND unit_id = @u AND docid = @d",
                    new P("s", DbType.Int16, state), P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID));
                RecordRecycleBin(c, t, eid, state);
            });
        }

        /// <summary>Removes the document, all its versions and the files only it used. Refused while another user has it checked out or while it is under retention.</summary>
        public void Delete(EID eid)
        {
            Run(eid.Archive, (c, t) =>
            {
                Dictionary<string, object> row = store.RequireDocRow(c, t, eid, true);
                DocumentStore.CheckNotLockedByOther(row, eid, User);
                CheckRetention(row, eid);
                store.DeleteDocument(c, t, eid);
            });
        }

        public int Purge(EID eid)
        {
            return Purge(eid, null, null);
        }

        public int Purge(EID eid, Func<PurgeFileInfo, bool> onPurgeFile, DateTime? lastModified)
        {
            return Run(eid.Archive, true, (c, t) =>
            {
                Dictionary<string, object> row = store.DocRow(c, t, eid, true);
                if (row == null)
                {
                    return -1;
                }
                DocumentStore.CheckNotLockedByOther(row, eid, User);
                if (lastModified.HasValue)
                {
                    DateTime modified = Convert.ToDateTime(Db.Scalar(c, t, "SELECT modified_date FROM " + server.T("version")
                        + " WHERE archive_id = @a AND unit_id = @u AND docid = @d AND version = @v",
                        P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID), P.Int("v", Db.I(row, "current_version"))));
                    if (modified > lastModified.Value)
                    {
                        throw new DocumentIsModifiedException(eid.TextEid, modified);
                    }
                }
                CheckRetention(row, eid);
                if (onPurgeFile != null)
                {
                    foreach (Dictionary<string, object> file in store.DocumentFiles(c, t, eid, null))
                    {
                        if (!onPurgeFile(new PurgeFileInfo(new FileID(Db.L(file, "file_id")), Db.L(file, "file_size"), Db.NDate(file, "created").Value, null)))
                        {
                            throw new UserAbortException(string.Format("Purging document {0} was stopped.", eid));
                        }
                    }
                }
                return store.DeleteDocument(c, t, eid);
            });
        }

        private static void CheckRetention(Dictionary<string, object> row, EID eid)
        {
            DateTime? until = Db.NDate(row, "retention_date");
            int? months = Db.NInt(row, "retention_months");
            if (months.HasValue)
            {
                DateTime byMonths = Db.NDate(row, "creation_date").Value.AddMonths(months.Value);
                until = until.HasValue && until.Value > byMonths ? until : byMonths;
            }
            if (until.HasValue && until.Value > DateTime.Now)
            {
                throw new DocumentIsProtectedException(eid.TextEid, until.Value);
            }
        }

        public void WriteLogEntry(EID eid, Nornenia.Audit.AuditLogEntry entry, bool success)
        {
            if (eid == null)
            {
                throw new ArgumentNullException(nameof(eid));
            }
            Run(eid.Archive, (c, t) => Db.Execute(c, t, "INSERT INTO " + server.T("audit") + " (archive_id, unit_id, docid, user_name, action, entry, success, logged)"
                + " VALUES (@a, @u, @d, @un, @ac, @en, @ok, @at)",
                P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID), P.Str("un", User == null ? null : User.Name),
                P.Str("ac", entry == null ? null : entry.Action), P.Str("en", entry == null ? null : entry.ToString()), P.Bool("ok", success), P.Date("at", DateTime.Now)));
        }

        // ---------------------------------------------------------------- database connections

        public NorneniaDBConnection GetDbConnection(short archiveId)
        {
            Run(archiveId, false, (c, t) => ArchiveRow(c, t, archiveId));
            return server.OpenConnection();
        }

        /// <summary>Later calls for the archive run in the caller's connection and transaction; a null connection ends that.</summary>
        public void SetDbConnection(short archiveId, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            if (connection == null)
            {
                external.Remove(archiveId);
                return;
            }
            external[archiveId] = new KeyValuePair<NorneniaDBConnection, IDbTransaction>(connection, transaction);
        }
    }
}
