/*
 * Declares a releasable contract for four timers: alive, currency accrual, request and activity.
 * Each timer has its own Task-returning tick event and its own reset method. There are also bulk
 * start, stop and reset calls, a read-only IsEnable flag and a parameterless configuration update.
 */
using System;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface ITimerService : IReleasable
    {
        event Func<Task> OnAliveTimerTick;
        event Func<Task> OnCurrencyAccrualTimerTick;
        event Func<Task> OnRequestTimerTick;
        event Func<Task> OnActivityTimerTick;

        bool IsEnable { get; }

        void StartAllTimers();

        void StopAllTimers();

        void ResetAllTimers();

        /// <summary>
        /// This takes no arguments, so the new settings are not passed in by the caller.
        /// </summary>
        void UpdateTimersConfiguration();

        void ResetAliveTimer();

        void ResetCurrencyAccrualsTimer();

        void ResetRequestTimer();

        void ResetActivityTimer();
    }
}
