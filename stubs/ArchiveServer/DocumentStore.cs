// Stand-in for the archive server (stubs/ArchiveServer): reading and writing documents, versions,
// contents, extensions, index values and files in the stand-in tables and the content folder.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Nornenia.Archive;
using Nornenia.Archive.API;
using static Nornenia.DB.DBAccess;

namespace Nornenia.ArchiveServer.Stub
{
    internal partial class DocumentStore
    {
        private readonly ArchiveServer server;

        public DocumentStore(ArchiveServer server)
        {
            this.server = server;
        }

        private string T(string table)
        {
            return server.T(table);
        }

        private static P[] Key(EID eid)
        {
            return new[] { P.Short("a", eid.Archive), P.Short("u", eid.ArchiveUnit), P.Str("d", eid.DocID) };
        }

        private static P[] Key(EID eid, params P[] more)
        {
            return Key(eid).Concat(more).ToArray();
        }

        private const string KeyWhere = " WHERE archive_id = @a AND unit_id = @u AND docid = @d";

        public void CheckUnit(NorneniaDBConnection con, IDbTransaction t, short archiveId, short unitId)
        {
            if (Db.Scalar(con, t, "SELECT 1 FROM " + T("unit") + " WHERE archive_id = @a AND unit_id = @u", P.Short("a", archiveId), P.Short("u", unitId)) == null)
            {
                throw new ArgumentException(string.Format("The archive unit {0}.{1} does not exist.", archiveId, unitId));
            }
        }

        /// <summary>The document row, or null; <paramref name="forUpdate"/> locks it until the transaction ends.</summary>
        public Dictionary<string, object> DocRow(NorneniaDBConnection con, IDbTransaction t, EID eid, bool forUpdate)
        {
            if (eid == null || string.IsNullOrEmpty(eid.DocID))
            {
                throw new ArgumentException("An EID with a document id is needed.", nameof(eid));
            }
            List<Dictionary<string, object>> rows = Db.Rows(con, t, "SELECT * FROM " + T("document") + KeyWhere + (forUpdate ? " FOR UPDATE" : ""), Key(eid));
            return rows.Count == 0 ? null : rows[0];
        }

        public Dictionary<string, object> RequireDocRow(NorneniaDBConnection con, IDbTransaction t, EID eid, bool forUpdate)
        {
            Dictionary<string, object> row = DocRow(con, t, eid, forUpdate);
            if (row == null)
            {
                throw new DocumentNotFoundException(this, eid.TextEid);
            }
            return row;
        }

        /// <summary>Refuses a change of a document that another user has checked out; the anonymous server session may change any.</summary>
        public static void CheckNotLockedByOther(Dictionary<string, object> docRow, EID eid, PAUser user)
        {
            int? holder = Db.NInt(docRow, "checkout_user_id");
            if (holder.HasValue && user != null && holder.Value != user.Id)
            {
                throw new InvalidOperationException(string.Format("Document {0} is checked out by {1} on {2}.",
                    eid, Db.S(docRow, "checkout_user"), Db.S(docRow, "checkout_machine")));
            }
        }

        public static CheckOutStatus StatusFor(Dictionary<string, object> docRow, PAUser user)
        {
            int? holder = Db.NInt(docRow, "checkout_user_id");
            if (!holder.HasValue)
            {
                return CheckOutStatus.CheckedIn;
            }
            return user != null && user.Id == holder.Value ? CheckOutStatus.CheckedOutToMe : CheckOutStatus.CheckedOutBy;
        }

        // ---------------------------------------------------------------- reading

        /// <summary>
        /// The document in <paramref name="version"/> (0 = current), with its contents when asked. A missing
        /// document or version throws DocumentNotFoundException.
        /// </summary>
        public StubDocument Load(NorneniaDBConnection con, IDbTransaction t, EID eid, int version, bool withContents, PAUser user)
        {
            Dictionary<string, object> doc = RequireDocRow(con, t, eid, false);
            int current = Db.I(doc, "current_version");
            int wanted = version == 0 ? current : version;
            List<Dictionary<string, object>> versions = Db.Rows(con, t, "SELECT * FROM " + T("version") + KeyWhere + " AND version = @v", Key(eid, P.Int("v", wanted)));
            if (versions.Count == 0)
            {
                throw new DocumentNotFoundException(this, eid.TextEid + " version " + wanted);
            }
            return Build(con, t, eid, doc, versions[0], withContents, user);
        }

