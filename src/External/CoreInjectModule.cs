/*
 * Registers the core's two task queues, one under the main-queue key and one under the
 * network-queue key, each built as its own TaskQueue and held in singleton scope.
 */
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.External.Tools.Queue;

namespace LansaVan.Core.External
{
    class CoreInjectModule : InjectModule
    {
        public override void Load()
        {
            Bind<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY).To<TaskQueue>(kernel => new TaskQueue()).InSingletonScope(); 
            Bind<ITaskQueue>(CoreInjectIdentifiers.NETWORK_QUEUE_INJECT_KEY).To<TaskQueue>(kernel => new TaskQueue()).InSingletonScope(); 
        }
    }
}
