/*
 * Turns four periodic System.Timers.Timer ticks into work on a shared task queue. Each timer's
 * Elapsed handler does not run subscriber code itself. It enqueues an async item at Normal
 * priority, and that item raises the matching public event when the queue runs it. StartAllTimers
 * reads the intervals from the active project before enabling the timers. StopAllTimers and
 * ResetAllTimers require a prior start, tracked by IsEnable.
 */
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Parameters;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal class TimerService : ITimerService, IReleasable
    {
        #region Events

        /// <summary>
        /// Each event is invoked from the queued item, not from the timer thread. When several
        /// handlers subscribe, awaiting a multicast Func&lt;Task&gt; awaits only the task returned
        /// by the last one.
        /// </summary>
        public event Func<Task> OnAliveTimerTick;
        public event Func<Task> OnCurrencyAccrualTimerTick;
        public event Func<Task> OnRequestTimerTick;
        public event Func<Task> OnActivityTimerTick;

        #endregion

        #region Properties

        /// <summary>
        /// Set only by StartAllTimers and StopAllTimers. The per-timer reset methods and
        /// UpdateTimersConfiguration neither read nor change it.
        /// </summary>
        public bool IsEnable { get; private set; }

        #endregion

        #region Fields

        private IStateManager stateManager;
        private ITaskQueue mainTaskQueue;

        /// <summary>
        /// A new Timer starts disabled and keeps its default interval until
        /// UpdateTimersConfiguration runs, which StartAllTimers always does first.
        /// </summary>
        private Timer aliveTimer = new Timer();
        private Timer currencyAccrualTimer = new Timer();
        private Timer requestTimer = new Timer();
        private Timer activityTimer = new Timer();

        #endregion

        #region Constructor

        /// <summary>
        /// Throws if either dependency is null. Handlers are attached here once, so starting and
        /// stopping repeatedly never adds duplicate subscriptions.
        /// </summary>
        public TimerService(IStateManager stateManager, ITaskQueue mainTaskQueue)
        {
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(mainTaskQueue, nameof(mainTaskQueue));

            this.stateManager = stateManager;
            this.mainTaskQueue = mainTaskQueue;

            aliveTimer.Elapsed += AliveTimerTickEventHandler;
            currencyAccrualTimer.Elapsed += CurrencyAccrualTimerTickEventHandler;
            requestTimer.Elapsed += RequestTimerTickEventHandler;
            activityTimer.Elapsed += ActivityTimerTickEventHandler;
        }

        #endregion

        #region Default Overridden Methods

        /// <summary>
        /// Handlers are detached before the timers are disposed. The fields are then null, so any
        /// later call on this service throws NullReferenceException; a tick already running when
        /// this happens enqueues nothing.
        /// </summary>
        public void Release()
        {
            aliveTimer.Elapsed -= AliveTimerTickEventHandler;
            currencyAccrualTimer.Elapsed -= CurrencyAccrualTimerTickEventHandler;
            requestTimer.Elapsed -= RequestTimerTickEventHandler;
            activityTimer.Elapsed -= ActivityTimerTickEventHandler;

            aliveTimer.Dispose();
            currencyAccrualTimer.Dispose();
            requestTimer.Dispose();
            activityTimer.Dispose();
            aliveTimer = null;
            currencyAccrualTimer = null;
            requestTimer = null;
            activityTimer = null;
            stateManager = null;
            mainTaskQueue = null;
        }

        #endregion

        #region Interface Members

        /// <summary>
        /// Calling this twice without a stop throws. Intervals are loaded before any timer is
        /// enabled, so the first tick of each timer already uses the project's values.
        /// </summary>
        public void StartAllTimers()
        {
            AssertThatTimersAreNotEnable();

            UpdateTimersConfiguration();

            aliveTimer.Enabled = true;
            currencyAccrualTimer.Enabled = true;
            requestTimer.Enabled = true;
            activityTimer.Enabled = true;

            IsEnable = true;
        }

        /// <summary>
        /// Only disables the timers, keeping their intervals and handlers. Items already enqueued
        /// by earlier ticks are not withdrawn and may still raise events.
        /// </summary>
        public void StopAllTimers()
        {
            AssertThatTimersAreEnable();

            aliveTimer.Enabled = false;
            currencyAccrualTimer.Enabled = false;
            requestTimer.Enabled = false;
            activityTimer.Enabled = false;

            IsEnable = false;
        }

        /// <summary>
        /// Throws unless the timers were started. The single-timer reset methods below skip this
        /// check.
        /// </summary>
        public void ResetAllTimers()
        {
            AssertThatTimersAreEnable();

            aliveTimer.Reset();
            currencyAccrualTimer.Reset();
            requestTimer.Reset();
            activityTimer.Reset();
        }

        /// <summary>
        /// Reads the active project on every call, so a new project's timeouts apply only after
        /// this runs again. System.Timers.Timer treats intervals as milliseconds and rejects values
        /// of zero or less with an exception.
        /// </summary>
        public void UpdateTimersConfiguration()
        {
            var activeProject = stateManager.GetActiveProject();

            aliveTimer.Interval = activeProject.AliveTimeout;
            currencyAccrualTimer.Interval = activeProject.CurrencyAggregationTimeout;
            requestTimer.Interval = activeProject.TimeForRequest;
            // Fixed, unlike the other three intervals, which come from the active project's
            // settings.
            activityTimer.Interval = TimeParameters.ACTIVITY_UPDATE_INTERVAL;
        }

        /// <summary>
        /// No IsEnable check here, so this works on a stopped timer as well.
        /// </summary>
        public void ResetAliveTimer()
            => aliveTimer.Reset();

        public void ResetCurrencyAccrualsTimer()
            => currencyAccrualTimer.Reset();

        public void ResetRequestTimer()
            => requestTimer.Reset();

        public void ResetActivityTimer()
            => activityTimer.Reset();

        #endregion

        #region Private Methods

        /// <summary>
        /// Both guards throw a plain Exception, so a caller cannot tell them apart from other
        /// failures by type.
        /// </summary>
        private void AssertThatTimersAreEnable()
        {
            if (!IsEnable)
            {
                throw new Exception("Timers are not enable!");
            }
        }

        private void AssertThatTimersAreNotEnable()
        {
            if (IsEnable)
            {
                throw new Exception("Timers are enable!");
            }
        }

        #region EventHandlers

        private void AliveTimerTickEventHandler(object sender, ElapsedEventArgs args)
        {
            // The null check on the event runs when the queue executes the item, not at tick time.
            // A subscriber added between the tick and execution still receives the call.
            mainTaskQueue?.EnqueueWithoutCallback(async () =>
            {
                if (OnAliveTimerTick != null)
                {
                    await OnAliveTimerTick();
                }
            }, TaskPriority.Normal);
        }

        private void CurrencyAccrualTimerTickEventHandler(object sender, ElapsedEventArgs args)
        {
            // Logged on the timer thread before enqueuing, so the entry marks the tick itself, not
            // the later execution of the queued item.
            Log.Debug(this, DebugLogs.CurrencyAccrualsTimerTick());

            mainTaskQueue?.EnqueueWithoutCallback(async () =>
            {
                if (OnCurrencyAccrualTimerTick != null)
                {
                    await OnCurrencyAccrualTimerTick();
                }
            }, TaskPriority.Normal);
        }

        private void RequestTimerTickEventHandler(object sender, ElapsedEventArgs args)
        {
            mainTaskQueue?.EnqueueWithoutCallback(async () =>
            {
                if (OnRequestTimerTick != null)
                {
                    await OnRequestTimerTick();
                }
            }, TaskPriority.Normal);
        }

        private void ActivityTimerTickEventHandler(object sender, ElapsedEventArgs args)
        {
            mainTaskQueue?.EnqueueWithoutCallback(async () =>
            {
                if (OnActivityTimerTick != null)
                {
                    await OnActivityTimerTick();
                }
            }, TaskPriority.Normal);
        }

        #endregion

        #endregion
    }
}