        /// <summary>Every stored version of the document, oldest first.</summary>
        public List<StubDocument> LoadVersions(NorneniaDBConnection con, IDbTransaction t, EID eid, bool withContents, PAUser user)
        {
            Dictionary<string, object> doc = RequireDocRow(con, t, eid, false);
            return Db.Rows(con, t, "SELECT * FROM " + T("version") + KeyWhere + " ORDER BY version", Key(eid))
                .Select(v => Build(con, t, eid, doc, v, withContents, user)).ToList();
        }

        private StubDocument Build(NorneniaDBConnection con, IDbTransaction t, EID eid, Dictionary<string, object> doc, Dictionary<string, object> ver, bool withContents, PAUser user)
        {
            int version = Db.I(ver, "version");
            StubDocument d = new StubDocument(new EID(server.Location, eid.Archive, eid.ArchiveUnit, eid.DocID));
            d.Version = version;
            d.CurrentVersion = Db.I(doc, "current_version");
            d.DocumentType = (DocumentType)Db.I(doc, "doc_type");
            d.Creator = Db.S(doc, "creator");
            d.DocCreatorId = Db.NInt(doc, "creator_id");
            d.CreationDate = Db.NDate(doc, "creation_date").Value;
            d.CheckOutUser = Db.S(doc, "checkout_user");
            d.CheckOutUserId = Db.NInt(doc, "checkout_user_id");
            d.CheckOutMachine = Db.S(doc, "checkout_machine");
            d.CheckOutDate = Db.NDate(doc, "checkout_date");
            d.CheckOutStatus = StatusFor(doc, user);
            d.DeletedState = Db.Sh(doc, "deleted_state");
            d.ExplicitRetentionTimeMonths = Db.NInt(doc, "retention_months");
            d.ExplicitRetentionDate = Db.NDate(doc, "retention_date");
            d.ExplicitStorageSchemeId = Db.I(doc, "storage_scheme");
            d.LastModifiedUser = Db.S(ver, "modified_user");
            d.LastModifiedId = Db.NInt(ver, "modified_id");
            d.LastModifiedMachine = Db.S(ver, "modified_machine");
            d.LastModifiedDate = Db.NDate(ver, "modified_date").Value;

            Dictionary<string, FieldDictionary> values = LoadValues(con, t, eid, version);
            FieldDictionary docValues;
            if (values.TryGetValue(string.Empty, out docValues))
            {
                d.Fields.CopyFrom(docValues);
            }

            if (withContents)
            {
                foreach (StubContent c in LoadContents(con, t, eid, version))
                {
                    FieldDictionary conValues;
                    if (values.TryGetValue(c.ConId, out conValues))
                    {
                        c.Fields.CopyFrom(conValues);
                    }
                    c.MarkStored();
                    d.Contents.Add(c);
                }
                d.ContentsLoaded = true;
            }
            else
            {
                d.StoredContentCount = Convert.ToInt32(Db.Scalar(con, t, "SELECT count(*) FROM " + T("content") + KeyWhere + " AND version = @v", Key(eid, P.Int("v", version))));
            }
            d.MarkStored();
            return d;
        }

        private Dictionary<string, FieldDictionary> LoadValues(NorneniaDBConnection con, IDbTransaction t, EID eid, int version)
        {
            Dictionary<string, FieldDictionary> result = new Dictionary<string, FieldDictionary>(StringComparer.Ordinal);
            foreach (Dictionary<string, object> row in Db.Rows(con, t, "SELECT con_id, name, type_name, value FROM " + T("value") + KeyWhere + " AND version = @v", Key(eid, P.Int("v", version))))
            {
                string conId = Db.S(row, "con_id") ?? string.Empty;
                FieldDictionary fields;
                if (!result.TryGetValue(conId, out fields))
                {
                    fields = new FieldDictionary();
                    result[conId] = fields;
                }
                string name = Db.S(row, "name");
                Type type = ValueCodec.TypeOf(Db.S(row, "type_name"));
                fields[name] = new DescValue(name, ValueCodec.Decode((string)row["value"], type), type);
            }
            return result;
        }

