using Xunit;

// The drivers write to the console and share the printers: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
