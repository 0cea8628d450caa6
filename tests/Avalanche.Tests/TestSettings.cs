using Xunit;

// The program keeps process-wide state that tests set up for themselves: the thread that
// MessageQueuePoster posts to, the reflection cache and its manifest beside the executable.
// Test classes therefore run one after another, all on one thread: under Mono a message sent to
// a window waits for the thread that made it, so a test on another thread that reaches a window
// left by an earlier test can wait for ever.
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]
