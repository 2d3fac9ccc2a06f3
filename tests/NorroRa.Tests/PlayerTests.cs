/*
 * Drives timeline and recurring element players tick by tick and checks the time counting, the
 * task selection and the recurring starts that result. Helpers build a task and its holder, put
 * the holder into an element, and get each player from the container's factories. Each call to
 * Tick counts as one second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorroRa.Audio;
using NorroRa.Events;
using NorroRa.Models;
using NorroRa.Startup;
using Stylet;
using StyletIoC;
using Xunit;

namespace NorroRa.Tests
{
    // The players as the container's factories make them. TimelinePlayer builds a DispatcherTimer (WPF) and cannot
    // be made here, so the players run without a timeline player above them: a task that ends, asks for confirmation
    // or nags reports to it, and those paths are out of reach of these tests.
    [Collection("AppData")]
    public class PlayerTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// container.
        /// </summary>
        private readonly IContainer container = ContainerConfiguration.CreateBuilder().BuildContainer();

        // A task holder as ProfileManager makes one from a task: the task's defaults, enabled.
        private static TaskHolder Holder(ITaskHolderContainer element, string name, int length, bool isStopwatch = false)
        {
            Task task = new Task(Guid.NewGuid().ToString("N"), "category", name, length, isStopwatch, false, true, true, false, 0, true);
            // The holder is linked to its element and task by their IDs and copies the task's
            // length and flags.
            TaskHolder holder = new TaskHolder(Guid.NewGuid().ToString("N"), element.ID, task.ID, true, task.DefaultLength, task.IsStopwatch,
                task.IsConfirmationRequiredAfterLengthElapsed, task.IsContinuedAfterLengthElapsed, task.IsNagDuringConfirmationEnabled,
                task.IsCustomNagIntervalEnabled, task.CustomNagInterval, task.LogTaskHistory);
            holder.SetTask(task);
            element.AddTaskHolder(holder);
            return holder;
        }

        /// <summary>
        /// Between tests only the selection mode, the number of selections and whether a task may
        /// be picked again change.
        /// </summary>
        private static TimelineElement Element(TimelineElement.SelectionOption selection, int numberOfSelections, bool allowSameTask)
        {
            return new TimelineElement(Guid.NewGuid().ToString("N"), "timeline", null, null, true, selection, numberOfSelections, allowSameTask);
        }

        private TimelineElementPlayer Play(TimelineElement element)
        {
            // The tests read CurrentTaskHolderPlayer right after this call, so setting the element
            // already picks the first task.
            TimelineElementPlayer player = container.Get<ITimelineElementPlayerFactory>().CreateTimelineElementPlayer();
            player.SetTimelineElement(element);
            return player;
        }

        [Fact]
        public void TaskCountsOneSecondPerTickBeforeItsLengthAndRestartStartsItOver()
        {
            TimelineElement element = Element(TimelineElement.SelectionOption.SelectRandomly, 1, false);
            Holder(element, "Read", 3);
            TimelineElementPlayer player = Play(element);
            TaskHolderPlayer task = player.CurrentTaskHolderPlayer;
            Assert.Same(player, task.ParentTimelineElementPlayer);

            player.Tick();
            player.Tick();
            // Two ticks on a 3-second task: 2 seconds elapsed, one short of its length, so nothing
            // has ended or asks for confirmation.
            Assert.Equal(2, task.GetTimeElapsed());
            Assert.False(task.IsComplete);
            Assert.False(task.IsRequestingConfirmation);
            Assert.False(player.IsComplete);

            task.RestartTask();
            player.Tick();
            // Restarting sets the count back to zero, so one more tick reads 1, not 3.
            Assert.Equal(1, task.GetTimeElapsed());
        }

        [Fact]
        public void StopwatchTaskKeepsCountingPastItsLengthWithoutEnding()
        {
            TimelineElement element = Element(TimelineElement.SelectionOption.SelectRandomly, 1, false);
            // The length is 2, yet after 5 ticks the count is 5 and the task neither ends nor asks
            // for confirmation.
            Holder(element, "Free work", 2, isStopwatch: true);
            TimelineElementPlayer player = Play(element);

            for (int i = 0; i < 5; i++)
            {
                player.Tick();
            }

            Assert.Equal(5, player.CurrentTaskHolderPlayer.GetTimeElapsed());
            Assert.False(player.CurrentTaskHolderPlayer.IsComplete);
            Assert.False(player.CurrentTaskHolderPlayer.IsRequestingConfirmation);
            Assert.False(player.IsComplete);
        }

        [Fact]
        public void ElementPlaysEachPlayableTaskOnceSkipsOnesDisabledWhilePlayingThenCompletes()
        {
            // Only Read, Stopwatch and Write can play: Disabled is switched off before playing,
            // and No length has length 0 without being a stopwatch. The stopwatch with length 0
            // still plays.
            TimelineElement element = Element(TimelineElement.SelectionOption.SelectRandomlyUntilAllComplete, 1, false);
            TaskHolder read = Holder(element, "Read", 5);
            TaskHolder disabled = Holder(element, "Disabled", 5);
            disabled.IsEnabled = false;
            Holder(element, "No length", 0);
            TaskHolder stopwatch = Holder(element, "Stopwatch", 0, isStopwatch: true);
            TaskHolder write = Holder(element, "Write", 4);

            TimelineElementPlayer player = Play(element);
            // Selection is random, so the test records which holders played. A false from
            // HashSet.Add would mean one holder played twice.
            HashSet<TaskHolder> played = new HashSet<TaskHolder> { player.CurrentTaskHolderPlayer.taskHolder };
            player.Tick();

            // Skipping moves on (TimelinePlayer.GoToNextTask completes the current task, then calls this).
            player.GoToNextTask();
            Assert.True(played.Add(player.CurrentTaskHolderPlayer.taskHolder));

            // A task disabled while it plays is left on the next tick.
            player.CurrentTaskHolderPlayer.taskHolder.IsEnabled = false;
            player.Tick();
            Assert.True(played.Add(player.CurrentTaskHolderPlayer.taskHolder));
            // The tick that leaves the disabled task also counts one second for the task picked in
            // its place.
            Assert.Equal(1, player.CurrentTaskHolderPlayer.GetTimeElapsed());

            Assert.Equal(new HashSet<TaskHolder> { read, stopwatch, write }, played);
            Assert.False(player.HasAnotherTaskHolder());
            player.GoToNextTask();
            player.Tick();
            // After moving on with nothing left and one more tick, no task is current and the
            // element is complete.
            Assert.Null(player.CurrentTaskHolderPlayer);
            Assert.True(player.IsComplete);
        }

        [Fact]
        public void RandomSelectionStopsAfterItsNumberOfSelectionsAndRepeatsATaskOnlyWhenAllowed()
        {
            TimelineElement repeating = Element(TimelineElement.SelectionOption.SelectRandomly, 2, true);
            TaskHolder only = Holder(repeating, "Stretch", 5);
            TimelineElementPlayer player = Play(repeating);
            TaskHolderPlayer first = player.CurrentTaskHolderPlayer;
            // Two selections with repeats allowed: the single holder is picked again, in a new
            // TaskHolderPlayer, and that uses up both selections.
            Assert.True(player.HasAnotherTaskHolder());
            player.GoToNextTask();
            Assert.NotSame(first, player.CurrentTaskHolderPlayer);
            Assert.Same(only, player.CurrentTaskHolderPlayer.taskHolder);
            Assert.False(player.HasAnotherTaskHolder());

            TimelineElement notRepeating = Element(TimelineElement.SelectionOption.SelectRandomly, 2, false);
            Holder(notRepeating, "Stretch", 5);
            // Without repeats, a single holder gives only one selection, even though two are
            // allowed.
            Assert.False(Play(notRepeating).HasAnotherTaskHolder());
        }

        [Fact]
        public void RecurringElementStartsAnInstanceEachRepeatIntervalUnlessItWaitsForTheRunningOne()
        {
            // No audio device here: without a sound for the start, PlaySound returns before opening the output.
            container.Get<SoundManager>().SetSound(SoundManager.SoundType.RecurringElementStarted, null);
            Recorder<TimelinePlayerRecurringElementInstanceStartedEvent> recorder = new Recorder<TimelinePlayerRecurringElementInstanceStartedEvent>(container.Get<IEventAggregator>());
            RecurringElementPlayer overlapping = PlayRecurring(isWaitForTaskFinishEnabled: false);
            RecurringElementPlayer waiting = PlayRecurring(isWaitForTaskFinishEnabled: true);

            for (int i = 0; i < 4; i++)
            {
                overlapping.Tick();
                waiting.Tick();
            }

            // Started at once (no initial delay), then again 3 seconds later, the first one still running.
            Assert.Equal(2, overlapping.recurringElementInstances.Count);
            // The first instance has counted all four ticks. The second, started at the 3-second
            // mark, has counted only the last one.
            Assert.Equal(4, overlapping.recurringElementInstances[0].CurrentTaskHolderPlayer.GetTimeElapsed());
            Assert.Equal(1, overlapping.recurringElementInstances[1].CurrentTaskHolderPlayer.GetTimeElapsed());
            // The waiting player starts no second instance, because its first one, 10 seconds
            // long, is still running.
            Assert.Single(waiting.recurringElementInstances);
            Assert.True(waiting.HasActiveInstances);
            Assert.Equal(3, recorder.Messages.Count);
            // The start events for the overlapping player name its instances in the order of its
            // instance list.
            Assert.Equal(overlapping.recurringElementInstances, recorder.Messages.Select(m => m.recurringElementInstancePlayer).Where(i => i.recurringElementPlayer == overlapping));
        }

        private RecurringElementPlayer PlayRecurring(bool isWaitForTaskFinishEnabled)
        {
            // The 0 and 3 give the missing initial delay and the 3-second repeat interval the test
            // relies on. Only the last argument, whether to wait for the running instance, differs
            // between the two players.
            RecurringElement element = new RecurringElement(Guid.NewGuid().ToString("N"), "timeline", null, null, true,
                RecurringElement.SelectionOption.SelectRandomly, 1, false, 0, 3, true, false, isWaitForTaskFinishEnabled);
            // A 10-second task outlasts the four ticks, so the first instance is still running
            // when the interval comes round.
            Holder(element, "Drink water", 10);
            RecurringElementPlayer player = container.Get<IRecurringElementPlayerFactory>().CreateRecurringElementPlayer();
            player.SetRecurringElement(element);
            return player;
        }
    }
}
