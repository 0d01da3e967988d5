using LansaVan.Core.Internal.Tools;

namespace LansaVan.Core.Internal.Services.ABTests
{
    internal class ABTestsTasksService : IABTestsTasksService
    {
        public ABTestsTasksService()
        {
            // The config timer is built with 0 and the activation timer with 10, and both
            // instances live as long as this service.
            ConfigTask = new CustomTimerTask(0);
            ActivationTask = new CustomTimerTask(10);
        }

        public ICustomTimerTask ConfigTask { get; }

        public ICustomTimerTask ActivationTask { get; }
    }
}
