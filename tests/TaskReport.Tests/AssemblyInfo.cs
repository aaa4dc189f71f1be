using Xunit;

// VGlobal and AppPaths are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
