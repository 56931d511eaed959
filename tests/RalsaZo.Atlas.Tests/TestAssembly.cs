// Tests point AtlasFile's storage roots at temporary folders through environment variables,
// so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
