/*
 * Runs one shared Windows Forms timer that calls every subscribed handler each 15 minutes. The
 * timer is created and started on the first Subscribe, and it is stopped, detached and disposed
 * when Unsubscribe leaves no subscribers, so calls should come in pairs.
 */
using System;
using System.Collections;
using System.Windows.Forms;


namespace DalleZo.Welmenia.Charts
{
    class SharedTimer
    {
        private static ArrayList mySubscribers = new ArrayList();

        private static Timer myTimer = null;
        private const int periodInMinutes = 15;

        public static void Subscribe(EventHandler handler)
        {
            if (SharedTimer.mySubscribers.Count == 0)
            {
                SharedTimer.myTimer = new Timer();
                // The interval is 15 * 60 * 1000 = 900000 milliseconds.
                SharedTimer.myTimer.Interval = SharedTimer.periodInMinutes * 60 * 1000;
                SharedTimer.myTimer.Tick += OnTimerTick;
                SharedTimer.myTimer.Start();
            }
            // The list keeps duplicates, so a handler added twice runs twice per tick, and Remove
            // drops only one copy.
            SharedTimer.mySubscribers.Add(handler);
        }

        public static void Unsubscribe(EventHandler handler)
        {
            SharedTimer.mySubscribers.Remove(handler);
            if (SharedTimer.mySubscribers.Count == 0)
            {
                SharedTimer.myTimer.Stop();
                SharedTimer.myTimer.Tick -= OnTimerTick;
                SharedTimer.myTimer.Dispose();
                SharedTimer.myTimer = null;
            }
        }

        private static void OnTimerTick(object sender, EventArgs e)
        {
            foreach (EventHandler eh in SharedTimer.mySubscribers)
            {
                // Each handler gets the timer as its sender.
                eh(sender, e);
            }
        }
    }

}
