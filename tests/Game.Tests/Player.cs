using Xunit;

// The stand-in player (PlayerLoop, Time, scenes, PlayerPrefs) is one per process: tests that drive it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
