// The program runs on one thread: its mapper keeps the structures being mapped in static state, so the
// tests, which run it many times in one process, run one at a time as the program does
[assembly: CollectionBehavior(DisableTestParallelization = true)]
