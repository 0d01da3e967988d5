/*
 * Holds an experiment id paired with the group string assigned to it.
 */
namespace LansaVan.Core.Internal.Backends
{
    internal class ABTestsInvolvedExperiment
    {
        public long Id;
        public string Group;
    }
}
