/*
 * Checks WfTask's choice of icon, its parsing of an inline style and where a group sort value is
 * stored.
 */
using Nornenia.API.Inbox;
using Xunit;

namespace Nornenia.API.Tests
{
    public class InboxTests
    {
        [Fact]
        public void TaskRowStyleIconAndSortSlots()
        {
            var task = new WfTask { Status = 1, BatchState = 99 };
            Assert.Equal("task-closed.png", WfTask.GetTaskImageName(task));
            // Setting a lock user switches the icon from closed to locked, so the lock wins over
            // the closed status.
            task.LockUser = new WfTask.User(3);
            Assert.Equal("task-lock.png", WfTask.GetTaskImageName(task));

            // Keys match regardless of case, the px unit is dropped, and the malformed entry
            // "bogus" is ignored.
            task.SetCustomStyle("Font-Size: 12px; foreground:Red; bogus", null);
            Assert.Equal("12", task.CustomStyleSL.FontSize);
            Assert.Equal("Red", task.CustomStyleSL.Foreground);

            task.SetGroupSortItemProperty(7, new[] { "A", "B" }, "b", false);
            Assert.Equal(7, task.SortItem2);
        }
    }
}
