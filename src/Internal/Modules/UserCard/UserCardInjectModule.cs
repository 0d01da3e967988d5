/*
 * Registers the three user-card layers as singletons and chains them together. The public
 * IUserCardModule resolves to the queue layer, which wraps the restriction layer, which in turn
 * wraps the logic layer. Each factory resolves its dependencies from the kernel only when its
 * binding is resolved, so the bindings can be declared in any order.
 */
using LansaVan.Core.External;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.External.Modules.UserCard;
using LansaVan.Core.Internal.Modules.UserCard.Queue;
using LansaVan.Core.Internal.Modules.UserCard.Restriction;
using LansaVan.Core.Internal.Modules.UserCard.Logic;
using LansaVan.Core.Internal.Services.Implementations;
using LansaVan.Core.Internal.Modules.Analytics.Logic;
using LansaVan.Core.Internal.Restrictions;
using LansaVan.Core.External.Tools.Queue;

namespace LansaVan.Core.Internal.Modules.UserCard
{
    internal class UserCardInjectModule : InjectModule
    {
        public override void Load()
        {
            Bind<IUserCardModule>()
                .To(kernel =>
                {
                    // The main task queue is looked up by its inject key, so user-card work goes
                    // to that shared registered queue.
                    var taskQueue = kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY);
                    var restriction = kernel.Get<IRestrictionUserCardModule>();

                    return new QueueUserCardModule(restriction, taskQueue);
                })
                .InSingletonScope();

            Bind<IRestrictionUserCardModule>()
            .To(kernel =>
            {
                var logic = kernel.Get<ILogicUserCardModule>();
                var validator = kernel.Get<IValidator>();
                var bounder = kernel.Get<IBounder>();

                return new RestrictionUserCardModule(logic, validator, bounder);
            })
            .InSingletonScope();

            Bind<ILogicUserCardModule>()
            .To(kernel =>
            {
                // The logic layer takes the analytics logic for its state flags and its cheater,
                // tester and people-event calls.
                var analyticsLogic = kernel.Get<ILogicAnalyticsModule>();
                var peopleService = kernel.Get<IPeopleService>();
                var projectService = kernel.Get<IProjectService>();

                return new LogicUserCardModule(analyticsLogic, peopleService, projectService);
            })
            .InSingletonScope();
        }
    }
}
