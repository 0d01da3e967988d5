/*
 * Wraps the involvedExperiments array of a backend response as typed experiment entries.
 */
using Newtonsoft.Json;

namespace LansaVan.Core.Internal.Backends.Json
{
    internal class ABTestsInvolvedExperimentsJson
    {
        [JsonProperty("involvedExperiments")]
        public ABTestsInvolvedExperimentJson[] InvolvedExperiments { get; set; }
    }
}
