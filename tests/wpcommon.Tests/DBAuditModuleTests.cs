/*
 * Captures the audit logger's output in memory. It checks that, of three audit writes, only the
 * enabled source and action pair produces a log event, and that this event has the expected
 * message layout.
 */
using System.Linq;
using Ixvavik.Auditing;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using HierarchyLogger = log4net.Repository.Hierarchy.Logger;
using Xunit;

namespace wpcommon.Tests
{
    public class DBAuditModuleTests
    {
        [Fact]
        public void OnlyEnabledSourceAndActionPairsAreWritten()
        {
            MemoryAppender appender = new MemoryAppender();
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
            // A MemoryAppender at level All on the audit logger, with the hierarchy marked
            // configured, lets events through without any configuration file.
            HierarchyLogger audit = (HierarchyLogger)hierarchy.GetLogger("Nornenia.Audit");
            audit.Level = Level.All;
            audit.AddAppender(appender);
            hierarchy.Configured = true;
            try
            {
                DBAuditModule.Write(5, AuditSource.Document, Action.Read, "0.1.1.42", "opened", "");
                DBAuditModule.Write(5, AuditSource.Document, Action.Delete, "0.1.1.42", "deleted", "x");
                DBAuditModule.Write(5, AuditSource.Login, Action.OK, 5);

                string message = Assert.Single(appender.GetEvents()).RenderedMessage;
                Assert.Contains("[PostgreSql dbo]", message);
                // The message starts with a bracketed database prefix and ends with the fields in
                // a fixed order. AuditSource.Document renders as source=4.
                Assert.EndsWith("user=5 source=4 action=Read object=0.1.1.42 description=opened content=", message);
            }
            finally
            {
                // Removing the appender in finally stops the shared logger from collecting events
                // during other tests.
                audit.RemoveAppender(appender);
            }
        }
    }
}
