/*
 * Covers Message.Merge, attachment temp files and Message.Clone. The merge test first installs job
 * settings through Settings.Job, which points BulkMerge at bulk.xslt. It then clears BulkMerge so
 * that the embedded default sheet is used, so the expected body text depends on which style sheet
 * is active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvavik.Notification;
using Xunit;

namespace Notification.Tests
{
    public class MessageTests
    {
        [Fact]
        public void MessagesForOneUserAreMergedThroughTheBulkStyleSheet()
        {
            NotificationJobSettings job = Settings.Job();
            User user = new User("u1", "Anna");
            Message html = new Message { Title = "A", Format = MessageFormat.HTML, Body = "<html><BODY class='x'>first</body></html>" };
            Message text = new Message { Title = "B", Format = MessageFormat.Text, Body = "second" };

            // A single message is returned as the same object, without merging.
            Assert.Same(html, Message.Merge(user, new List<Message> { html }));

            Message merged = Message.Merge(user, new List<Message> { html, text });
            // Two messages give a bracketed count in the title, and the result is HTML even though
            // one input was plain text.
            Assert.Equal("[2] Related notifications", merged.Title);
            Assert.Equal(MessageFormat.HTML, merged.Format);
            Assert.Contains("Anna: 2", merged.Body);
            // The html and BODY tags of the first body are removed, whatever their case or
            // attributes, before the content is wrapped in a div.
            Assert.Contains("<div>first</div>", merged.Body);
            Assert.Contains("<div>second</div>", merged.Body);

            // Without a style sheet file the embedded default one is used; text bodies are escaped.
            job.BulkMerge = "";
            text.Body = "a < b";
            string body = Message.Merge(user, new List<Message> { html, text }).Body;
            Assert.Contains("%RECIPIENTNAME%: 2 notifications", body);
            Assert.Contains("<h3>A</h3>first", body);
            Assert.Contains("<pre>a &lt; b</pre>", body);
        }

        [Fact]
        public void AttachmentIsWrittenToTheNotificationTempFolder()
        {
            Ixvavik.Notification.Attachment a = new Ixvavik.Notification.Attachment(1, "sub/dir/report.txt", new byte[] { 65, 66 });
            // Before DownloadAttachment has run, reading the temp file name throws.
            Assert.Throws<ApplicationException>(() => a.AttachmentTempFileName);

            string path = a.DownloadAttachment();
            // Only the file name is kept; the sub/dir part of the attachment name is dropped.
            Assert.Equal(Path.Combine(NotificationConfigurationManager.NotificationTempDir, "report.txt"), path);
            Assert.Equal("AB", File.ReadAllText(path));
            Assert.Equal(path, a.AttachmentTempFileName);
            File.Delete(path);
        }

        [Fact]
        public void PriorityDoNotNotifyReadsAsImmediatelyButIsCloned()
        {
            Message m = new Message { Priority = Priority.DoNotNotify, Body = "b", Reoccurrence = Reoccurrence.Weekly };
            Message c = m.Clone();
            // DoNotNotify reads back as Immediately on the clone, which gets a new Guid but keeps
            // the Reoccurrence.
            Assert.Equal(Priority.Immediately, c.Priority);
            Assert.NotEqual(m.Guid, c.Guid);
            Assert.Equal(Reoccurrence.Weekly, c.Reoccurrence);
        }
    }
}
