using Xunit;

namespace CommonUtilities.Tests
{
    /// <summary>
    /// Tests that change process-wide state (DateTimeHelper.Instance, the culture, the current
    /// directory, HttpHelper.Instance...) join this collection, so they never run in parallel.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ProcessStateCollection
    {
        public const string Name = "Process state";
    }
}
