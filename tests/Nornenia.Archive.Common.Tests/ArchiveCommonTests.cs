/*
 * Tests Nornenia.Archive.Common helpers: MIME lookup by extension, recognition of workflow
 * reports, settings read from the test configuration, the cached converter probe, and EID parsing.
 * Two nested classes support the tests. One subclasses ConfigurationFileManagerBase to reach
 * NorneniaConfigBool, and the other is a minimal IContent that carries only a file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Xunit;

namespace Nornenia.Archive.Common.Tests
{
    public class ArchiveCommonTests
    {
        [Fact]
        public void MimeTypeFollowsTheExtensionWithOrWithoutDot()
        {
            // The upper-case extension of a FileInfo still maps to PDF, so the lookup ignores
            // case.
            Assert.Equal("application/pdf", MIMEResolver.GetMimeType(new FileInfo("scan.PDF")));
            Assert.Equal("image/tiff", MIMEResolver.GetMimeType("tif"));
            // An unknown extension falls back to application/octet-stream.
            Assert.Equal("application/octet-stream", MIMEResolver.GetMimeType(".unknownext"));
        }

        [Fact]
        public void WorkflowReportIsRecognisedIgnoringCase()
        {
            // The name must end in .pamreport, in any case; the extra .pdf ending makes the second
            // name a PDF.
            Assert.True(ContentHelper.IsWorkflowReport(new FakeContent("A.PAMREPORT")));
            Assert.False(ContentHelper.IsWorkflowReport(new FakeContent("a.pamreport.pdf")));
        }

        [Fact]
        public void SectionSettingsUseConfigThenDefaultAndCheckedThrows()
        {
            // These values come from the test configuration file. The TIFF URL names port 1 on
            // loopback, which the probe test relies on.
            Assert.Equal("http://127.0.0.1:1/tif", ConfigurationFileManagerBase.NorneniaTIFFConverterWS);
            Assert.StartsWith("http://conversion-server.example:88/Nornenia.OCR", ConfigurationFileManagerBase.NorneniaOCRConverterWS);
            // A missing key returns the given default, and a missing section returns null.
            Assert.Equal("d", ConfigurationFileManagerBase.GetSectionSetting("NorneniaSettings", "Missing", "d"));
            Assert.Null(ConfigurationFileManagerBase.GetSectionSetting("NoSuchSection", "x"));
            // The checked variant throws for a missing key instead of returning a value.
            Assert.Throws<ApplicationException>(() => ConfigurationFileManagerBase.GetSectionSettingChecked("NorneniaSettings", "Missing"));
        }

        [Fact]
        public void BoolSettingAcceptsOnlyTrueYesOne()
        {
            // "FlagOther" reads as false even with a default of true; only the missing key falls
            // back to the default.
            Assert.True(Settings.Bool("FlagYes", false));
            Assert.False(Settings.Bool("FlagOther", true));
            Assert.True(Settings.Bool("Missing", true));
        }

        [Fact]
        public void ConverterProbeFailsOnceAndStaysFalse()
        {
            // The TIFF URL points at a closed port: the probe fails, is cached as false and not retried.
            Assert.False(ConfigurationFileManagerBase.TiffConverterWsExists);
            Assert.False(ConfigurationFileManagerBase.TiffConverterWsExists);
        }

        [Fact]
        public void EidTextRoundTripsAndBadTextIsRejected()
        {
            EID eid = new EID("0.3.1.000123");
            // The dotted text is split into parts: the second is the archive, 3, and the last is
            // the document id, kept as text with its leading zeros.
            Assert.Equal(3, eid.Archive);
            Assert.Equal("000123", eid.DocID);
            // Prefix is every part before the document id, including the trailing dot.
            Assert.Equal("0.3.1.", eid.Prefix());
            Assert.Equal(eid, new EID((short)0, (short)3, (short)1, "000123"));
            // TryParse returns null for a non-numeric part, while the constructor throws when the
            // document id is missing.
            Assert.Null(EID.TryParse("0.x.1.5"));
            Assert.Throws<ArgumentException>(() => new EID("0.3.1."));
        }

        /// <summary>
        /// Subclassing ConfigurationFileManagerBase gives the test access to NorneniaConfigBool.
        /// </summary>
        private class Settings : ConfigurationFileManagerBase
        {
            public static bool Bool(string key, bool defaultValue)
            {
                return new NorneniaConfigBool(key, defaultValue).Value;
            }
        }

        private class FakeContent : IContent
        {
            /// <summary>
            /// The one-byte stream only gives the file some content; the tests look at the name
            /// alone.
            /// </summary>
            public FakeContent(string name) { File = new NorneniaFileInfoSimple(new MemoryStream(new byte[1]), name); }
            public INorneniaFileInfo File { get; }
            public string ConId => "1";
            public string Creator => null;
            public DateTime CreationDate => DateTime.MinValue;
            public int Version => 1;
            public DateTime LastModifiedDate => DateTime.MinValue;
            public string LastModifiedUser => null;
            public string LastModifiedMachine => null;
            public int? CreatorId => null;
            public int? LastModifiedId => null;
            public int ExtensionCount => 0;
            public int ColdformFile { get; set; }
            public string OcrReference { get; set; }
            public bool Changed => false;
            public int Order { get; set; }
            public EFormType EformType { get; set; }
            public ConRetrieveActions Action { get; set; }
            public string ActionParam { get; set; }
            public ContentType ContentType { get; set; }
            public IDictionary<string, IDescValue> UserProps => null;
            public IList<IExtension> Extensions => null;
        }
    }
}
