/*
 * Tests the obsolete template helpers. Script replaces variables in a text, and
 * CopyDocumentToVariables copies document values into a variable map. DocTemplates.Load reads
 * template lists from version folders under the application base, where a tenant's list overrides
 * the default one by template name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using inPoint.Common.DocTemplates;
using InPoint.CorePlugin;
using Nornenia.Unify.Common;
using Xunit;

namespace Framework.Tests
{
#pragma warning disable 618 // old-style template types are [Obsolete]
    public class OldStyleTemplateTests
    {
        [Fact]
        public void ScriptReplacesVariablesAndEscapes()
        {
            var script = new Script("1.0", 1);
            var vars = new Dictionary<string, string> { { "target", "Offer" }, { "Extension", ".docx" } };
            // "{{" becomes "{", "{TARGET}" matches "target" regardless of case and gives "Offer",
            // "}}" becomes "}", and "{extension}" gives ".docx".
            Assert.Equal("{Offer}_2024.docx", script.EvaluateAsIs("{{{TARGET}}}_2024{extension}", vars));
            // A variable that is missing from the map throws ArgumentException instead of being
            // left in the text.
            Assert.Throws<ArgumentException>(() => script.EvaluateAsIs("{missing}", vars));
        }

        [Fact]
        public void DocumentVariablesDoNotOverrideGivenOnes()
        {
            var vars = new Dictionary<string, string> { { "WebDavName", "kept" } };
            // WebDavName is already in the map and keeps its value, while the absent Extension is
            // added from the document.
            DocTemplates.CopyDocumentToVariables(new HierarchyDocument { WebDavName = "doc.docx", Extension = ".docx" }, vars);
            Assert.Equal("kept", vars["WebDavName"]);
            Assert.Equal(".docx", vars["Extension"]);
        }

        [Fact]
        public void LoadMergesPluginFoldersTenantWins()
        {
            // A random tenant also makes the version folder name unique, so the test does not pick
            // up folders from other runs.
            int tenant = new Random().Next(100000, 999999);
            string version = "77." + tenant;
            string versionDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataRoot_" + version);
            try
            {
                // Load returns null before any template folder exists.
                Assert.Null(DocTemplates.Load(version, tenant));
                Write(Path.Combine(versionDir, "DEFAULT"), "<Template name='Letter' templatePath='a.docx' /><Template name='Memo' templatePath='m.docx' />");
                Write(Path.Combine(versionDir, "DataRoot_" + tenant), "<Template name='letter' templatePath='b.docx' isDefault='true' />");

                // The extra ".3" segment is ignored, so the folder written for version is still
                // found.
                TemplateCollection list = DocTemplates.Load(version + ".3", tenant);
                Assert.Equal(2, list.Template.Length);
                // "letter" from the tenant replaces "Letter" at the same first position despite
                // the different case, and "Memo" from DEFAULT stays: 2 templates in all.
                Assert.Equal("b.docx", list.Template[0].templatePath);
                Assert.True(list.Template[0].isDefault);
                Assert.Equal("Memo", list.Template[1].name);
                // A blank name yields no document to use.
                Assert.Null(DocTemplates.GetDocumentToUse(" ", tenant).Result);
            }
            finally
            {
                if (Directory.Exists(versionDir)) Directory.Delete(versionDir, true);
            }
        }

        private static void Write(string folder, string templates)
        {
            Directory.CreateDirectory(folder);
            // Wraps the template elements in a Templates root and saves them under the file name
            // that Load reads.
            File.WriteAllText(Path.Combine(folder, DocTemplates.TemplatesFileName), "<Templates>" + templates + "</Templates>");
        }
    }
#pragma warning restore 618
}
