// The engine stand-in keeps its objects, player loop and storages in static state: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
