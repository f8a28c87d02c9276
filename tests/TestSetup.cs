using Xunit;

// Game1 keeps static state and owns the one window: the tests share one game and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
