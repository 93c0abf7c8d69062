/*
 * Writes audit entries through the shared audit Manager, but only when auditing is switched on in
 * configuration and the "AuditConfiguration" section enables the given source and action pair. The
 * static constructor points the Manager's default database connection, schema and type at the
 * configured values before the first Write runs. Write turns the enum and ID arguments into
 * strings or numbers and hands one AuditLogEntry to the Manager per call.
 */
using System;
using System.Runtime.InteropServices;
using Nornenia.API;
using Nornenia.Audit;
using Nornenia.Audit.Rules;
using log4net;
using wpcommon;
namespace Ixvavik.Auditing
{
    public class DBAuditModule
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Read once when the type initializes; if the section is absent this stays null and
        /// IsAuditConfigEnabled answers false for every pair, so Write records nothing.
        /// </summary>
        static AuditConfigSection SectionHandler = ((AuditConfigSection)ConfigurationFileManager.GetSection("AuditConfiguration"));

        /// <summary>
        /// Runs once before the first use of the class; the Manager defaults are set only when the
        /// auditing flag is on, which is the same flag Write checks first.
        /// </summary>
        static DBAuditModule()
        {
            if (ConfigurationFileManager.Auditing)
            {
                Manager.Instance.DefaultDbConnString = ConfigurationFileManager.NorneniaDbConnectionstring;
                Manager.Instance.DefaultDbSchema = ConfigurationFileManager.NorneniaDbSchema;
                Manager.Instance.DefaultDbType = ConfigurationFileManager.NorneniaDbType.ToString();
            }
        }

        /// <summary>
        /// Writes an audit log entry
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="auditSource"></param>
        /// <param name="action"></param>
        /// <param name="objectID"></param>
        /// <param name="description"></param>
        /// <param name="content"></param>
        public static void Write(int userID, AuditSource auditSource, Action action, object objectID, [Optional]string description, [Optional]string content)
        {
            if (ConfigurationFileManager.Auditing)
            {
                if (IsAuditConfigEnabled(auditSource, action))
                {
                    // An empty string is stored as null, so an empty body and an omitted one end
                    // up the same in the log.
                    if (string.IsNullOrEmpty(content))
                        content = null;

                    // UserId and ObjectId are stored as text via ToString (for example, objectID
                    // 42 becomes "42"), so objectID must not be null; Source keeps the enum's
                    // numeric value and Action keeps its name.
                    AuditLogEntry log = new AuditLogEntry
                    {
                        UserId = userID.ToString(),

                        Source = (int)auditSource,

                        Action = action.ToString(),

                        //convert all objectIDs to string
                        ObjectId = objectID.ToString(),
                        Description = description,
                        Content = content
                    };

                    Manager.Instance.AddLogEntry(log);
                }
            }
        }

        private static bool IsAuditConfigEnabled(AuditSource source, Action action)
        {
            bool isEnabled = false;
            if (SectionHandler != null)
            {
                // The lookup is keyed by the enum member names, so the config entries must spell
                // source and action exactly as those names.
                isEnabled = SectionHandler.AuditConfigElements.IsAuditConfigEnabled(source.ToString(), action.ToString());
            }
            return isEnabled;
        }
    }
}
