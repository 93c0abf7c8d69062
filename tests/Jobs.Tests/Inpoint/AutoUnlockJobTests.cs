/*
 * Stores documents through the archive API, checks them out and backdates their checkout time in
 * the database. It then runs the auto-unlock job, created from its type name, with settings XML
 * for archive 1, unit 1. The checkout_date column shows which documents the job checked back in.
 * Each test checks in the document that stays locked, so later runs do not find it still checked
 * out.
 */
using System;
using System.IO;
using System.Text;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Archive.Jobs;
using Xunit;

namespace Jobs.Tests.Inpoint
{
    public class AutoUnlockJobTests
    {
        /// <summary>
        /// Archives a one-page text document with its MD5 and checks it out. It then moves
        /// checkout_date back by hoursAgo, because a fresh checkout would never exceed any timeout.
        /// </summary>
        private static EID StoreLocked(INorneniaArchive archive, int hoursAgo)
        {
            IDocument doc = archive.DocTemplate(1, 1);
            doc.UserProps["DocumentTitle"].Value = "locked";
            IContent content = archive.ConTemplate(1, 1);
            var ms = new MemoryStream(Encoding.UTF8.GetBytes("locked text"));
            content.File.SetClientFile(ms, "note.txt", ms.Length, Md5Value.CreateMD5(ms, true));
            doc.Contents.Add(content);
            EID eid = archive.Archive(doc);
            archive.CheckOut(eid);
            // 72 hours is past the two-day timeout (48 hours), while 30 hours is not.
            Db.Scalar("UPDATE nornenia.arcstub_document SET checkout_date = now() - make_interval(hours => @h) WHERE docid=@d", "h", hoursAgo, "d", eid.DocID);
            return eid;
        }

        /// <summary>
        /// Archive 1, unit 1 of the archive stand-in with a two-day timeout: the document locked three days
        /// ago is checked in, the one locked 30 hours ago stays locked.
        /// </summary>
        [Fact]
        public void DocumentsLockedLongerThanTheTimeoutAreCheckedIn()
        {
            INorneniaArchive archive = NorneniaArchiveConnect.GetNorneniaArchive(new PAUser(4711, "unlock-test", 0), "testhost");
            EID old = StoreLocked(archive, 72);
            EID recent = StoreLocked(archive, 30);

            var settings = new JobDescription { JobId = "u1", JobName = "unlock" };
            settings.Settings = Encoding.UTF8.GetBytes("<AutoUnlockJobSettings><ArchiveUnits><ArchiveUnit ArchiveId=\"1\" UnitId=\"1\" TimeOut=\"2.0\" /></ArchiveUnits></AutoUnlockJobSettings>");
            var log = new Recorder();
            // The job type is resolved from an assembly-qualified name string and cast to Job.
            // CanContinue is set before Init and Run.
            var job = (Job)Activator.CreateInstance(Type.GetType("AutoUnlockJobHost.AutoUnlockJob, inPoint.Jobs"));
            job.CanContinue = true;
            job.Init(settings, log);

            job.Run();
            Assert.Null(Db.Scalar("SELECT checkout_date FROM nornenia.arcstub_document WHERE docid=@d", "d", old.DocID));
            Assert.NotNull(Db.Scalar("SELECT checkout_date FROM nornenia.arcstub_document WHERE docid=@d", "d", recent.DocID));
            // The old document's check-in left no log line naming its ID.
            Assert.DoesNotContain(log.Log, l => l.Contains(old.DocID));
            archive.CheckIn(recent);
        }

        /// <summary>
        /// A timeout in the documented form d.h:mm:ss is read: with two days the document locked 30 hours ago
        /// stays locked (not the default of one day).
        /// </summary>
        [Fact]
        public void TimeoutWithMinutesAndSecondsIsRead()
        {
            INorneniaArchive archive = NorneniaArchiveConnect.GetNorneniaArchive(new PAUser(4711, "unlock-test", 0), "testhost");
            EID recent = StoreLocked(archive, 30);

            var settings = new JobDescription { JobId = "u2", JobName = "unlock" };
            // "2.0:00:00" is the TimeSpan form d.h:mm:ss for two days. Since 30 hours is below 48,
            // the document must stay locked.
            settings.Settings = Encoding.UTF8.GetBytes("<AutoUnlockJobSettings><ArchiveUnits><ArchiveUnit ArchiveId=\"1\" UnitId=\"1\" TimeOut=\"2.0:00:00\" /></ArchiveUnits></AutoUnlockJobSettings>");
            var job = (Job)Activator.CreateInstance(Type.GetType("AutoUnlockJobHost.AutoUnlockJob, inPoint.Jobs"));
            job.CanContinue = true;
            job.Init(settings, new Recorder());

            job.Run();
            Assert.NotNull(Db.Scalar("SELECT checkout_date FROM nornenia.arcstub_document WHERE docid=@d", "d", recent.DocID));
            archive.CheckIn(recent);
        }
    }
}
