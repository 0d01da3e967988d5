/*
 * Mutable holder for A/B test state: an optional config version, the suitable experiment IDs, and
 * remote and default parameter maps. The collections start empty, not null.
 */
using System.Collections.Generic;

namespace LansaVan.Core.Internal.Managers
{
    internal class ABTestsManager : IABTestsManager
    {
        public long? ConfigVersion { get; set; }
        public List<long> SuitableExperiments { get; set; } = new List<long>();
        public IDictionary<string, object> RemoteParams { get; set; } = new Dictionary<string, object>();
        public IDictionary<string, object> DefaultParams { get; set; } = new Dictionary<string, object>();
    }
}
