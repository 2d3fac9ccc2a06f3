/*
 * Checks two small model rules: a time length holder reports a minutes edit once and converts it
 * to seconds, and a task group takes a given task only once.
 */
using NorroRa.Models;
using Xunit;

namespace NorroRa.Tests
{
    public class ModelRulesTests
    {
        [Fact]
        public void AnEmptyLengthHolderReportsEachEdit()
        {
            TimeLengthHolder holder = new TimeLengthHolder();
            int changes = 0;
            holder.LengthChanged += () => changes++;

            holder.Minutes = "5";

            Assert.Equal(1, changes);
            // Five minutes is 5 × 60 = 300 seconds.
            Assert.Equal(300, holder.GetLengthInSeconds());
        }

        [Fact]
        public void ANewTaskGroupTakesATaskOnce()
        {
            TaskGroup group = new TaskGroup();
            Task task = new Task("id", null, "Read", 60, false, false, true, false, false, 0, true);

            Assert.True(group.AddTask(task));
            Assert.False(group.AddTask(task));
        }
    }
}
