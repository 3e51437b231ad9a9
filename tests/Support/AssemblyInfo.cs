// The stand-in server keeps its chain and compiler state in statics: one test class at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
