using Xunit;

// The stand-in Unity player (PlayerLoop) and the game's singletons are process-wide: test classes take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
