/*
 * Pairs a string key with an untyped value used in a comparison.
 */
namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal class ABTestsComparisonEntity
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }
}
