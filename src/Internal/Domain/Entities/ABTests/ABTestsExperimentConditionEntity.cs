/*
 * Groups one experiment condition's data: an event code, a path of keys, a condition type, a
 * comparison entity and a checked flag.
 */
namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal class ABTestsExperimentConditionEntity
    {
        public string EventCode { get; set; }
        public string[] SearchPath { get; set; }
        public ABTestsConditionTypes ConditionsType { get; set; }
        public ABTestsComparisonEntity Comparison { get; set; }
        public bool IsChecked { get; set; }
    }
}