        private List<StubContent> LoadContents(NorneniaDBConnection con, IDbTransaction t, EID eid, int version)
        {
            List<StubContent> contents = Db.Rows(con, t, "SELECT c.*, f.file_name, f.file_size FROM " + T("content") + " c JOIN " + T("file") + " f ON f.file_id = c.file_id"
                + " WHERE c.archive_id = @a AND c.unit_id = @u AND c.docid = @d AND c.version = @v ORDER BY c.con_order, c.con_id", Key(eid, P.Int("v", version)))
                .Select(row => ContentFromRow(row)).ToList();
            foreach (StubContent c in contents)
            {
                LoadExtensions(con, t, eid.Archive, eid.ArchiveUnit, c);
            }
            return contents;
        }

        internal StubContent ContentFromRow(Dictionary<string, object> row)
        {
            StubContent c = new StubContent();
            c.ConId = Db.S(row, "con_id");
            c.ConVersion = Db.I(row, "con_version");
            c.Order = Db.I(row, "con_order");
            c.StubFile.Load(Db.L(row, "file_id"), Db.S(row, "file_name"), Db.L(row, "file_size"));
            c.Creator = Db.S(row, "creator");
            c.CreatorId = Db.NInt(row, "creator_id");
            c.CreationDate = Db.NDate(row, "creation_date").Value;
            c.LastModifiedUser = Db.S(row, "modified_user");
            c.LastModifiedId = Db.NInt(row, "modified_id");
            c.LastModifiedMachine = Db.S(row, "modified_machine");
            c.LastModifiedDate = Db.NDate(row, "modified_date").Value;
            c.ContentType = (ContentType)Db.I(row, "content_type");
            c.EformType = (EFormType)Db.I(row, "eform_type");
            c.ColdformFile = Db.I(row, "coldform_file");
            c.OcrReference = Db.S(row, "ocr_reference");
            c.Action = (ConRetrieveActions)Db.I(row, "action");
            c.ActionParam = Db.S(row, "action_param");
            c.MarkStored();
            return c;
        }

        internal void LoadExtensions(NorneniaDBConnection con, IDbTransaction t, short archiveId, short unitId, StubContent c)
        {
            foreach (Dictionary<string, object> row in Db.Rows(con, t, "SELECT e.ex_type, e.file_id, f.file_name, f.file_size FROM " + T("extension") + " e JOIN " + T("file")
                + " f ON f.file_id = e.file_id WHERE e.archive_id = @a AND e.unit_id = @u AND e.con_id = @c AND e.con_version = @cv ORDER BY e.ex_type",
                P.Short("a", archiveId), P.Short("u", unitId), P.Str("c", c.ConId), P.Int("cv", c.ConVersion)))
            {
                StubExtension ext = new StubExtension();
                ext.ExType = (ExtensionType)Db.I(row, "ex_type");
                ext.StubFile.Load(Db.L(row, "file_id"), Db.S(row, "file_name"), Db.L(row, "file_size"));
                c.Extensions.Add(ext);
            }
        }

        /// <summary>The newest stored state of a content of the unit, or null.</summary>
        public StubContent LoadLatestContent(NorneniaDBConnection con, IDbTransaction t, short archiveId, short unitId, string conId, out EID owner, out int version)
        {
            List<Dictionary<string, object>> rows = Db.Rows(con, t, "SELECT c.*, f.file_name, f.file_size FROM " + T("content") + " c JOIN " + T("file") + " f ON f.file_id = c.file_id"
                + " WHERE c.archive_id = @a AND c.unit_id = @u AND c.con_id = @c ORDER BY c.con_version DESC, c.version DESC LIMIT 1",
                P.Short("a", archiveId), P.Short("u", unitId), P.Str("c", conId));
            owner = null;
            version = 0;
            if (rows.Count == 0)
            {
                return null;
            }
            owner = new EID(server.Location, archiveId, unitId, Db.S(rows[0], "docid"));
            version = Db.I(rows[0], "version");
            StubContent c = ContentFromRow(rows[0]);
            LoadExtensions(con, t, archiveId, unitId, c);
            FieldDictionary values;
            if (LoadValues(con, t, owner, version).TryGetValue(conId, out values))
            {
                c.Fields.CopyFrom(values);
            }
            c.MarkStored();
            return c;
        }

