/*
 * Raises async activate and deactivate events and holds a settable application version. It offers
 * a readiness check beside Initialize, like the lifecycle providers.
 */
using System;
using System.Threading.Tasks;

using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface IApplicationService : IReleasable
    {
        event Func<Task> OnApplicationActivate;

        event Func<Task> OnApplicationDeactivate;

        string ApplicationVersion { get; set; }

        void Initialize();

        bool ValidateReadinessForInitialization();
    }
}
