// The tests share the console, the database, the registry and RTConfig.xml: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
