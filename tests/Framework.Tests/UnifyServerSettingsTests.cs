/*
 * Checks three behaviours of the server settings: which archive options apply to a site address,
 * that stored settings survive conversion to bytes and back, and how recipients compare inside a
 * hash set. Each test builds its own objects, so no test depends on another.
 */
using System.Collections.Generic;
using Nornenia.Unify.Common;
using Xunit;

namespace Framework.Tests
{
    // Rules of the Unify server settings (UnifyWcf site archive options,
    // stored settings, share recipients).
    public class UnifyServerSettingsTests
    {
        [Fact]
        public void ArchiveOptionsOfTheInnermostSiteApplyAndNullRemoves()
        {
            var settings = new ServerSettings();
            settings.ArchiveOptionSet("ut://site/a", new ServerSettings.ArchiveOptions { StorageScheme = 1 });
            settings.ArchiveOptionSet("ut://site/a/b", new ServerSettings.ArchiveOptions { StorageScheme = 2, RetentionTimeMonth = 12 });

            Assert.Equal(2, settings.ArchiveOptionFind("ut://site/a/b/doc").StorageScheme);
            Assert.Equal(1, settings.ArchiveOptionFind("ut://site/a/c").StorageScheme);
            Assert.Null(settings.ArchiveOptionFind("ut://site/ab"));

            settings.ArchiveOptionSet("ut://site/a/b/", null);
            Assert.Equal(1, settings.ArchiveOptionFind("ut://site/a/b/doc").StorageScheme);
        }

        [Fact]
        public void StoredSettingsReadBackAndEmptyDataIsNone()
        {
            var data = new UnifyUserData();
            data.ServerSettings.Language = "DE";
            data.ServerSettings.ArchiveOptionSet("ut://site/a", new ServerSettings.ArchiveOptions { RetentionTimeMonth = 24 });

            UnifyUserData back = UnifyUserData.CreateFromByteArray(data.ToByteArray());

            Assert.Equal("DE", back.ServerSettings.Language);
            Assert.Equal(24, back.ServerSettings.ArchiveOptionFind("ut://site/a/x").RetentionTimeMonth);
            // An empty byte array yields null rather than empty settings.
            Assert.Null(UnifyUserData.CreateFromByteArray(new byte[0]));
        }

        [Fact]
        public void SameRecipientCountsOnce()
        {
            var recipients = new HashSet<MessageRecipientById>
            {
                new MessageRecipientById(7, MessageRecipientType.To),
                new MessageRecipientById(7, MessageRecipientType.To),
                new MessageRecipientById(7, RecipientType.Group)
            };
            // The two identical To entries collapse into one, while the same id with the group
            // type stays separate, giving 2.
            Assert.Equal(2, recipients.Count);
        }
    }
}
