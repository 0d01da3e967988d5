/*
 * Restarts a running System.Timers.Timer so its interval counts again from now; a stopped timer
 * stays stopped.
 */
namespace LansaVan.Core.External.Tools.Extensions
{
    using System.Timers;

    internal static class TimerExtension
    {
        public static void Reset(this Timer timer)
        {
            if (!timer.Enabled)
            {
                return;
            }

            timer.Stop();
            timer.Start();
        }
    }
}
