using Xunit;

// Many tests stand in for a game or a device over loopback sockets, pipes and polling threads with
// timeouts; run one at a time so that a loaded machine does not starve them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
