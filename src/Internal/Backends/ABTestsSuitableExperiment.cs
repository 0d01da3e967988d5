/*
 * Holds only the id of an experiment, with no group attached to it.
 */
namespace LansaVan.Core.Internal.Backends
{
    internal class ABTestsSuitableExperiment
    {
        public long Id;
    }
}
