using Xunit;

// The engine stand-in's state (objects, scenes, time, PlayerPrefs) is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("Engine")]
public class EngineCollection {}
