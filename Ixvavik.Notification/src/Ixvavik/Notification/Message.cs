/*
 * Represents a notification message and its storage in the MESSAGES table of the configured
 * schema. Merge turns several messages for one user into a single HTML message by XML-serializing
 * a BulkMessage and running an XSLT style sheet over it. That sheet comes from a configured file
 * or from an embedded resource in the satellite assembly matching the UI culture. Get, Update and
 * Delete each open their own transaction and commit after their one command. BodyMergable supplies
 * the part of an HTML body that can be nested inside a merged message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using wpcommon;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System.Data;
using System.Text.RegularExpressions;
using System.Linq;

namespace Ixvavik.Notification
{
    public class Message : ICloneable
    {
        #region static methods

        /// <summary>
        /// A single message is returned as the same instance, without a new title or format; any
        /// other count goes through the XSLT. Both streams are closed in the finally block whether
        /// or not serialization or the transform throws.
        /// </summary>
        public static Message Merge(User user, List<Message> messages)
        {
            if (messages.Count == 1)
                return messages[0];

            MemoryStream msOut = null;
            Stream s = null;

            Message merged = new Message();
            try
            {
                merged.Title = String.Format("[{0}] Related notifications", messages.Count);
                merged.Format = MessageFormat.HTML;

                BulkMessage bulk = new BulkMessage(user, messages);
                XmlSerializer xml = new XmlSerializer(typeof(BulkMessage));
                msOut = new MemoryStream();
                xml.Serialize(msOut, bulk);
                // Rewinds the serialized XML so the XPathDocument reads it from the start instead
                // of from the end of the stream.
                msOut.Position = 0;

                XslCompiledTransform xslt = new XslCompiledTransform(true);
                GetBulkMergeStyleSheet(ref s);
                XPathDocument xpathDoc1 = new XPathDocument(s);
                XPathDocument xpathDoc2 = new XPathDocument(msOut);
                xslt.Load(xpathDoc1);
                // Transform the bulk message.
                StringBuilder sbOut = new StringBuilder();
                StringWriter writer = new StringWriter(sbOut);
                xslt.Transform(xpathDoc2, null, writer);

                merged.Body = sbOut.ToString();
            }
            finally
            {
                //Close streams
                if (msOut != null)
                {
                    msOut.Close();
                }
                if (s != null)
                {
                    s.Close();
                }
            }

            return merged;
        }
        /// <summary>
        /// Hands back an open stream through str for the caller to close. A configured path is used
        /// only when it is set and the file exists. Otherwise the UI culture is tried first, then
        /// each parent, such as fr-CA, then fr, then the invariant culture, whose parent is itself,
        /// which ends the loop. GetSatelliteAssembly throws when no satellite exists, and that is
        /// what moves the search up. With none found, the resource is read from the executing
        /// assembly.
        /// </summary>
        private static void GetBulkMergeStyleSheet(ref Stream str)
        {
            string fileXsd = NotificationConfigurationManager.SMTPBulkMerge;

            //If there's a xsl file in the config folder
            if (fileXsd != null && fileXsd.Length > 0)
                if (File.Exists(fileXsd)) //if the file exists 
                {
                    str = File.OpenRead(fileXsd); //open it
                    return;
                }

            //Use satellite assemblies to search for the localized style sheet
            Assembly execAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            Assembly assembly = null;
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            //for all culture iso
            while (assembly == null && culture != null)
            {
                try
                {
                    assembly = execAssembly.GetSatelliteAssembly(culture);
                }
                catch
                {
                    if (culture != culture.Parent)
                        culture = culture.Parent;
                    else
                        culture = null;
                }
            }
            if (assembly == null)
                assembly = execAssembly;

            //then get the resource in the assembly
            str = assembly.GetManifestResourceStream("Ixvavik.Notification.BulkMessageMerge.xslt");
        }

        public static void Update(Int64 messageId, String[] objectIds, String title, String body)
        {
            using (ConnTR ctr = ConnTR.StartDBTransaction())
            using (var cmd = ctr.Conn.CreateCommand(ctr.Transaction))
            {
                StringBuilder sb = new StringBuilder();
                // Joins the ids with semicolons, so {"a","b"} becomes "a;b", the form Get splits
                // back into ObjectIds; objectIds must not be null.
                foreach (String s in objectIds)
                {
                    if (sb.Length > 0)
                        sb.Append(";");
                    sb.Append(s);
                }

                // The value returned by each AddParameterIn call is what appears in the SQL text
                // at that position, while the schema name is formatted in as plain text.
                cmd.CommandText = String.Format("update {0}.MESSAGES set  TITLE= {1}, BODY = {2}, OBJECTID = {3} where idmessage = {4}",
                    ConfigurationFileManager.NorneniaDbSchema,
                    cmd.AddParameterIn("TITLE", System.Data.DbType.String, title),
                    cmd.AddParameterIn("BODY", System.Data.DbType.String, body),
                    cmd.AddParameterIn("OBJECTID", System.Data.DbType.String, sb.ToString()),
                    cmd.AddParameterIn("IDMESSAGE", System.Data.DbType.String, messageId));
                int result = cmd.ExecuteNonQuery();
                ctr.Transaction.Commit();
            }
        }
        /// <summary>
        /// Returns null when no row matches; if several rows match, the last one read wins. The
        /// random Guid from the constructor is replaced by the stored GUID, which must parse.
        /// ObjectIds stays null when the stored string is empty.
        /// </summary>
        public static Message Get(Int64 messageId)
        {
            Message m = null;
            using (ConnTR ctr = ConnTR.StartDBTransaction())
            using (var cmd = ctr.Conn.CreateCommand(ctr.Transaction))
            {
                cmd.CommandText = String.Format("select * from {0}.MESSAGES where IDMESSAGE = {1}", ConfigurationFileManager.NorneniaDbSchema, cmd.AddParameterIn("IDMESSAGE", System.Data.DbType.String, messageId));

                using (IDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        m = new Message();
                        m.Id = r.ConvertValue<Int32>("IDMESSAGE");

                        m.Title = r.GetValue<String>("TITLE");
                        m.Body = r.GetValue<String>("BODY");
                        m.SenderAddress = r.GetValue<String>("SENDERADDRESS");
                        m.SenderName = r.GetValue<String>("SENDERNAME");

                        m.ExpirationDate = r.ConvertValue<DateTime>("EXPIRATIONDATE");
                        m.FirstDeliveryDate = r.ConvertValue<DateTime>("FIRSTDELIVERYDATE");

                        m.Format = (MessageFormat)r.ConvertValue<Int32>("FORMAT");
                        m.Guid = new Guid(r.GetValue<String>("GUID"));
                        m.Priority = (Priority)r.ConvertValue<Int32>("PRIORITY");
                        m.Reoccurrence = (Reoccurrence)r.ConvertValue<Int32>("REOCCURRENCE");
                        String oids = r.GetValue<String>("OBJECTID");
                        if (!string.IsNullOrEmpty(oids))
                            m.ObjectIds = oids.Split(new String[] { ";" }, StringSplitOptions.None);
                    }
                }
            }
            return m;
        }
        public static void Delete(Guid id)
        {
            using (ConnTR ctr = ConnTR.StartDBTransaction())
            {
                // Deletes by the message's Guid, not its numeric Id. The commit happens only after
                // the command runs, and the command is disposed even when execution throws.
                var cmd = DataAccess.CmdDeleteMessage(ctr);
                try
                {
                    cmd.SetParamValue("GUID", id.ToString());
                    int result = cmd.ExecuteNonQuery();
                    ctr.Transaction.Commit();
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }
        }

        #endregion

        #region props

        public String[] ObjectIds { get; set; }
        public Boolean HasAttachments { get; set; }
        public Source Source { get; set; }
        /// <summary>
        /// Reads of Priority never return DoNotNotify: a stored DoNotNotify is reported as
        /// Immediately, while the backing field keeps the real value, which Clone copies.
        /// </summary>
        private Priority _Priority = Priority.Immediately;
        public Priority Priority
        {
            get
            {
                return _Priority == Priority.DoNotNotify ? Priority.Immediately : _Priority;
            }
            set
            {
                _Priority = value;
            }
        }
        public String SenderName { get; set; }
        public String SenderAddress { get; set; }
        public Reoccurrence Reoccurrence { get; set; }

        public DateTime FirstDeliveryDate { get; set; }
        public DateTime ExpirationDate { get; set; }


        public MessageFormat Format { get; set; }

        [XmlElement]
        public String Body { get; set; }

        [XmlElement]
        public String BodyMergable
        {
            get
            {
                if (String.IsNullOrEmpty(Body))
                    Factory.log.WarnFormat("Body message, null for {0}", Id);
                // For Text format, or an empty body, Body is returned unchanged. For HTML, the
                // greedy single-line match takes everything between the first opening body tag and
                // the last closing one. A body without those tags yields an empty string and a
                // warning.
                if (String.IsNullOrEmpty(Body) || Format == MessageFormat.Text)
                    return Body;
                Regex regex = new Regex(@"(<body[^>]*>)(.*)(<\/body>)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                Match match = regex.Match(Body);

                String bodyMergable = match.Groups[2].Value;
                if (String.IsNullOrEmpty(bodyMergable))
                    Factory.log.WarnFormat("BodyMergable message, null for {0}", Id);
                return bodyMergable;
            }
            // The empty setter makes this a read/write property, which XmlSerializer needs before
            // it will write it out; assigned values are discarded.
            set
            { //nothing to do
            }
        }

        public String Title { get; set; }
        public Guid Guid { get; set; }
        public Int64 Id { get; set; }

        #endregion

        /// <summary>
        /// Copies content and delivery settings but not Id, ObjectIds, HasAttachments or Guid; the
        /// clone gets a fresh Guid from the constructor.
        /// </summary>
        public Notification.Message Clone()
        {
            Notification.Message m = new Message();
            m.Body = this.Body;
            m.Title = this.Title;
            m.Source = this.Source;
            m.SenderAddress = this.SenderAddress;
            m.SenderName = this.SenderName;
            m.Reoccurrence = this.Reoccurrence;
            m._Priority = this._Priority;
            m.ExpirationDate = this.ExpirationDate;
            m.FirstDeliveryDate = this.FirstDeliveryDate;
            m.Format = this.Format;
            return m;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Every new message gets a random Guid; Get then replaces it with the stored one.
        /// </summary>
        public Message()
        {
            this.Guid = System.Guid.NewGuid();
        }
    }
}
