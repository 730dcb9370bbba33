using Xunit;

// The gateway cmdlets share one connection (Omg.g_omg) per process and the tests share one
// gateway stand-in, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
