/*
 * Declares the contract for a service whose members are named for SDK config, user backend ids,
 * A/B test config and A/B offers. It has four parameterless void Receive methods and eight events,
 * and every event handler returns a Task. The Receive methods return nothing, so the data types a
 * subscriber can obtain appear only in the event signatures.
 */
using System;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Backends.Json.ABTests;
using LansaVan.Core.Internal.Backends.Json.Identification;
using LansaVan.Core.Internal.Tools;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface IConfigService : IReleasable
    {
        event Func<Task> OnSdkConfigUpdate;

        event Func<Task> OnUserCountingTypeChange;

        event Func<Task> OnIdentifiersUpdate;

        void ReceivingSdkConfig();

        void ReceivingUserBackendIds();

        void ReceiveABConfig();

        void ReceiveABBackendOffers();

        event Func<ABTestsRemoteConfigJson, Task> OnConfigUpdate;

        /// <summary>
        /// Handlers get both the involved-experiments JSON and an array of suitable experiments.
        /// </summary>
        event Func<Backends.Json.ABTestsInvolvedExperimentsJson, Backends.ABTestsSuitableExperiment[], Task> OnOfferUpdate;

        event Func<Task> OnOfferNoConnection;

        /// <summary>
        /// This is the only offer event whose handler receives an Error value.
        /// </summary>
        event Func<Error, Task> OnOfferUserChanged;

        event Func<UserDataJson, Task> OnBackendUserDataUpdate;
    }
}
