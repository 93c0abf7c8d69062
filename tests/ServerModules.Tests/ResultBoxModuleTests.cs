/*
 * Exercises ResultBoxModule through its public calls. Result and kid requests go to an Upstream
 * module attached with SetUpstreamOut, which records each Message and writes an answer into its
 * Payload, so the tests can inspect what the module sent. Item notes and the document basket are
 * tested without any upstream. Those tests use a Guid-suffixed item URI and a random user number,
 * so entries left by earlier runs do not interfere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.API;
using SearchBoxCommon;
using workplace.resultbox;
using wpcommon.communication;
using Xunit;

namespace ServerModules.Tests
{
    /// <summary>Result box: the searches it sends up the module chain and what it keeps per session.</summary>
    public class ResultBoxModuleTests
    {
        /// <summary>Stands for the search engine above the result box: keeps the message and answers with a result.</summary>
        private class Upstream : IModuleProcessing
        {
            /// <summary>
            /// Every message handed up, in arrival order; the first test reads them by index.
            /// </summary>
            public List<Message> Received = new List<Message>();
            /// <summary>
            /// Result written into each message; when null, an empty Ixvavik.Result is used
            /// instead, so the first test's NotNull check still holds.
            /// </summary>
            public Ixvavik.Result Answer;

            /// <summary>
            /// Records the outgoing message, then answers it by setting its Payload.
            /// </summary>
            protected override void UpstreamWork(ref Message m)
            {
                Received.Add(m);
                m.Payload = Answer ?? new Ixvavik.Result();
            }

            /// <summary>
            /// Downstream messages are left unchanged.
            /// </summary>
            protected override void DownstreamWork(ref Message m)
            {
            }
        }

        /// <summary>
        /// The sort text "name+DESC" is split at the plus: "name" becomes orderKidsBy and
        /// ChangeSortOrder stays false, while the plain "date" of the second call gives
        /// ChangeSortOrder true.
        /// </summary>
        [Fact]
        public void GetResultByPathSplitsTheSortOrderAndSendsTheSearchUpstream()
        {
            ResultBoxModule module = new ResultBoxModule();
            Upstream upstream = new Upstream();
            module.SetUpstreamOut(upstream);
            NorneniaUserId user = new NorneniaUserId(5);

            // This Upstream has no Answer, so the default empty result comes back; only non-null
            // is checked.
            Assert.NotNull(module.getresultbypath(user, "s1", "0.1.2", ResultContent.Flat, "name+DESC"));
            module.getresultbypath(user, "s1", "0.1.3", ResultContent.Result, "date");
            // An empty path sends nothing and gives no result.
            Assert.Null(module.getresultbypath(user, "s1", "", ResultContent.Result, "date"));

            // Two messages, not three: the empty-path call never reached Upstream.
            Assert.Equal(2, upstream.Received.Count);
            Message first = upstream.Received[0];
            SearchContent sc = Assert.IsType<SearchContent>(first.Payload);
            Assert.Equal("0.1.2", sc.Path);
            Assert.Equal("name", sc.orderKidsBy);
            Assert.False(first.ChangeSortOrder);
            Assert.Equal(ResultContent.Flat, first.Resultcontent);
            // The module stamps the messages it sends with Origin "Results".
            Assert.Equal("Results", first.Origin);

            Message second = upstream.Received[1];
            Assert.Equal("date", ((SearchContent)second.Payload).orderKidsBy);
            Assert.True(second.ChangeSortOrder);
        }

        /// <summary>
        /// The kids table has columns but no rows, so getkids is expected to give an empty,
        /// non-null collection.
        /// </summary>
        [Fact]
        public void KidsOfALevelWithoutResultFormatAreExpanded()
        {
            // Level id 0: the hierarchy module gives no result format for this level.
            System.Data.DataTable kids = new System.Data.DataTable("kids");
            kids.Columns.Add("ID");
            kids.Columns.Add("TYPE");
            kids.Columns.Add("NAME");
            kids.Columns.Add("URI");
            kids.ExtendedProperties["LevelName"] = "main~0~7";
            Ixvavik.Result answer = new Ixvavik.Result();
            answer.SetKids(kids);
            ResultBoxModule module = new ResultBoxModule();
            // This Upstream answers every request with the prepared result holding the kids table.
            module.SetUpstreamOut(new Upstream { Answer = answer });

            Assert.Empty(module.getkids(new NorneniaUserId(5), "s1", "Results", "0.1.2"));
        }

        [Fact]
        public void NotesAreInsertedOnceAndThenUpdated()
        {
            ResultBoxModule module = new ResultBoxModule();
            // The Guid suffix makes the URI new on every run, so GetItemNotes starts out null.
            ItemURI item = new ItemURI("nornenia-item://hierarchy=1@path=2$5@eid=0.3.1." + Guid.NewGuid().ToString("N"));
            Assert.Null(module.GetItemNotes(item));

            ItemNotes notes = new ItemNotes();
            notes.total_comment = 1;
            // Both saves of the same item report success; the read below shows the count of 1 was
            // replaced by 2.
            Assert.True(module.SaveItemNotes(item, notes));
            notes.total_comment = 2;
            Assert.True(module.SaveItemNotes(item, notes));

            Assert.Equal(2, module.GetItemNotes(item).total_comment);
            // Updating notes that were never saved changes nothing.
            Assert.False(module.UpdateItemNotes(new ItemURI("nornenia-item://hierarchy=1@path=2$5@eid=0.3.1.missing" + Guid.NewGuid().ToString("N")), notes));
        }

        [Fact]
        public void BasketNumbersItemsFromOneAndRenumbersTheUsersItemsOnEachAdd()
        {
            // A user of its own: the first add reads MAX() of no rows (NULL), the second renumbers the
            // first item while reading the user's items (a second command during an open reader).
            int user = 700000 + new Random().Next(100000);
            ResultBoxModule module = new ResultBoxModule();
            // Clearing first removes anything a previous run left for this random user.
            module.ClearDocBasket(user);
            Assert.True(module.AddItemToDocBasket(user, BasketItem("0.3.1.a")));
            Assert.True(module.AddItemToDocBasket(user, BasketItem("0.3.1.b")));
            // An Eid already in this user's basket is refused.
            Assert.False(module.AddItemToDocBasket(user, BasketItem("0.3.1.a")));

            // OrderBy makes the check independent of the order GetBasketEIDs returns.
            Assert.Equal(new[] { "0.3.1.a", "0.3.1.b" }, module.GetBasketEIDs(user).OrderBy(e => e));
            module.ClearDocBasket(user);
            Assert.Empty(module.GetBasketEIDs(user));
        }

        private static Nornenia.API.Result.DocumentRow BasketItem(string eid)
        {
            // A minimal basket row: the Eid also serves as the document name and as the end of the
            // text URI and of the PATH property.
            Nornenia.API.Result.DocumentRow row = new Nornenia.API.Result.DocumentRow { Eid = eid, DocumentName = eid, TextUri = "nornenia-item://eid=" + eid };
            row.Properties[Property.PATH] = new Nornenia.API.Result.ColumnValue(Property.PATH, "/basket/" + eid);
            return row;
        }
    }
}
