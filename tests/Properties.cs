using Xunit;

// The engine stand-in runs one app at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
