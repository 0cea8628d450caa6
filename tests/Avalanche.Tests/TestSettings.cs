using Xunit;

// The program keeps process-wide state that tests set up for themselves: the thread that
// MessageQueuePoster posts to, the reflection cache and its manifest beside the executable.
// Test classes therefore run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
