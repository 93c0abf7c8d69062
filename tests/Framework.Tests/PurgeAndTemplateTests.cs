/*
 * Unit checks of several helper types: the allowed PurgeStatus switches, DocTemplate id forms and
 * template path kinds, ErrorValuesList counting, and ElementFieldParser conversion with its write
 * guard.
 */
using System.Collections.Generic;
using inPoint.Common.DocTemplates;
using inPoint.Common.HierarchyItemUtils;
using inPoint.Common.Purge;
using Nornenia.Unify.Common;
using Xunit;

namespace Framework.Tests
{
    public class PurgeAndTemplateTests
    {
        /// <summary>
        /// Each row gives a from status, a to status and whether the switch is allowed; switching a
        /// status to itself is refused.
        /// </summary>
        [Theory]
        [InlineData(PurgeStatus.StatusCreated, PurgeStatus.StatusListItem, true)]
        [InlineData(PurgeStatus.StatusValidated, PurgeStatus.Verify, true)]
        [InlineData(PurgeStatus.Verify, PurgeStatus.Supercede, true)]
        [InlineData(PurgeStatus.StatusCreated, PurgeStatus.Verify, false)]
        [InlineData(PurgeStatus.AuditReady, PurgeStatus.Supercede, false)]
        [InlineData(PurgeStatus.StatusListItem, PurgeStatus.StatusListItem, false)]
        public void PurgeStatusSwitches(PurgeStatus from, PurgeStatus to, bool allowed)
        {
            Assert.Equal(allowed, from.CanSwitch(to));
        }

        [Fact]
        public void TemplateIdsAndPaths()
        {
            // A plain number counts as a new id, and a leading "old_" marks an old one.
            Assert.True(DocTemplate.IsNewId("42"));
            Assert.False(DocTemplate.IsNewId("old_x"));
            Assert.True(DocTemplate.IsOldId("old_invoice"));
            var byUri = new DocTemplate { TemplatePath = "nornenia-item://h=1" }.GetTemplatePathInfo(null, false);
            Assert.Equal("nornenia-item://h=1", Assert.IsType<DocTemplate.TemplatePathItemUri>(byUri).ItemURI);
            Assert.IsType<DocTemplate.TemplatePathFile>(new DocTemplate { TemplatePath = "a.docx" }.GetTemplatePathInfo(null, false));
            // An item path with nothing after the scheme throws when the second argument is true.
            Assert.Throws<System.ArgumentException>(() => new DocTemplate { TemplatePath = "nornenia-item://" }.GetTemplatePathInfo(null, true));
        }

        [Fact]
        public void ErrorListCountsKeptMessages()
        {
            var list = new ErrorValuesList();
            // The null message is skipped, so AddMessages returns 0 and adds nothing to the list.
            Assert.Equal(0, list.AddMessages("x", "in", new List<LogMessage> { null }));
            Assert.Equal(1, list.AddInfos("y", "in", "note", ""));
            Assert.False(list.HasErrors);
            list.AddMessages("z", "in", new List<LogMessage> { new LogMessage(ParserMessageType.Error, null, "bad") });
            Assert.True(list.HasErrors);
            // Count is 2: the info from AddInfos and the error message, while the skipped null
            // adds nothing.
            Assert.Equal(2, list.Count);
        }

        [Fact]
        public void FieldParserConvertsExtraFieldsAndGuardsOthers()
        {
            var parser = new ElementFieldParser();
            // The text "12.5" is converted to the decimal 12.5 for the number extra field.
            Assert.Equal(12.5m, parser.Parse(ElementField.NumberExField0, "n", "12.5").Value);
            // DocId is parsed but marked as not writable, and its value 7 passes through
            // unchanged.
            FieldResult readOnly = parser.Parse(ElementField.DocId, "id", 7);
            Assert.False(readOnly.CanWrite);
            Assert.Equal(7, readOnly.Value);
            // Text that is not a date throws ArgumentException for the date extra field.
            Assert.Throws<System.ArgumentException>(() => parser.Parse(ElementField.DateTimeExField0, "d", "no date"));
        }
    }
}
