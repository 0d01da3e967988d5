/*
 * One experiment parameter: a key and its values read from JSON, mapped to an entity that holds
 * its own copy of the values dictionary.
 */
using System.Collections.Generic;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using Newtonsoft.Json;

namespace LansaVan.Core.Internal.Backends.Json.ABTests
{
    class ABTestsExperimentParameterJson
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("values")]
        public IDictionary<string, object> Values;

        public ABTestsExperimentParameterEntity ToEntity()
        {
            return new ABTestsExperimentParameterEntity
            {
                Key = Key,
                Values = Values != null ? new Dictionary<string, object>(Values) : new Dictionary<string, object>()
            };
        }
    }
}
