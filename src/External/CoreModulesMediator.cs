/*
 * Gives static, lazily resolved access to the core's feature modules and tears them down again.
 * Each property resolves its module from the shared kernel on first read and caches it in a
 * private field. Deinitialize clears those fields in a job on the main task queue, so any read
 * after that resolves a fresh instance from the kernel.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LansaVan.Core.External.Modules.ABTests;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Modules.AntiCheat;
using LansaVan.Core.External.Modules.Logging;
using LansaVan.Core.External.Modules.Manage;
using LansaVan.Core.External.Modules.UserCard;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.External.Tools.Queue;

namespace LansaVan.Core.External
{
    static class CoreModulesMediator
    {
        private static IAnalyticsModule analytics;
        private static IABTestsModule abTests;
        private static IUserCardModule userCard;
        private static ILoggingModule logging;
        private static IManageModule manage;
        private static IAntiCheatModule antiCheat;
        
        private static bool isCoppaControlEnabled;

        public static IAnalyticsModule Analytics
        {
            get => analytics ?? (analytics = CoreInjectKernel.Kernel.Get<IAnalyticsModule>());
        }

        public static IABTestsModule ABTests
        {
            get => abTests ?? (abTests = CoreInjectKernel.Kernel.Get<IABTestsModule>());
        }

        public static IUserCardModule UserCard
        {
            get => userCard ?? (userCard = CoreInjectKernel.Kernel.Get<IUserCardModule>());
        }

        public static ILoggingModule Logging
        {
            get => logging ?? (logging = CoreInjectKernel.Kernel.Get<ILoggingModule>());
        }

        public static IManageModule Manage
        {
            get => manage ?? (manage = CoreInjectKernel.Kernel.Get<IManageModule>());
        }

        public static IAntiCheatModule AntiCheat
        {
            get => antiCheat ?? (antiCheat = CoreInjectKernel.Kernel.Get<IAntiCheatModule>());
        }
        
        /// <summary>
        /// Because this is async void, callers cannot await it, the work after the first await
        /// finishes later, and an exception thrown there is not returned to the caller.
        /// </summary>
        public static async void Deinitialize()
        {
            var queue = CoreInjectKernel.Kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY);

            if (queue != null)
            {
                // The clearing runs as a job on the main queue and is awaited before the queue is
                // released, so Release cannot skip it. Only analytics gets an explicit Release
                // call before its field is set to null.
                await queue.EnqueueWithCallback(() =>
                {
	                if (analytics != null)
	                {
		                analytics.Release();
	                }
                    analytics = null;
                    abTests = null;
                    userCard = null;
                    manage = null;
                    antiCheat = null;
                    logging = null;

                    CoreInjectKernel.Kernel.ReleaseHostedObjects();
                    
                    return Task.CompletedTask;    
                }, TaskPriority.Normal);
                
                queue.Release();
            }

            // Called again outside the queue, so hosted objects are released even when no main
            // queue was resolved.
            CoreInjectKernel.Kernel.ReleaseHostedObjects();

            GC.Collect();
        }        
    }
}
