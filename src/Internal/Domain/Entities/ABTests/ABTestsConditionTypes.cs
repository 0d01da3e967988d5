/*
 * Tags an A/B test condition as Backend or Local; Backend is zero and therefore the default.
 */
namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal enum ABTestsConditionTypes
    {
        Backend = 0,
        Local = 1
    }
}
