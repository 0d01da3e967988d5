/*
 * Pairs an experiment id with a list of event key strings.
 */
using System.Collections.Generic;

namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal class ABTestsExperimentMaskEntity
    {
        public long ExperimentId { get; set; }
        public List<string> EventKeysMask { get; set; }
    }
}
