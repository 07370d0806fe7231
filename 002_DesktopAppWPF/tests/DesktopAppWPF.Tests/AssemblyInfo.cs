using Xunit;

// Tests drive the app's static connection state (TcpSendThread, TcpControlThread).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
