using Xunit;

// The core keeps its modules in static state (CoreModulesMediator, Log, Api), so tests run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
