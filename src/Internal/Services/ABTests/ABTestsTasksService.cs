using LansaVan.Core.Internal.Domain.Constants;
using LansaVan.Core.Internal.Tools;

namespace LansaVan.Core.Internal.Services.ABTests
{
    internal class ABTestsTasksService : IABTestsTasksService
    {
        public ABTestsTasksService()
        {
            // Both timers start from the shipped waiting defaults and live as long as this service.
            ConfigTask = new CustomTimerTask(SDKConstants.ABConfigWaiting);
            ActivationTask = new CustomTimerTask(SDKConstants.ABGroupWaiting);
        }

        public ICustomTimerTask ConfigTask { get; }

        public ICustomTimerTask ActivationTask { get; }
    }
}
