/*
 * Exposes two timer tasks, one for config and one for activation.
 */
using LansaVan.Core.Internal.Tools;

namespace LansaVan.Core.Internal.Services.ABTests
{
    internal interface IABTestsTasksService
    {
        ICustomTimerTask ConfigTask { get; }

        ICustomTimerTask ActivationTask { get; }
    }
}
