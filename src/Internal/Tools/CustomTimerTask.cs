using System.Timers;
using LansaVan.Core.External.Tools;
using Timer = System.Timers.Timer;

namespace LansaVan.Core.Internal.Tools
{
    /// <summary>
    /// A one-shot timer. Each launch cancels any pending one, and the task runs once on a timer
    /// thread.
    /// </summary>
    class CustomTimerTask : ICustomTimerTask
    {
        private double delayInSeconds;
        private long? startTimetamp;
        private Timer timer;
        private System.Action task;

        public CustomTimerTask(double delayInSeconds)
        {
            this.delayInSeconds = delayInSeconds;
        }
        /// <summary>
        /// Makes sure the timer is stopped if the object is collected while it is still armed.
        /// </summary>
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
        /// Returns false before the first launch. After a launch, it is true while less than
        /// DelayInSeconds has passed since the launch.
        /// </summary>
        public bool IsTimeoutValid()
        {
            if(startTimetamp is null)
                return false;
            return (Time.GetTimestampInMilliseconds() - startTimetamp.Value) < delayInSeconds * 1000;
        }
        
        public void LaunchTask(System.Action task)
        {
            if (timer != null)
            {
                StopTask();
            }
            this.task = task;
            // A delay of 2.5 seconds gives 2500 ms. A zero or negative delay makes the Timer
            // constructor throw.
            timer = new Timer(delayInSeconds * 1000);
            // Fires once rather than repeating.
            timer.AutoReset = false;
            timer.Elapsed += OnTimerElapsed;
            timer.Enabled = true;
            startTimetamp = Time.GetTimestampInMilliseconds();
        }
        
        public void StopTask()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// The task runs before the timer is disposed.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            task.Invoke();
            StopTask();
        }
    }
}