        // ---------------------------------------------------------------- writing

        /// <summary>
        /// Stores the document: a template becomes a new document (version 1), a document read from the
        /// server becomes a new version of it. Contents keep their ids; a content whose file was replaced
        /// gets a new content version. The in-memory document is updated to the stored state.
        /// </summary>
        public EID Store(NorneniaDBConnection con, IDbTransaction t, StubDocument doc, PAUser user, string machine, bool rawMode)
        {
            CheckUnit(con, t, doc.Archive, doc.ArchiveUnit);
            DateTime now = DateTime.Now;
            string userName = user == null ? null : user.Name;
            int? userId = user == null ? (int?)null : user.Id;
            DateTime modified = rawMode && doc.LastModifiedDate != default(DateTime) ? doc.LastModifiedDate : now;
            string modifiedUser = rawMode && doc.LastModifiedUser != null ? doc.LastModifiedUser : userName;
            string modifiedMachine = rawMode && doc.LastModifiedMachine != null ? doc.LastModifiedMachine : machine;

            EID eid;
            int version;
            Dictionary<string, StubContent> previous = new Dictionary<string, StubContent>(StringComparer.Ordinal);
            if (doc.IsTemplate)
            {
                string docId = Convert.ToString(Db.Scalar(con, t, "SELECT nextval('" + T("docid_seq") + "')"), CultureInfo.InvariantCulture);
                eid = new EID(server.Location, doc.Archive, doc.ArchiveUnit, docId);
                version = 1;
                DateTime created = rawMode && doc.CreationDate != default(DateTime) ? doc.CreationDate : now;
                Db.Execute(con, t, "INSERT INTO " + T("document") + " (archive_id, unit_id, docid, current_version, doc_type, creator, creator_id, creation_date,"
                    + " retention_months, retention_date, storage_scheme) VALUES (@a, @u, @d, 1, @type, @creator, @creatorId, @created, @rm, @rd, @ss)",
                    Key(eid, P.Int("type", (int)doc.DocumentType), P.Str("creator", rawMode && doc.Creator != null ? doc.Creator : userName),
                        P.Int("creatorId", rawMode && doc.DocCreatorId.HasValue ? doc.DocCreatorId : userId), P.Date("created", created),
                        P.Int("rm", doc.ExplicitRetentionTimeMonths), P.Date("rd", doc.ExplicitRetentionDate), P.Int("ss", doc.ExplicitStorageSchemeId)));
                doc.Creator = rawMode && doc.Creator != null ? doc.Creator : userName;
                doc.DocCreatorId = rawMode && doc.DocCreatorId.HasValue ? doc.DocCreatorId : userId;
                doc.CreationDate = created;
            }
            else
            {
                eid = new EID(server.Location, doc.Archive, doc.ArchiveUnit, doc.DocID);
                Dictionary<string, object> row = RequireDocRow(con, t, eid, true);
                CheckNotLockedByOther(row, eid, user);
                int current = Db.I(row, "current_version");
                version = current + 1;
                foreach (StubContent c in LoadContents(con, t, eid, current))
                {
                    previous[c.ConId] = c;
                }
                Db.Execute(con, t, "UPDATE " + T("document") + " SET current_version = @v, retention_months = @rm, retention_date = @rd, storage_scheme = @ss" + KeyWhere,
                    Key(eid, P.Int("v", version), P.Int("rm", doc.ExplicitRetentionTimeMonths), P.Date("rd", doc.ExplicitRetentionDate), P.Int("ss", doc.ExplicitStorageSchemeId)));
            }

            Db.Execute(con, t, "INSERT INTO " + T("version") + " (archive_id, unit_id, docid, version, modified_user, modified_id, modified_machine, modified_date)"
                + " VALUES (@a, @u, @d, @v, @mu, @mi, @mm, @md)",
                Key(eid, P.Int("v", version), P.Str("mu", modifiedUser), P.Int("mi", userId), P.Str("mm", modifiedMachine), P.Date("md", modified)));
            InsertValues(con, t, eid, version, string.Empty, doc.Fields);

            int order = 0;
            foreach (IContent item in doc.Contents)
            {
                StubContent c = item as StubContent;
                if (c == null)
                {
                    throw new ArgumentException("Contents must come from ConTemplate, CopyContent or a document of this server.");
                }
                StubContent before = null;
                if (!string.IsNullOrEmpty(c.ConId))
                {
                    previous.TryGetValue(c.ConId, out before);
                }
                bool newFile = before == null || c.StubFile.Changed;
                if (before == null)
                {
                    c.ConId = Convert.ToString(Db.Scalar(con, t, "SELECT nextval('" + T("conid_seq") + "')"), CultureInfo.InvariantCulture);
                    c.ConVersion = 1;
                    c.Creator = userName;
                    c.CreatorId = userId;
                    c.CreationDate = now;
                }
                else if (newFile)
                {
                    c.ConVersion = before.ConVersion + 1;
                }
                if (!c.StubFile.IsSet)
                {
                    throw new ArgumentException(string.Format("Content {0} of document {1} has no file.", c.ConId, eid));
                }
                long fileId = newFile ? StoreFile(con, t, c.StubFile, eid.Archive, eid.ArchiveUnit) : c.StubFile.Id.Id;
                if (newFile || c.Changed || before == null)
                {
                    c.LastModifiedUser = modifiedUser;
                    c.LastModifiedId = userId;
                    c.LastModifiedMachine = modifiedMachine;
                    c.LastModifiedDate = modified;
                }
                if (c.Order == 0 && before == null)
                {
                    c.Order = ++order;
                }
                else
                {
                    order = Math.Max(order, c.Order);
                }
                Db.Execute(con, t, "INSERT INTO " + T("content") + " (archive_id, unit_id, docid, version, con_id, con_version, con_order, file_id, creator, creator_id,"
                    + " creation_date, modified_user, modified_id, modified_machine, modified_date, content_type, eform_type, coldform_file, ocr_reference, action, action_param)"
                    + " VALUES (@a, @u, @d, @v, @c, @cv, @o, @f, @cr, @cri, @cd, @mu, @mi, @mm, @md, @ct, @et, @cf, @ocr, @ac, @ap)",
                    Key(eid, P.Int("v", version), P.Str("c", c.ConId), P.Int("cv", c.ConVersion), P.Int("o", c.Order), P.Long("f", fileId),
                        P.Str("cr", c.Creator), P.Int("cri", c.CreatorId), P.Date("cd", c.CreationDate == default(DateTime) ? now : c.CreationDate),
                        P.Str("mu", c.LastModifiedUser), P.Int("mi", c.LastModifiedId), P.Str("mm", c.LastModifiedMachine),
                        P.Date("md", c.LastModifiedDate == default(DateTime) ? now : c.LastModifiedDate), P.Int("ct", (int)c.ContentType), P.Int("et", (int)c.EformType),
                        P.Int("cf", c.ColdformFile), P.Str("ocr", c.OcrReference), P.Int("ac", (int)c.Action), P.Str("ap", c.ActionParam)));
                InsertValues(con, t, eid, version, c.ConId, c.Fields);
                foreach (IExtension ext in c.Extensions)
                {
                    StubExtension se = ext as StubExtension;
                    if (se == null)
                    {
                        throw new ArgumentException("Extensions must come from ExtTemplate or a content of this server.");
                    }
                    if (newFile || se.StubFile.Changed)
                    {
                        SaveExtension(con, t, eid.Archive, eid.ArchiveUnit, c.ConId, c.ConVersion, se);
                    }
                }
                c.MarkStored();
            }

            doc.Eid = eid;
            doc.Version = version;
            doc.CurrentVersion = version;
            doc.LastModifiedDate = modified;
            doc.LastModifiedUser = modifiedUser;
            doc.LastModifiedMachine = modifiedMachine;
            doc.LastModifiedId = userId;
            doc.ContentsLoaded = true;
            doc.MarkStored();
            return eid;
        }

