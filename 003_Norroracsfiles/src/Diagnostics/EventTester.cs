/*
 * Test helper that publishes events through a Stylet event aggregator from DispatcherTimer ticks,
 * which run on the dispatcher of the creating thread. Message timers go into one static list
 * shared by all instances, so the static methods pause and resume them together, while Stop
 * handles only this instance's newest message timer. Profile timers stay local and stop themselves
 * after a set count.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.Diagnostics
{
    public class EventTester
    {
        Stylet.IEventAggregator eventAggregator;
        DispatcherTimer timer;
        /// <summary>
        /// Shared by all message timers of this instance, so two of them continue one numbering.
        /// </summary>
        int counter;

        private static List<DispatcherTimer> timers = new List<DispatcherTimer>();
        public EventTester(Stylet.IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        public static void StopAllTimers()
        {
            foreach (var tmer in timers)
            {
                tmer.Stop();
            }
        }

        public static void StartAllTimers()
        {
            foreach (var tmer in timers)
            {
                tmer.Start();
            }
        }

        public void SendMessageOnInterval(string message, int intervalInMilliseconds)
        {
            // Overwrites the field, so Stop then acts only on the newest timer; Stop throws if
            // this never ran.
            timer = new DispatcherTimer();
            timers.Add(timer);

            timer.Tick += (o, e) =>
            {
                eventAggregator.Publish(new TestEvent(message + " : " + (counter).ToString()));
                counter++;

            };
            timer.Interval = new TimeSpan(0, 0, 0, 0, intervalInMilliseconds);
            timer.Start();
        }

        public void LoadProfileOnInterval(Profile profile, int intervalInMilliseconds, int numberOfTicks)
        {

            var timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, intervalInMilliseconds);
            timer.Tick += (o, e) =>
            {

                // With numberOfTicks 3, ticks one to three publish and the fourth stops the timer
                // without publishing.
                if (numberOfTicks <= 0)
                {
                    timer.Stop();
                    return;
                }

                eventAggregator.Publish(new LoadProfileEvent(profile));
                numberOfTicks--;

            };


            timer.Start();
        }
        public void Stop()
        {
            timer.Stop();
            timers.Remove(timer);
        }
    }

    public class TestEvent
    {
        public string TestString;
        public TestEvent(string testString)
        {
            this.TestString = testString;
        }
    }
}
