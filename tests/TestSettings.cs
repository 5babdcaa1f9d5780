// The tests share process-wide state (static managers, log folders, listeners), so they run one class at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
