/*
 * Tests LoaderParameters' checking and correcting of paths and schema settings, and its handling
 * of incomplete archive database settings.
 */
using Nornenia.Loader;
using Xunit;

namespace NorneniaCommonTests
{
    public class LoaderParametersTests
    {
        [Fact]
        public void CheckTrimsDirectoriesAndMovesLegacySchema()
        {
            // The verbatim path ends in two backslashes, and the check strips both.
            var p = new LoaderParameters { Imp_InputLogDirectory = @"C:\logs\\", Imp_Schema = "nornenia" };
            string firstError = null;

            Assert.True(p.CheckAndCorrectLoaderParameters(ref firstError));
            Assert.Equal(@"C:\logs", p.Imp_InputLogDirectory);
            // The legacy Imp_Schema value moves to Imp_ArchiveDBSchema, and the old field is
            // cleared.
            Assert.Equal("nornenia", p.Imp_ArchiveDBSchema);
            Assert.Null(p.Imp_Schema);
        }

        [Fact]
        public void TenantNameWithoutArchiveDatabaseIsRejected()
        {
            var p = new LoaderParameters { Imp_TenantName = "acme" };
            string firstError = null;

            // A tenant name without archive database settings fails the check, and the first error
            // names tenant-area-code.
            Assert.False(p.CheckAndCorrectLoaderParameters(ref firstError));
            Assert.Contains("tenant-area-code", firstError);
        }

        [Fact]
        public void PartialArchiveDatabaseSettingsThrow()
        {
            Assert.False(new LoaderParameters().IsArchiveSet);
            // With no archive settings IsArchiveSet is false, but setting only the schema makes
            // the getter throw.
            Assert.Throws<System.ApplicationException>(() => new LoaderParameters { Imp_ArchiveDBSchema = "s" }.IsArchiveSet);
        }
    }
}
