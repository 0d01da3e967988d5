/*
 * Raises four application lifecycle events as parameterless actions. It offers a readiness check
 * beside Initialize and is releasable by its owner.
 */
using System;
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.External.Dependencies.Providers
{
    internal interface ILifecycleProvider : IReleasable
    {
        event Action OnApplicationStart;
        event Action OnApplicationEnterForeground;
        event Action OnApplicationEnterBackground;
        event Action OnApplicationStop;

        bool ValidateReadinessForInitialization();

        void Initialize();
    }
}
