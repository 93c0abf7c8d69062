/*
 * Checks the shared hierarchy types. The element indexer routes each field to a typed property, an
 * extra field or a general store, and element formats round-trip their settings through a byte
 * array. Child types follow fixed rules, reminders classify their item URI and filter received
 * ones, and search parameters yield value pairs.
 */
using System;
using System.Collections.Generic;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using Xunit;

namespace Nornenia.Unify.Common.Tests
{
    public class HierarchyTypesTests
    {
        [Fact]
        public void ElementIndexerRoutesFieldsToPropertiesExtraFieldsAndOthers()
        {
            var element = new HierarchyElement();
            // Values arrive untyped: the text 42 becomes the integer Id, and the long 3 becomes
            // the Folder element type.
            element[ElementField.Eid] = "42";
            element[ElementField.Type] = 3L;
            // The text 12.5 is stored as a NumberExtraField holding the decimal 12.5; setting null
            // later removes that extra field.
            element[ElementField.NumberExField1] = "12.5";
            element[ElementField.Remark] = "note";

            Assert.Equal(42, element.Id);
            Assert.Equal(ElementType.Folder, element.ElementType);
            Assert.Equal(12.5m, Assert.IsType<NumberExtraField>(element.GetExtraField(ElementField.NumberExField1)).Value);
            Assert.Equal("note", element[ElementField.Remark]);

            element[ElementField.NumberExField1] = null;
            Assert.Null(element.GetExtraField(ElementField.NumberExField1));
        }

        [Fact]
        public void ElementFormatDataRoundTripsTheSettings()
        {
            var format = new ElementFormat { Id = 7, Plugins = new List<string> { "a", "b" }, TreeFolderVisibility = 2 };
            format.DocumentFieldViewSettings.Add(new DocumentFieldViewSettings { Field = DocumentField.Subject, Caption = "Subject", MaxLength = 80 });

            // Assigning Data from one format to another is expected to rebuild plugins, visibility
            // and field settings; an empty array gives no settings.
            var copy = new ElementFormat { Data = format.Data };

            Assert.Equal(new[] { "a", "b" }, copy.Plugins);
            Assert.Equal(2, copy.TreeFolderVisibility);
            Assert.Equal(80, copy.GetSetting(DocumentField.Subject).MaxLength);
            Assert.Null(copy.GetSetting(ElementField.Name));
            Assert.Empty(new ElementFormat { Data = new byte[0] }.ElementFieldViewSettings);
        }

        [Fact]
        public void ChildTypesFollowTheHierarchyRules()
        {
            Assert.True(HierarchyElement.ChildTypeIsAllowed(ElementType.Site, ElementType.Area));
            Assert.True(HierarchyElement.ChildTypeIsAllowed(ElementType.Folder, ElementType.Entries));
            Assert.False(HierarchyElement.ChildTypeIsAllowed(ElementType.Entries, ElementType.Folder));
            Assert.Empty(HierarchyElement.AllowedChildTypes(ElementType.Document));
        }

        [Fact]
        public void ReminderKnowsDocumentsAndFiltersReceivedOnes()
        {
            // The eid part of the URI marks a document. The second reminder was created by its own
            // recipient, user 2, so only the first counts as received.
            var onDocument = new Reminder { ItemUri = "nornenia-item://hierarchy=5@path=1@eid=0001", CreatorID = 1, RecipientUserId = 2, ActiveForCurrentUser = true };
            var own = new Reminder { ItemUri = "nornenia-item://hierarchy=5@path=1", CreatorID = 2, RecipientUserId = 2, ActiveForCurrentUser = true };

            Assert.True(onDocument.IsDocument);
            Assert.True(own.IsPendingForElement);
            var received = Reminder.GetCustomFilter(Reminder.CustomFilter.ReceivedOnly)(new List<Reminder> { onDocument, own });
            Assert.Equal(new[] { onDocument }, received);
        }

        [Fact]
        public void SearchParamPairNeedsTwoValues()
        {
            var between = new SearchParam { Operator = SearchOperator.Between, Values = new object[] { "1", 5 } };
            // With conversion on, the text 1 and the number 5 both become doubles; with it off the
            // mixed values throw, and a single non-pair value throws ArgumentException.
            Assert.Equal(new[] { 1.0, 5.0 }, between.GetValuePair<double>(true));
            Assert.Throws<InvalidCastException>(() => between.GetValuePair<double>(false));
            Assert.Throws<ArgumentException>(() => new SearchParam { Values = 3 }.GetValuePair<int>(true));
        }
    }
}
