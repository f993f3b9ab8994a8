using Xunit;

// The program keeps its settings in static fields and in files beside the .exe, and WinForms
// wants one thread: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
