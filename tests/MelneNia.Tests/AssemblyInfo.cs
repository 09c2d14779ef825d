using Xunit;

// The engine stand-in and the app keep their state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
