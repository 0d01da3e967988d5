/*
 * Pairs a parameter key with a dictionary of values keyed by string.
 */
using System.Collections.Generic;

namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal class ABTestsExperimentParameterEntity
    {
        public string Key;
        public IDictionary<string, object> Values;
    }
}
