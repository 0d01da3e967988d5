/*
 * Holds one flattened A/B-test condition as ExpirationDateConverter builds it and maps it to its
 * domain entity. ToEntity converts the conditions type and the comparison, leaving the comparison
 * null when none was set. It passes the search path, event code and checked flag through
 * unchanged.
 */
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using Newtonsoft.Json;

namespace LansaVan.Core.Internal.Backends.Json.ABTests
{
    class ABTestsExperimentConditionJson
    {
        public string EventCode { get; set; }
        public string[] SearchPath { get; set; }
        public ABTestsConditionsTypeJson ConditionsType { get; set; }
        public ABTestsComparisonJson Comparison { get; set; }
        public bool IsChecked { get; set; }

        public ABTestsExperimentConditionEntity ToEntity()
        {
            return new ABTestsExperimentConditionEntity
            {
                EventCode = EventCode,
                SearchPath = SearchPath,
                ConditionsType = ConditionsType.ToEntity(),
                Comparison = Comparison?.ToEntity(),
                IsChecked = IsChecked
            };
        }
    }
}
