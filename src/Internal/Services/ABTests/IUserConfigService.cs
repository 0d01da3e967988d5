/*
 * Holds default parameters and loads a marker's remote config parameters, returning a bool. It can
 * clear those parameters and returns the user config as a dictionary.
 */
using System.Collections.Generic;
using LansaVan.Core.Internal.Domain.Entities.ABTests;

namespace LansaVan.Core.Internal.Services.ABTests
{
    internal interface IUserConfigService
    {
        IDictionary<string, object> DefaultParams { get; set; }

        bool ToRemoteConfigParameters(ABTestsExperimentMarkerEntity marker);

        void ClearRemoteConfigParameters();

        IDictionary<string, object> GetUserConfig();
    }
}
