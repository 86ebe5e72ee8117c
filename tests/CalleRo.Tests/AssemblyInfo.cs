// The app keeps its state in statics (language, logged user, DependencyService): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
