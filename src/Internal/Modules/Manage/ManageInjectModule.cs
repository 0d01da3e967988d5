using LansaVan.Core.External;
using LansaVan.Core.External.Modules.Manage;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.External.Tools.Queue;

namespace LansaVan.Core.Internal.Modules.Manage
{
    internal class ManageInjectModule : InjectModule
    {
        #region InjectModule

        /// <summary>
        /// Binds one shared ManageModule that runs its debug setters and getters on the queue
        /// registered under CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY.
        /// </summary>
        public override void Load() =>
            Bind<IManageModule>()
                .To<ManageModule>(kernel => new ManageModule(
                    kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY)))
                .InSingletonScope();
        #endregion
    }
}
