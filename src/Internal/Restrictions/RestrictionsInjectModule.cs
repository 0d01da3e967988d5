/*
 * Registers the validator and the bounder with the injection kernel; each is built once by its
 * factory and shared as a singleton.
 */
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Restrictions
{
    internal class RestrictionsInjectModule : InjectModule
    {
        public override void Load()
        {
            Bind<IValidator>()
                .To(kernel => new Validator())
                .InSingletonScope();   

            Bind<IBounder>()
                .To(kernel => new Bounder())
                .InSingletonScope();   
        }
    }
}
