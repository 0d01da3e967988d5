using System;
using System.IO;
using System.Threading.Tasks;
using LansaVan.Core.External;
using LansaVan.Core.External.Dependencies.Settings;
using LansaVan.Core.External.Modules.Logging;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.External.Tools.Queue;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LansaVan.Core.Tests
{
    /// <summary>
    /// A test that runs the core against the stand-in with an app key of its own, and
    /// deinitializes it at the end.
    /// </summary>
    public abstract class CoreTest : IAsyncLifetime
    {
        protected readonly string AppKey = "test-" + Guid.NewGuid().ToString("N");

        public Task InitializeAsync()
        {
            CoreModulesMediator.Manage.SetTestProxyUrl(StandIn.Backend.Url);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            return Deinitialize();
        }

        protected Task Initialize(string userId = null, int? level = 1, string version = "1.2.3")
        {
            return CoreModulesMediator.Analytics.Initialize(AppKey, ELogLevel.Debug, level, userId, version, true);
        }

        /// <summary>
        /// Leaves an older SDK's data for this app key, which the first Initialize migrates.
        /// </summary>
        protected void WriteMigrationData(JObject data)
        {
            var folder = CoreInjectKernel.Kernel.Get<IStorageSettings>().GetDatabaseFolderPath(AppKey);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "migration.json"), data.ToString());
        }

        /// <summary>
        /// Waits until the stand-in has answered this request, and the core has had time to take
        /// in the answer.
        /// </summary>
        protected async Task Answered(string path)
        {
            await StandIn.WaitFor(() => StandIn.Requests(AppKey, path), x => x.Count > 0);
            await Task.Delay(300);
        }

        /// <summary>
        /// Deinitialize returns before its work is done: this waits until the main queue that it
        /// releases answers at once.
        /// </summary>
        protected static async Task Deinitialize()
        {
            var queue = CoreInjectKernel.Kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY);
            await Task.Run(CoreModulesMediator.Deinitialize);
            while (true)
            {
                var probe = queue.EnqueueWithCallback(() => true);
                if (await Task.WhenAny(probe, Task.Delay(50)) == probe && !probe.Result)
                {
                    break;
                }
            }

            await Task.Delay(100);
            CoreModulesMediator.Manage.SetTestProxyUrl(StandIn.Backend.Url);
        }
    }
}
