/*
 * Carries one key and its untyped value for an A/B test comparison, and copies both unchanged into
 * a new ABTestsComparisonEntity on each ToEntity call.
 */
using Newtonsoft.Json;
using LansaVan.Core.Internal.Domain.Entities.ABTests;

namespace LansaVan.Core.Internal.Backends.Json.ABTests
{
    internal class ABTestsComparisonJson
    {
        public string Key { get; set; }

        public object Value { get; set; }

        public ABTestsComparisonEntity ToEntity()
        {
            return new ABTestsComparisonEntity()
            {
                Key = Key,
                Value = Value
            };
        }
    }
}
