// One app runs per process, as on a device: the tests take turns.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