        private void InsertValues(NorneniaDBConnection con, IDbTransaction t, EID eid, int version, string conId, FieldDictionary fields)
        {
            foreach (KeyValuePair<string, IDescValue> pair in fields)
            {
                object value = pair.Value == null ? null : pair.Value.Value;
                Type type = pair.Value == null || pair.Value.Type == typeof(object) ? (value == null ? typeof(object) : value.GetType()) : pair.Value.Type;
                Db.Execute(con, t, "INSERT INTO " + T("value") + " (archive_id, unit_id, docid, version, con_id, name, type_name, value) VALUES (@a, @u, @d, @v, @c, @n, @tn, @val)",
                    Key(eid, P.Int("v", version), P.Str("c", conId), P.Str("n", pair.Key), P.Str("tn", ValueCodec.NameOf(type)), P.Str("val", ValueCodec.Encode(value))));
            }
        }

        /// <summary>Stores the extension's file (or takes its stored one) as the extension of that type for the content version.</summary>
        public void SaveExtension(NorneniaDBConnection con, IDbTransaction t, short archiveId, short unitId, string conId, int conVersion, StubExtension ext)
        {
            if (!ext.StubFile.IsSet)
            {
                throw new ArgumentException(string.Format("The {0} extension of content {1} has no file.", ext.ExType, conId));
            }
            long fileId = ext.StubFile.Changed && ext.StubFile.ClientFile != null ? StoreFile(con, t, ext.StubFile, archiveId, unitId) : ext.StubFile.Id.Id;
            List<long> replaced = Db.Rows(con, t, "SELECT file_id FROM " + T("extension") + " WHERE archive_id = @a AND unit_id = @u AND con_id = @c AND con_version = @cv AND ex_type = @x",
                P.Short("a", archiveId), P.Short("u", unitId), P.Str("c", conId), P.Int("cv", conVersion), P.Int("x", (int)ext.ExType)).Select(r => Db.L(r, "file_id")).ToList();
            Db.Execute(con, t, "INSERT INTO " + T("extension") + " (archive_id, unit_id, con_id, con_version, ex_type, file_id) VALUES (@a, @u, @c, @cv, @x, @f)"
                + " ON CONFLICT (archive_id, unit_id, con_id, con_version, ex_type) DO UPDATE SET file_id = EXCLUDED.file_id",
                P.Short("a", archiveId), P.Short("u", unitId), P.Str("c", conId), P.Int("cv", conVersion), P.Int("x", (int)ext.ExType), P.Long("f", fileId));
            RemoveUnusedFiles(con, t, replaced);
        }

