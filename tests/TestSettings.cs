using Xunit;

// The programs' tests set process-wide state (environment variables, Console streams, file descriptors):
// the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
