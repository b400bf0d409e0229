// Tests change process-wide state (HOME, the app's static services), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