        // ---------------------------------------------------------------- files

        /// <summary>Writes a client file into the content folder and records it; a stored file is checked and its id returned.</summary>
        public long StoreFile(NorneniaDBConnection con, IDbTransaction t, StubFileInfo file, short archiveId, short unitId)
        {
            if (file.ClientFile == null)
            {
                long id = file.Id.Id;
                if (Db.Scalar(con, t, "SELECT 1 FROM " + T("file") + " WHERE file_id = @f", P.Long("f", id)) == null)
                {
                    throw new FileNotFoundException(string.Format("The archive has no file {0}.", id));
                }
                return id;
            }
            long fileId = Convert.ToInt64(Db.Scalar(con, t, "SELECT nextval(pg_get_serial_sequence(@t, 'file_id'))", P.Str("t", T("file"))));
            string relative = Path.Combine(archiveId.ToString(CultureInfo.InvariantCulture), unitId.ToString(CultureInfo.InvariantCulture), fileId.ToString(CultureInfo.InvariantCulture));
            string path = Path.Combine(server.ContentFolder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Stream source = file.ClientFile;
            if (source.CanSeek)
            {
                source.Position = 0;
            }
            long size = 0;
            string md5;
            using (MD5 hash = MD5.Create())
            using (FileStream target = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
            {
                byte[] buffer = new byte[81920];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    hash.TransformBlock(buffer, 0, read, null, 0);
                    target.Write(buffer, 0, read);
                    size += read;
                }
                hash.TransformFinalBlock(buffer, 0, 0);
                md5 = new Md5Value(hash.Hash).AsString;
            }
            try
            {
                Db.Execute(con, t, "INSERT INTO " + T("file") + " (file_id, file_name, file_size, md5, storage_path, created) VALUES (@f, @n, @s, @m, @p, @c)",
                    P.Long("f", fileId), P.Str("n", string.IsNullOrEmpty(file.Name) ? fileId.ToString(CultureInfo.InvariantCulture) : file.Name),
                    P.Long("s", size), P.Str("m", md5), P.Str("p", relative), P.Date("c", DateTime.Now));
            }
            catch
            {
                File.Delete(path);
                throw;
            }
            file.Load(fileId, file.Name, size);
            return fileId;
        }

        public FileOut OpenFile(NorneniaDBConnection con, IDbTransaction t, FileID id)
        {
            List<Dictionary<string, object>> rows = Db.Rows(con, t, "SELECT file_name, file_size, md5, storage_path FROM " + T("file") + " WHERE file_id = @f", P.Long("f", id.Id));
            if (rows.Count == 0)
            {
                throw new FileNotFoundException(string.Format("The archive has no file {0}.", id));
            }
            string path = Path.Combine(server.ContentFolder, Db.S(rows[0], "storage_path"));
            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return new FileOut(stream, Db.S(rows[0], "file_name"), Db.L(rows[0], "file_size"), new Md5Value(HexToBytes(Db.S(rows[0], "md5"))));
        }

        private static byte[] HexToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return bytes;
        }

