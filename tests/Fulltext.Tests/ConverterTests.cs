/*
 * Runs single converters on files written to a temporary folder: plain text, XML, XPath rules,
 * ZIP, 7z through the 7z program, and PDF through a helper program under Mono. Each converter is
 * prepared with Init and a settings dictionary before Extract, which returns the text as Body
 * together with any unpacked files. The manager test reads its converter set from a configuration
 * file written by TestEnv. The filter test builds its rules in code and feeds them contents made
 * by a proxy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using inPoint.Fulltext.API.FileToText;
using inPoint.Fulltext.Config;
using inPoint.Fulltext.FileToText;
using inPoint.Fulltext.FileToText.Plugins;
using inPoint.Fulltext.Filtering;
using Nornenia.Archive;
using Nornenia.Filtering;
using Nornenia.Filtering.Config;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Fulltext.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = TestEnv.NewTempDir();

        private string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            // This encoding writes a byte-order mark ahead of the text, so every file made here
            // begins with one.
            File.WriteAllText(path, text, new UTF8Encoding(true));
            return path;
        }

        [Fact]
        public void PlainTextReadsTheFile()
        {
            var c = new PlainText();
            c.Init(null);
            // Because the match is exact, the byte-order mark written by Write must not reach the
            // body.
            Assert.Equal("Grüße aus Wien", c.Extract(Write("a.txt", "Grüße aus Wien"), null).Body);
        }

        [Fact]
        public void XmlCleanKeepsTextAndAttributesAndFallsBackForBrokenXml()
        {
            var c = new XmlClean();
            c.Init(new Dictionary<string, string>());
            // Attribute values and comment text count as content along with element text.
            string body = c.Extract(Write("a.xml", "<doc title=\"Offer\"><p>first</p><!--note--></doc>"), null).Body;
            Assert.Contains("Offer", body);
            Assert.Contains("first", body);
            Assert.Contains("note", body);

            // The unclosed element makes this XML invalid, and the expected result is the bare
            // text of its elements with the tags left out.
            string broken = c.Extract(Write("b.xml", "<doc><p>open <b>bold</p>"), null).Body;
            Assert.Equal("open bold", broken.Trim());
        }

        [Fact]
        public void XmlCleanKeepsTextOfCdataSections()
        {
            var c = new XmlClean();
            c.Init(new Dictionary<string, string>());
            string body = c.Extract(Write("c.xml", "<doc><p><![CDATA[offer for the crane]]></p></doc>"), null).Body;
            Assert.Contains("offer for the crane", body);
        }

        [Fact]
        public void XPathUsesTheFirstRuleWhoseTestPasses()
        {
            var c = new XPath();
            // Rules come in numbered Test_n and Read_n pairs. The memo document passes the first
            // test and reads only its body. The note document fails that test and falls to the
            // second rule, whose empty test lets any document through.
            c.Init(new Dictionary<string, string>
            {
                ["Test_1"] = "/mail/@kind='memo'",
                ["Read_1"] = "/mail/body/text()",
                ["Test_2"] = "",
                ["Read_2"] = "//subject/text()",
            });
            string memo = Write("m.xml", "<mail kind='memo'><subject>S1</subject><body>memo text</body></mail>");
            string other = Write("o.xml", "<mail kind='note'><subject>S2</subject><body>hidden</body></mail>");
            Assert.Contains("memo text", c.Extract(memo, null).Body);
            Assert.DoesNotContain("S1", c.Extract(memo, null).Body);
            Assert.Contains("S2", c.Extract(other, null).Body);
        }

        [Fact]
        public void ZipListsEntriesAndUnpacksSupportedOnes()
        {
            string zip = Path.Combine(dir, "a.zip");
            using (var za = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(za.CreateEntry("docs/readme.txt").Open())) w.Write("inner text");
                using (var w = new StreamWriter(za.CreateEntry("image.png").Open())) w.Write("png");
            }
            // Only entries whose extension is in the passed list are unpacked, so the .txt entry
            // is written out while the .png entry is only listed.
            ExtractInfo info = new ZipDotNet().Extract(zip, new List<string> { ".txt" });
            // Entry paths appear in the body with backslash separators.
            Assert.Contains("docs\\readme.txt", info.Body);
            Assert.Contains("image.png", info.Body);
            Assert.Single(info.ExtractedFiles);
            Assert.Equal("inner text", File.ReadAllText(info.ExtractedFiles[0]));
            Assert.Single(info.FileHashes);

            // A file that is neither GZ nor ZIP is reported as a WCF fault carrying a
            // FileToTextFault detail.
            var ex = Assert.Throws<System.ServiceModel.FaultException<FileToTextFault>>(() => new ZipDotNet().Extract(Write("no.zip", "not a zip file at all, no"), null));
            Assert.Contains("not a valid GZ or ZIP", ex.Detail.ErrorMessage);
        }

        [Fact]
        public void SevenZipListsAndUnpacksWithTheSevenZipProgram()
        {
            string src = Write("note.txt", "seven text");
            string archive = Path.Combine(dir, "a.7z");
            // Output is read to the end before waiting, so a full output pipe cannot hold up the
            // 7z process.
            using (var p = Process.Start(new ProcessStartInfo("7z", $"a -bd \"{archive}\" \"{src}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            var c = new SevenZipWrapper();
            // LibraryPath names the program to run, which is found here on the search path.
            c.Init(new Dictionary<string, string> { ["LibraryPath"] = "7z" });
            ExtractInfo info = c.Extract(archive, new List<string> { ".txt" });
            Assert.Contains("note.txt", info.Body);
            // The unpacked file still carries the byte-order mark that Write put into the source,
            // so it is trimmed before the comparison.
            Assert.Equal("seven text", File.ReadAllText(info.ExtractedFiles.Single()).TrimStart('\uFEFF'));

            // Without a configured program path the Windows default is required.
            Assert.Throws<ArgumentException>(() => new SevenZipWrapper().Init(new Dictionary<string, string>()));
        }

        [Fact]
        public void PdfBoxReadsTextThroughItsHelperProgram()
        {
            // PdfPig builds a one-page A4 PDF in the standard Helvetica font, so no font file is
            // needed.
            var builder = new PdfDocumentBuilder();
            PdfPageBuilder page = builder.AddPage(PageSize.A4);
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            page.AddText("Invoice 4711 paid", 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
            string pdf = Path.Combine(dir, "a.pdf");
            File.WriteAllBytes(pdf, builder.Build());

            int port = TestEnv.FreeShortPort();
            var c = new PdfBox();
            // The command line's %WORKDIR% and %PORT% correspond to the WorkDir and Port settings
            // given alongside it.
            c.Init(new Dictionary<string, string>
            {
                ["CommandFile"] = "mono",
                ["CommandLine"] = "\"" + Path.Combine(TestEnv.Dir, "Pdf2Text.exe") + "\" \"%WORKDIR%\" %PORT%",
                ["Port"] = port.ToString(),
                ["WorkDir"] = dir,
            });
            try
            {
                Assert.Contains("Invoice 4711 paid", c.Extract(pdf, null).Body);
            }
            finally
            {
                // Shutdown sits in finally, so the converter is shut down even when the assertion
                // fails.
                c.Shutdown();
            }
        }

        [Fact]
        public void ManagerConvertsArchivesAndTheirParts()
        {
            // Only the converter set of this configuration is used here, and nothing is indexed.
            string config = TestEnv.WriteConfig(dir, "http://127.0.0.1:1", "unused");
            string zip = Path.Combine(dir, "b.zip");
            using (var za = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var w = new StreamWriter(za.CreateEntry("part.txt").Open()))
                w.Write("text inside the zip");
            var manager = new FileToTextManager(config, false);
            Assert.Contains("default", manager.ConverterNames);

            ExtractInfo info = manager.ExtractFile("default", zip);
            // The ZIP body holds both the entry list and the text of part.txt, so unpacked parts
            // are converted as well.
            Assert.Contains("part.txt", info.Body);
            Assert.Contains("text inside the zip", info.Body);
            // A .bin file matches no file type of the set and gives an empty body, and a converter
            // name that is not configured throws KeyNotFoundException.
            Assert.Empty(manager.ExtractFile("default", Write("c.bin", "binary")).Body);
            Assert.Throws<KeyNotFoundException>(() => manager.ExtractFile("other", zip));
            manager.Shutdown();
        }

        [Fact]
        public void ContentFilterExcludesByTheFirstMatchingRule()
        {
            // A single rule with order 1 excludes (Include = false) any content whose file name
            // ends with .tmp.
            var rule = new ContentFilterElement { Order = 1, Include = false, FilterConditions = new Nornenia.Config.ConfigurationElementCollection<ContentFilterCondition>() };
            rule.FilterConditions.Add(new ContentFilterCondition { Name = "FileName", Operator = FilterOperator.EndsWith, Value = ".tmp" });
            var named = new NamedContentFilter { Name = "noTemp", ContentFilter = new Nornenia.Config.ConfigurationElementCollection<ContentFilterElement>() };
            named.ContentFilter.Add(rule);

            IContentFilter filter = ContentFilterManager.CreateIfConfigured(new[] { named });
            Assert.False(filter.IncludeContent("noTemp", ContentNamed("x.tmp")));
            Assert.True(filter.IncludeContent("noTemp", ContentNamed("x.txt")));
            // A null filter name applies no filter, while a name that is not configured throws.
            Assert.True(filter.IncludeContent(null, ContentNamed("x.tmp")));
            Assert.Throws<KeyNotFoundException>(() => filter.IncludeContent("unknown", ContentNamed("x.txt")));

            // With no configuration the manager still returns a filter, which includes the content
            // and reports no filter for the name.
            IContentFilter none = ContentFilterManager.CreateIfConfigured(null);
            Assert.True(none.IncludeContent("noTemp", ContentNamed("x.tmp")));
            Assert.False(none.HasFilterOrDefault("noTemp"));
        }

        /// <summary>A content whose file has the given name (other members answer their defaults).</summary>
        private static IContent ContentNamed(string fileName)
        {
            // The proxy answers File with the given file info, and every other member with the
            // default of its return type.
            return (IContent)new ContentProxy(new NorneniaFileInfoSimple(new MemoryStream(), fileName)).GetTransparentProxy();
        }

        private class ContentProxy : RealProxy
        {
            private readonly INorneniaFileInfo file;

            public ContentProxy(INorneniaFileInfo file) : base(typeof(IContent)) { this.file = file; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (System.Reflection.MethodInfo)call.MethodBase;
                // Each call arrives as a message, and get_File is the getter of the File property.
                // Value types get a new default instance, so an int member returns 0 and a bool
                // member returns false, while reference types and void get null.
                object result = method.Name == "get_File" ? file
                    : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
                // The ReturnMessage carries the result back to the caller with no out arguments.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
