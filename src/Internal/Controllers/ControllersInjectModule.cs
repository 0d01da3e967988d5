/*
 * Registers EventsController as the single shared IEventsController, created by a factory lambda
 * that does not use the kernel argument.
 */
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Controllers
{
    internal class ControllersInjectModule : InjectModule
    {
        public override void Load()
        {
            Bind<IEventsController>().To<EventsController>(kernel => new EventsController())
                                     .InSingletonScope();
        }
    }
}