        // ---------------------------------------------------------------- removing

        /// <summary>The files of the document's contents and extensions (all versions).</summary>
        public List<Dictionary<string, object>> DocumentFiles(NorneniaDBConnection con, IDbTransaction t, EID eid, IEnumerable<int> onlyVersions)
        {
            List<P> ps = Key(eid).ToList();
            string versionFilter = onlyVersions == null ? string.Empty
                : " AND c.version IN (" + Db.InList("vs", onlyVersions.Select(v => (long)v), ps) + ")";
            return Db.Rows(con, t, "SELECT DISTINCT f.file_id, f.file_size, f.created FROM " + T("file") + " f WHERE f.file_id IN ("
                + " SELECT c.file_id FROM " + T("content") + " c WHERE c.archive_id = @a AND c.unit_id = @u AND c.docid = @d" + versionFilter
                + " UNION SELECT e.file_id FROM " + T("extension") + " e JOIN " + T("content") + " c ON c.archive_id = e.archive_id AND c.unit_id = e.unit_id"
                + " AND c.con_id = e.con_id AND c.con_version = e.con_version WHERE c.archive_id = @a AND c.unit_id = @u AND c.docid = @d" + versionFilter + ")", ps.ToArray());
        }

        /// <summary>Removes the extension rows no content version refers to any more, then the files nothing refers to; returns the number of files removed.</summary>
        public int RemoveUnusedFiles(NorneniaDBConnection con, IDbTransaction t, IEnumerable<long> candidates)
        {
            Db.Execute(con, t, "DELETE FROM " + T("extension") + " e WHERE NOT EXISTS (SELECT 1 FROM " + T("content") + " c WHERE c.archive_id = e.archive_id"
                + " AND c.unit_id = e.unit_id AND c.con_id = e.con_id AND c.con_version = e.con_version)");
            long[] ids = candidates.Distinct().ToArray();
            if (ids.Length == 0)
            {
                return 0;
            }
            List<P> ps = new List<P>();
            List<Dictionary<string, object>> removed = Db.Rows(con, t, "DELETE FROM " + T("file") + " f WHERE f.file_id IN (" + Db.InList("id", ids, ps) + ")"
                + " AND NOT EXISTS (SELECT 1 FROM " + T("content") + " c WHERE c.file_id = f.file_id)"
                + " AND NOT EXISTS (SELECT 1 FROM " + T("extension") + " e WHERE e.file_id = f.file_id) RETURNING f.storage_path",
                ps.ToArray());
            foreach (Dictionary<string, object> row in removed)
            {
                string path = Path.Combine(server.ContentFolder, Db.S(row, "storage_path"));
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            return removed.Count;
        }

        /// <summary>Removes the document with all versions and the files only it used; returns the number of files removed.</summary>
        public int DeleteDocument(NorneniaDBConnection con, IDbTransaction t, EID eid)
        {
            List<long> files = DocumentFiles(con, t, eid, null).Select(r => Db.L(r, "file_id")).ToList();
            Db.Execute(con, t, "DELETE FROM " + T("document") + KeyWhere, Key(eid));
            return RemoveUnusedFiles(con, t, files);
        }
    }
}
