using System;
using LansaVan.Core.Internal.Domain.Entities.ABTests;

namespace LansaVan.Core.Internal.Backends.Json.ABTests
{
    /// <summary>
    /// Mirrors ABTestsConditionTypes numerically: Backend is an audience condition, Local an
    /// event condition. Any other number read into this enum makes ToEntity throw.
    /// </summary>
    internal enum ABTestsConditionsTypeJson
    {
        Backend = 0,
        Local = 1,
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
