using System;
using LansaVan.Core.Internal.Domain.Entities.ABTests;

namespace LansaVan.Core.Internal.Backends.Json.ABTests
{
    /// <summary>
    /// Wire values 1 and 2; any other number read into this enum makes ToEntity throw.
    /// </summary>
    internal enum ABTestsConditionsTypeJson
    {
        Backend = 1,
        Local = 2,
    }

    internal static class ABTestsConditionsTypeJsonExtension
    {
        public static ABTestsConditionTypes ToEntity(this ABTestsConditionsTypeJson value)
        {
            switch (value)
            {
                case ABTestsConditionsTypeJson.Backend: return ABTestsConditionTypes.Backend;
                case ABTestsConditionsTypeJson.Local: return ABTestsConditionTypes.Local;
                default:
                    // Thrown for any numeric value outside Backend and Local.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }   
}
