using Xunit;

namespace JalviBex.Tests
{
    /// <summary>Tests that touch the registry, NLog or process-wide state run one after another.</summary>
    [CollectionDefinition("Serial", DisableParallelization = true)]
    public class SerialCollection
    {
    }
}
