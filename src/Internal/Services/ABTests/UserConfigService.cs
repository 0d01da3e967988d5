/*
 * Turns an experiment marker into remote config values, stored in the shared A/B tests manager
 * next to the default parameters. ToRemoteConfigParameters finds the marker's experiment in the
 * active project, takes each parameter's value for the marker's group and casts that string to the
 * type of the matching default. GetUserConfig returns whatever the last build stored, and
 * ClearRemoteConfigParameters empties it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Storages;

namespace LansaVan.Core.Internal.Services.ABTests
{
    internal class UserConfigService : IUserConfigService
    {
        private readonly IStateManager stateManager;
        private readonly IABTestsManager abTestsManager;

        private readonly IRepository<ABTestsExperimentEntity> abTestsExperimentRepository;
        
        public IDictionary<string, object> DefaultParams
        {
            get => abTestsManager.DefaultParams;
            set => abTestsManager.DefaultParams = value;
        }

        public UserConfigService(IStateManager stateManager, IABTestsManager abTestsManager, IRepository<ABTestsExperimentEntity> abTestsExperimentRepository)
        {
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(abTestsManager, "abTestsManager");
            Ensure.ArgumentNotNull(abTestsExperimentRepository, "abTestsExperimentRepository");
            
            this.stateManager = stateManager;
            this.abTestsManager = abTestsManager;
            this.abTestsExperimentRepository = abTestsExperimentRepository;
        }

        public void ClearRemoteConfigParameters()
        {
            abTestsManager.RemoteParams = new Dictionary<string, object>();
        }

        public IDictionary<string, object> GetUserConfig()
        {
            return abTestsManager.RemoteParams;
        }

        public bool ToRemoteConfigParameters(ABTestsExperimentMarkerEntity marker)
        {
            // Defaults are required because each remote string is cast to the type of the default
            // under the same key.
            if (DefaultParams.IsNullOrEmpty())
            {
                Log.Error(this, ErrorLogs.ABTestsDefaultParametersIsEmpty());
                return false;
            }

            // The experiment is looked up only by project, not by user state. A missing
            // experiment, or one without parameters, counts as success and leaves RemoteParams as
            // they were.
            var experiment = GetAllExperiments().FirstOrDefault(x => x.ExperimentId == marker.Id);
            if (experiment == null || experiment.Parameters.IsNullOrEmpty())
            {
                return true;
            }

            var success = true;
            var configuration = new Dictionary<string, object>();
            foreach (var parameter in experiment.Parameters)
            {
                // A group value that isn't a string reads as null. A parameter lacking either a
                // group value or a default is left out without counting as a failure.
                var remoteKeyValue = parameter.Values.Keys.Contains(marker.Group) ? parameter.Values[marker.Group] as string : null;
                
                var defaultKeyValue = DefaultParams.Keys.Contains(parameter.Key) ? DefaultParams[parameter.Key] : null;

                if (remoteKeyValue != null && defaultKeyValue != null)
                {
                    var result = CastValue(defaultKeyValue, remoteKeyValue);
                    if (result != null)
                    {
                        configuration[parameter.Key] = result;
                        continue;
                    }
                    
                    // A failed cast leaves the key out and makes the result false, but the loop
                    // goes on, and the partial configuration still replaces RemoteParams below.
                    Log.Error(this, ErrorLogs.ABTestsRemoteValueCastError(parameter.Key));
                    success = false;
                }
            }
            abTestsManager.RemoteParams = configuration;
                
            return success;
        }

        /// <summary>
        /// For example, a default of int 10 with the remote value "25" gives int 25, while "2.5"
        /// fails int.TryParse and gives null. Integer types parse with the current culture, while
        /// double and float use the invariant culture, so "2.5" always means two and a half.
        /// bool.TryParse ignores case. Default types not listed here, such as decimal, give null.
        /// </summary>
        private object CastValue(object original, string remote)
        {
            switch (original)
            {
                case bool _:
                    return bool.TryParse(remote, out var boolResult) ? (object)boolResult : null;
                    
                case short _:
                    return short.TryParse(remote, out var shortResult) ? (object)shortResult : null;
                    
                case int _:
                    return int.TryParse(remote, out var intResult) ? (object)intResult : null;
                    
                case long _:
                    return long.TryParse(remote, out var longResult) ? (object)longResult : null;
                    
                case double _:
                    return double.TryParse(remote, NumberStyles.Float, CultureInfo.InvariantCulture, out var doubleResult) ? (object)doubleResult : null;

                case float _:
                    return float.TryParse(remote, NumberStyles.Float, CultureInfo.InvariantCulture, out var floatResult) ? (object)floatResult : null;

                case string _:
                    return remote;
                    
                default:
                    return null;
            }
        }
        
        private ABTestsExperimentEntity[] GetAllExperiments()
        {
            // Unlike the experiment search, this lookup ignores user states and processed IDs, so
            // any experiment of the active project can supply parameters.
            var activeProject = stateManager.GetActiveProject();
            return abTestsExperimentRepository.GetAll().
                Where(x => x.ProjectId == activeProject.Id)
                .ToArray();
        }
    }
}
