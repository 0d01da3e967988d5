/*
 * Runs an action once after a delay and reports whether that delay is still running. LaunchTask
 * starts a fresh one-shot timer, replacing any earlier one, and records the start time. StopTask
 * or the finalizer disposes the timer, and all timer changes happen under one lock.
 */
using System.Timers;
using LansaVan.Core.External.Tools;

namespace LansaVan.Core.Internal.Tools
{
    class CustomTimerTask : ICustomTimerTask
    {
        private double delayInSeconds;
        private long? startTimestamp;
        private Timer timer;
        private System.Action task;
        private readonly object lockObject = new object();

        public CustomTimerTask(double delayInSeconds)
        {
            this.delayInSeconds = delayInSeconds;
        }
        ~CustomTimerTask()
        {
            StopTask();
        }

        public double DelayInSeconds
        {
            get => delayInSeconds;
            set => delayInSeconds = value;
        }

        /// <summary>
        /// Measured from the last launch, using the current delay. Returns false before any launch,
        /// and StopTask does not reset it. With a 2.5-second delay, 2400 ms after launch gives true
        /// and 2500 ms gives false.
        /// </summary>
        public bool IsTimeoutValid()
        {
            if(startTimestamp is null)
                return false;
            return (Time.GetTimestampInMilliseconds() - startTimestamp.Value) < delayInSeconds * 1000;
        }
        
        public void LaunchTask(System.Action task)
        {
            lock (lockObject)
            {
                if (timer != null)
                {
                    StopTask();
                }
                this.task = task;
                // The interval is in milliseconds, and System.Timers.Timer rejects an interval
                // that is not positive, so a zero or negative delay throws here.
                timer = new Timer(delayInSeconds * 1000);
                timer.AutoReset = false;
                timer.Elapsed += OnTimerElapsed;
                timer.Enabled = true;
                startTimestamp = Time.GetTimestampInMilliseconds();
            }
        }
        
        public void StopTask()
        {
            lock (lockObject)
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        /// <summary>
        /// A timer that a later launch replaced does nothing. The current one is disposed before
        /// its task runs, so a task that launches again keeps its new timer.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            System.Action elapsedTask;
            lock (lockObject)
            {
                // Also returns when StopTask has already set timer to null, so a stop that races
                // an elapsed event keeps the action from running.
                if (sender != timer)
                    return;
                elapsedTask = task;
                StopTask();
            }
            elapsedTask.Invoke();
        }
    }
}
