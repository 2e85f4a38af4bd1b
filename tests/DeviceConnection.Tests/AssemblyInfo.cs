using Xunit;

// The library keeps its settings and caches in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
