/*
 * Defines the A/B test remote-config surface: default parameters the caller can set, remote
 * parameters it can only read, and async init, apply and reset steps. Outcomes arrive through
 * settable callbacks rather than return values, and a change result comes paired with an Error.
 * The two result enums share the long-backed layout Failure 0, Success 1, Empty 2, while the
 * source enum puts Empty at zero.
 */
using System;
using LansaVan.Core.Internal.Tools;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LansaVan.Core.External.Modules.ABTests
{
    internal enum ERemoteConfigChangeResult : long
    {
        Failure = 0,
        Success = 1,
        Empty = 2
    }

    internal enum ERemoteConfigReceiveResult : long
    {
        Failure = 0,
        Success = 1,
        Empty = 2
    }

    internal enum ERemoteConfigSource : long
    {
        Empty = 0,
        Remote = 1,
        Defaults = 2
    }

    internal interface IABTestsModule
    {
        bool ToInit { get; set; }

        double RemoteConfigWaiting { get; set; }

        double GroupDefinitionWaiting { get; set; }

        void CacheTestExperiment();

        IDictionary<string, object> DefaultParams { get; set; }

        IDictionary<string, object> RemoteParams { get; }

        Task InitModule();

        Task ApplyConfig();

        Task ResetConfig();

        Action<ERemoteConfigReceiveResult> OnRemoteConfigReceive { get; set; }

        Action<ERemoteConfigChangeResult, Error> OnRemoteConfigChange { get; set; }

        Action OnRemoteConfigPrepare { get; set; }
    }
}
