/*
 * Tests ItemNotes, a tree of user notes with nested answers: how ids are assigned, the JSON round
 * trip, deleting a subtree, and the rule that only the author may change a note.
 */
using Nornenia.API;
using Nornenia.Unify.Common;
using Xunit;

namespace Nornenia.API.Tests
{
    public class ItemNotesTests
    {
        [Fact]
        public void AnswersNestDeleteCountsTheSubtreeAndJsonRoundTrips()
        {
            var notes = new ItemNotes();
            UserNote first = notes.Add(new UserNote { text = "a", created_by = 1 });
            UserNote answer = notes.Add(first.comment_id, new UserNote { text = "b", created_by = 2 });
            notes.Add(answer.comment_id, new UserNote { text = "c", created_by = 2 });
            // Ids are given out in order 1, 2, 3 across all levels of nesting, and the highest id
            // is then 3.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { first.comment_id, answer.comment_id, notes.GetHighestNoteId() });

            ItemNotes copy = ItemNotes.FromJson(notes.AsJson());
            Assert.Equal("c", copy.FindNoteById(3).text);

            // Deleting the answer also removes the answer below it, leaving only the first note,
            // so total_comment drops from 3 to 1.
            Assert.True(notes.Delete(answer.comment_id));
            Assert.Equal(1, notes.total_comment);
            Assert.Null(notes.FindNoteById(3));
        }

        [Fact]
        public void OnlyTheAuthorMayChangeANote()
        {
            var notes = new ItemNotes();
            UserNote note = notes.Add(new UserNote { text = "a", created_by = 1 });
            var ex = Assert.Throws<inPointException>(() => notes.Modify(note.comment_id, "x", 2));
            Assert.Equal(inPointStatus.Security_Object_Access_Denied, ex.ErrorCode);
            Assert.Equal("x", notes.Modify(note.comment_id, "x", 1).text);
            // An unknown id yields null; this call passes no user argument.
            Assert.Null(notes.Modify(99, "y"));
        }
    }
}
