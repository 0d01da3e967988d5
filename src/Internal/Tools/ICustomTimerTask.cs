/*
 * Declares a timer task contract with a settable delay in seconds, a launcher that takes an
 * Action, a timeout validity check and a stop call.
 */
using System;

namespace LansaVan.Core.Internal.Tools
{
    internal interface ICustomTimerTask
    {
        double DelayInSeconds { get; set; }

        void LaunchTask(Action action);

        bool IsTimeoutValid();

        void StopTask();
    }
}
