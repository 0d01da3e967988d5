namespace LansaVan.Core.Internal.Backends.Json.ABTests
{
    /// <summary>
    /// Mirrors ABTestsConditionTypes numerically, so casts between them rely on equal values.
    /// </summary>
    internal enum ABTestsConditionsTypeJson
    {
        Backend = 0,
        Local = 1
    }
}
