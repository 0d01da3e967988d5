/*
 * Keys for A/B experiment audiences and condition operators. The condition keys cover membership,
 * ordering comparisons, equality and a boolean check, numbered 0 to 8.
 */
namespace LansaVan.Core.Internal.Domain.Constants.ABTests
{
    internal enum ABTestsExperimentAudienceKeys
    {
        KeyDi = 0,
        KeyPl = 1,
        KeyBackend = 2
    }

    internal enum ABTestsExperimentConditionsKeys
    {
        KeyIn = 0,
        KeyNotIn = 1,
        KeyLess = 2,
        KeyMore = 3,
        KeyEquals = 4,
        KeyNotEquals = 5,
        KeyMoreOrEquals = 6,
        KeyLessOrEquals = 7,
        KeyBoolean = 8
    }
}
