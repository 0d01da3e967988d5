/*
 * Registers the COPPA, state and A/B test managers in singleton scope, each created by a factory
 * that ignores the kernel and calls the parameterless constructor.
 */
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Managers
{
    internal class ManagersInjectModule : InjectModule
    {
        public override void Load()
        {
            Bind<ICoppaManager>().To<CoppaManager>(kernel => new CoppaManager()).InSingletonScope();
            Bind<IStateManager>().To<StateManager>(kernel => new StateManager()).InSingletonScope();
            Bind<IABTestsManager>().To<ABTestsManager>(kernel => new ABTestsManager()).InSingletonScope();
        }
    }
}
