using Xunit;

// Tests share the process's environment, current folder and Mono registry: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
